/*
 * Binds an on/off option to a checkbox row, mapping the option's float to a bool and back. Any
 * stored value other than exactly 1, such as 0.5 or 2, reads as off. UpdateValue writes back only
 * 1 or 0, so committing turns such a value into 0. Cancel restores the original float without
 * committing.
 */
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.GUI
{
    /// <summary>
    /// An on/off row. The option's value counts as on only when it is exactly 1.
    /// </summary>
    public class ToggleOptionDataVM : ConfigOptionsMenuItemVM
    {
        private readonly IBooleanOptionData _booleanOptionData;
        private readonly float _initialValue;
        private bool _optionValue;

        public ToggleOptionDataVM(ConfigMenuVM mainOptionsVM, IBooleanOptionData option, TextObject name, TextObject description, ConfigMenuVM.OptionsDataType typeID)
            : base(mainOptionsVM, option, name, description, typeID)
        {
            _booleanOptionData = option;
            _initialValue = option.GetValue(false);
            // The float is compared exactly with 1f, with no tolerance.
            OptionValueAsBoolean = _initialValue == 1f;
        }

        [DataSourceProperty]
        public bool OptionValueAsBoolean
        {
            get
            {
                return _optionValue;
            }
            set
            {
                if (value != _optionValue)
                {
                    _optionValue = value;
                    OnPropertyChanged("OptionValueAsBoolean");
                }
            }
        }

        public override void UpdateValue()
        {
            _booleanOptionData.SetValue(OptionValueAsBoolean ? 1f : 0f);
            _booleanOptionData.Commit();
        }

        public override void Cancel()
        {
            OptionValueAsBoolean = _initialValue == 1f;
            // The option gets back the raw original float, not a 0 or 1 derived from it.
            _booleanOptionData.SetValue(_initialValue);
        }
    }
}
