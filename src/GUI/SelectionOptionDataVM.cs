/*
 * Binds a selection option to a row whose value is a choice index. The option stores its value as
 * a float. The row casts that float to int at construction and on Cancel, and on UpdateValue it
 * stores the int back and commits it. Cancel restores the original value without committing.
 */
using System;
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.GUI
{
    /// <summary>
    /// A row that picks one of the option's choices; its value is the index of the choice, kept
    /// between 0 and the last choice.
    /// </summary>
    public class SelectionOptionDataVM : ConfigOptionsMenuItemVM
    {
        private readonly ISelectionOptionData _selectionOptionData;
        private readonly float _initialValue;
        private int _selectedIndex;

        public SelectionOptionDataVM(ConfigMenuVM mainOptionsVM, ISelectionOptionData option, TextObject name, TextObject description, ConfigMenuVM.OptionsDataType typeID)
            : base(mainOptionsVM, option, name, description, typeID)
        {
            _selectionOptionData = option;
            _initialValue = option.GetValue(false);
            // The cast truncates, so a stored 2.7 selects index 2; the setter then clamps the
            // result to the available choices.
            SelectedIndex = (int)_initialValue;
        }

        [DataSourceProperty]
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // The limit is asked of the option on every set. With 3 choices, 5 becomes 2 and
                // -1 becomes 0. With no choices the upper bound is -1, and Math.Max still yields
                // 0.
                int newValue = Math.Max(0, Math.Min(_selectionOptionData.GetSelectableOptionsLimit() - 1, value));
                // _selectedIndex starts at 0, so setting index 0 in the constructor raises no
                // notification.
                if (newValue != _selectedIndex)
                {
                    _selectedIndex = newValue;
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        public override void UpdateValue()
        {
            _selectionOptionData.SetValue(SelectedIndex);
            _selectionOptionData.Commit();
        }

        public override void Cancel()
        {
            SelectedIndex = (int)_initialValue;
            _selectionOptionData.SetValue(_initialValue);
        }
    }
}
