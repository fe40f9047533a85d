/*
 * Builds the view model for one named group of settings: each option object handed in is wrapped
 * in a toggle, numeric or selection row view model, chosen by the option interface it implements.
 * The group's display name and its rows are exposed as bindable properties. RefreshValues re-reads
 * the localized name and asks every row to refresh, and the constructor calls it once so the group
 * is filled before a view binds to it.
 */
using ArmsDealer.GUIVM;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.GUI
{
    public class ArmsDealerCategoryVM : ViewModel
    {
        private IEnumerable<IOptionData> datas;
        private readonly TextObject _nameObj;
        private string _name;
        private MBBindingList<ConfigOptionsMenuItemVM> _options;
        /// <summary>
        /// Every item must also derive from OptionUtils, since its name and description are read
        /// through that base class. Items that match none of the three interfaces get no row. The
        /// boolean check runs first, so an item that implements several of the interfaces becomes a
        /// toggle.
        /// </summary>
        public ArmsDealerCategoryVM(ConfigMenuVM mainOptionMenu, TextObject name, IEnumerable<IOptionData> targetList)
        {
            try
            {

                _options = new MBBindingList<ConfigOptionsMenuItemVM>();
                _nameObj = name;
                datas = targetList;
                foreach (var itemdata in targetList)
                {
                    TextObject textObject = new TextObject((itemdata as OptionUtils).getName());
                    TextObject description = new TextObject((itemdata as OptionUtils).getDescription());
                    if (itemdata is IBooleanOptionData)
                    {
                        Options.Add(new ToggleOptionDataVM(mainOptionMenu, itemdata as IBooleanOptionData, textObject, description, ConfigMenuVM.OptionsDataType.BooleanOption));
                    }
                    else if (itemdata is INumericOptionData)
                    {
                        Options.Add(new NumbericOptionDataVM(mainOptionMenu, itemdata as INumericOptionData, textObject, description, ConfigMenuVM.OptionsDataType.NumericOption));
                    }
                    else if (itemdata is ISelectionOptionData)
                    {
                        Options.Add(new SelectionOptionDataVM(mainOptionMenu, itemdata as ISelectionOptionData, textObject, description, ConfigMenuVM.OptionsDataType.MultipleSelectionOption));
                    }
                }
                // This runs only after all rows are added, so the first refresh reaches each of
                // them.
                RefreshValues();
            }
            catch (Exception)
            {
            }
        }
        public override void RefreshValues()
        {
            base.RefreshValues();
            // The name is read again from the stored TextObject on every refresh rather than being
            // fixed once at construction.
            this.Name = this._nameObj.ToString();
            this.Options.ApplyActionOnAllItems(x => x.RefreshValues());
        }


        [DataSourceProperty]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<ConfigOptionsMenuItemVM> Options
        {
            get
            {
                return _options;
            }
            set
            {
                if (value != _options)
                {
                    _options = value;
                    OnPropertyChanged("Options");
                }
            }
        }
    }
}
