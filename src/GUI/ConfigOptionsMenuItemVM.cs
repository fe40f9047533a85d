using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.GUI
{
    /// <summary>
    /// One row of the options menu: the option's name and description, and its value held by the
    /// derived row until UpdateValue commits it or Cancel puts the initial value back.
    /// </summary>
    public abstract class ConfigOptionsMenuItemVM : ViewModel
    {
        private readonly TextObject _nameObj;
        private readonly TextObject _descriptionObj;
        private string _name;
        private string _description;
        private int _optionTypeId = -1;

        public ConfigOptionsMenuItemVM(ConfigMenuVM mainOptionsVM, IOptionData option, TextObject name, TextObject description, ConfigMenuVM.OptionsDataType typeID)
        {
            _nameObj = name;
            _descriptionObj = description;
            OptionTypeID = (int)typeID;
        }

        /// <summary>
        /// Writes the row's value into its option and commits it.
        /// </summary>
        public abstract void UpdateValue();

        /// <summary>
        /// Puts the value the row started with back, without committing it.
        /// </summary>
        public abstract void Cancel();

        public override void RefreshValues()
        {
            base.RefreshValues();
            this.Name = this._nameObj.ToString();
            this.Description = this._descriptionObj.ToString();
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
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        [DataSourceProperty]
        public int OptionTypeID
        {
            get
            {
                return _optionTypeId;
            }
            set
            {
                if (value != _optionTypeId)
                {
                    _optionTypeId = value;
                    OnPropertyChanged("OptionTypeID");
                }
            }
        }
    }
}
