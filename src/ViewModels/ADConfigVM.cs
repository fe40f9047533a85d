/*
 * Drives the mod's settings screen. Four option categories are built from the options provider.
 * Their pending edits are committed and saved on Done, reverted on Cancel, or replaced by defaults
 * after a confirmation prompt. Each category holds option view models derived from the abstract
 * base below, which pairs one IOptionData with localized name and description text. With auto
 * close handling on, the constructor registers a disable request on the current game state, and
 * FinalizeScreen unregisters it and pops the screen. Otherwise closing is left to the onClose
 * callback run from HandleClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ScreenSystem;
using ArmsDealer;
using ArmsDealer.Configs;
using TaleWorlds.Engine.Options;
using TaleWorlds.MountAndBlade.ViewModelCollection.GameOptions;
using TaleWorlds.Engine;
using TaleWorlds.ObjectSystem;

namespace ArmsDealer.ViewModels
{
    public class ADConfigVM : ViewModel
    {
        /// <summary>
        /// Callback run by HandleClose. Only the Action constructor sets it; it is null otherwise.
        /// </summary>
        private readonly Action _onClose;
        /// <summary>
        /// When true, this view model unregisters its game state request and pops the screen itself
        /// in FinalizeScreen. The Action constructor forces it to false.
        /// </summary>
        private readonly bool _autoHandleClose;
        /// <summary>
        /// Fixed order: 0 common, 1 armor, 2 range weapon, 3 melee weapon. The category properties
        /// below index into this order, so inserting or reordering entries changes what each
        /// property returns.
        /// </summary>
        private readonly List<ADOptionCategoryVM> _categories;
        private int _categoryIndex;
        private string _title;
        private string _cancelLbl;
        private string _doneLbl;
        private string _resetLbl;
        /// <summary>
        /// Set only after the constructor finishes, so SetConfig ignores calls made while
        /// categories and option view models are still being built.
        /// </summary>
        private bool _isInitialized;

        [DataSourceProperty]
        public int CategoryIndex
        {
            get
            {
                return this._categoryIndex;
            }
            set
            {
                if (this._categoryIndex == value)
                {
                    return;
                }
                this._categoryIndex = value;
                base.OnPropertyChangedWithValue(value, "CategoryIndex");
            }
        }

        [DataSourceProperty]
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if (this._title != value)
                {
                    this._title = value;
                    base.OnPropertyChangedWithValue<string>(value, "Title");
                }
            }
        }

        [DataSourceProperty]
        public string CancelLbl
        {
            get
            {
                return this._cancelLbl;
            }
            set
            {
                if (this._cancelLbl != value)
                {
                    this._cancelLbl = value;
                    base.OnPropertyChangedWithValue<string>(value, "CancelLbl");
                }
            }
        }

        [DataSourceProperty]
        public string DoneLbl
        {
            get
            {
                return this._doneLbl;
            }
            set
            {
                if (this._doneLbl != value)
                {
                    this._doneLbl = value;
                    base.OnPropertyChangedWithValue<string>(value, "DoneLbl");
                }
            }
        }

        [DataSourceProperty]
        public string ResetLbl
        {
            get
            {
                return this._resetLbl;
            }
            set
            {
                if (this._resetLbl != value)
                {
                    this._resetLbl = value;
                    base.OnPropertyChangedWithValue<string>(value, "ResetLbl");
                }
            }
        }

        [DataSourceProperty]
        public ADOptionCategoryVM CommonOptions => this._categories[0];
        [DataSourceProperty]
        public ADOptionCategoryVM MeleeWeaponOptions => this._categories[3];
        [DataSourceProperty]
        public ADOptionCategoryVM RangeWeaponOptions => this._categories[2];
        [DataSourceProperty]
        public ADOptionCategoryVM ArmorOptions => this._categories[1];

        /// <summary>
        /// Categories must exist before RefreshValues runs, because it iterates _categories. The
        /// disable request is registered only when a game is running, which matches the
        /// Game.Current check in FinalizeScreen.
        /// </summary>
        public ADConfigVM(bool autoHandleClose) : base()
        {
            this._autoHandleClose = autoHandleClose;
            this._categories = new List<ADOptionCategoryVM>
            {
                new ADOptionCategoryVM(this, new TextObject("{=adConfigLogicalSetting}CommonSetting"), AdOptionsProvider.GetCommonOptionsList()),
                new ADOptionCategoryVM(this, new TextObject("{=adConfigArmorSetting}ArmorSetting"), AdOptionsProvider.GetArmorOptionsList()),
                new ADOptionCategoryVM(this, new TextObject("{=adConfigRangeWeaponSetting}RangeWeaponSetting"), AdOptionsProvider.GetRangeWeaponOptionsList()),
                new ADOptionCategoryVM(this, new TextObject("{=adConfigMeleeWeaponSetting}MeleeWeaponSetting"), AdOptionsProvider.GetMeleeWeaponOptionsList())
            };
            this.SetSelectedCategory(0);
            if (Game.Current != null && this._autoHandleClose)
            {
                Game.Current.GameStateManager.RegisterActiveStateDisableRequest(this);
            }
            this.RefreshValues();
            this._isInitialized = true;
        }

        /// <summary>
        /// Chains to the other constructor with false, so FinalizeScreen returns at once and the
        /// caller's onClose is what dismisses the screen.
        /// </summary>
        public ADConfigVM(Action onClose) : this(false)
        {
            this._onClose = onClose;
        }

        /// <summary>
        /// Persists through ConfigManager and reports the outcome in the message log. Any exception
        /// is caught and shown only as a red failure message, so callers go on closing either way.
        /// </summary>
        public void SaveADConfig()
        {
            try
            {
                ConfigManager.Instance.UpdateConfig();
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adConfigSaveSuccess}ArmsDealer configuration saved successfully.").ToString(), Colors.Green));
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adConfigSaveFail}ArmsDealer configuration saved fail.").ToString(), Colors.Red));
            }
        }
        /// <summary>
        /// Resolves the localized labels again, then cascades to each category, which refreshes its
        /// own name and its options' names and descriptions.
        /// </summary>
        public override void RefreshValues()
        {
            base.RefreshValues();
            this.Title = new TextObject("{=adConfigArmsDealer}ArmsDealer Config").ToString();
            this.CancelLbl = new TextObject("{=adCancel}Cancel").ToString();
            this.DoneLbl = new TextObject("{=adConfirm}Done").ToString();
            this.ResetLbl = new TextObject("{=adReset}Reset").ToString();
            foreach (var category in this._categories)
                category.RefreshValues();
        }

        /// <summary>
        /// The module's open flag is cleared before the callback runs, so it becomes false even
        /// when no callback is set.
        /// </summary>
        public void HandleClose()
        {
            SubModule.ConfigurationSettingsIsOpen = false;
            this._onClose?.Invoke();
        }

        /// <summary>
        /// Applies val to the non-action option that holds data and commits it with UpdateValue.
        /// Before initialization this does nothing.
        /// </summary>
        public void SetConfig(IOptionData data, float val)
        {
            if (!this._isInitialized)
                return;
            // Matches by reference equality on the interface, so every option view model wrapping
            // that same data object is updated. If none matches, nothing happens.
            foreach (var option in this._categories.SelectMany(c => c.Options).Where(o => !o.IsAction && o.GetOptionData() == data))
            {
                option.SetValue(val);
                option.UpdateValue();
            }
        }

        private void SetSelectedCategory(int index)
        {
            this.CategoryIndex = index;
        }

        /// <summary>
        /// Reverts every option through its category before closing, and nothing is saved.
        /// </summary>
        public void ExecuteCancel()
        {
            foreach (var category in this._categories)
            {
                category.Cancel();
            }
            this.HandleClose();
            this.FinalizeScreen();
        }

        /// <summary>
        /// Options are committed with UpdateValue before SaveADConfig, so the save runs after all
        /// edits are in. The screen then closes whether or not the save succeeded.
        /// </summary>
        public void ExecuteDone()
        {
            foreach (var option in this._categories.SelectMany(c => c.Options))
            {
                option.UpdateValue();
            }
            this.SaveADConfig();
            this.HandleClose();
            this.FinalizeScreen();
        }

        public void ExecuteResetToDefault()
        {
            // Only the affirmative button has an action, OnResetToDefaults. The negative button
            // passes null, so choosing it just dismisses the prompt and leaves the screen open.
            InformationManager.ShowInquiry(new InquiryData(string.Empty, new TextObject("{=adConfigResetQuestion}Reset to default settings?").ToString(), true, true, new TextObject("{=adConfirm}Ok").ToString(), new TextObject("{=adCancel}Cancel").ToString(), new Action(this.OnResetToDefaults), null, "", 0f, null, null, null), false, false);
        }

        /// <summary>
        /// True as soon as any category reports a changed option; false when every category is
        /// empty or unchanged.
        /// </summary>
        public bool IsOptionsChanged()
        {
            return this._categories.Any(c => c.IsChanged());
        }

        /// <summary>
        /// Writes defaults through ConfigManager and closes without calling UpdateValue or Cancel
        /// on the option view models.
        /// </summary>
        private void OnResetToDefaults()
        {
            ConfigManager.Instance.WriteConfigWithDefaultValues();
            this.HandleClose();
            this.FinalizeScreen();
        }

        /// <summary>
        /// Does nothing unless auto close handling is on. Otherwise it removes the request added in
        /// the constructor and pops the top screen, and it does neither when no game is current.
        /// </summary>
        private void FinalizeScreen()
        {
            if (!this._autoHandleClose)
            {
                return;
            }
            if (Game.Current != null)
            {
                Game.Current.GameStateManager.UnregisterActiveStateDisableRequest(this);
                ScreenManager.PopScreen();
            }
        }
    }

    /// <summary>
    /// Base for one option row. It holds the wrapped IOptionData and its localized name and
    /// description, while subclasses implement staging, committing and reverting a value through
    /// the abstract members. ADConfigVM calls SetValue then UpdateValue for programmatic changes,
    /// UpdateValue for every option on Done, and Cancel through the categories on Cancel.
    /// </summary>
    public abstract class ADGenericOptionDataVM : ViewModel
    {
        /// <summary>
        /// Stays -1 until the constructor assigns the cast option data type.
        /// </summary>
        private int _optionTypeId = -1;
        private bool _isRelevant = true;
        private readonly TextObject _nameObj;
        private readonly TextObject _descriptionObj;
        protected readonly IOptionData Option;

        /// <summary>
        /// Delegates to the wrapped option. The category builder excludes action options, and
        /// SetConfig skips them.
        /// </summary>
        public bool IsAction => this.Option.IsAction();
        private string _description;
        private string _name;
        private string[] _imageIDs;

        [DataSourceProperty]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if (this._description != value)
                {
                    this._description = value;
                    base.OnPropertyChangedWithValue<string>(value, "Description");
                }
            }
        }

        [DataSourceProperty]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    base.OnPropertyChangedWithValue<string>(value, "Name");
                }
            }
        }

        [DataSourceProperty]
        public string[] ImageIDs
        {
            get
            {
                return this._imageIDs;
            }
            set
            {
                if (this._imageIDs == value)
                {
                    return;
                }
                this._imageIDs = value;
                base.OnPropertyChangedWithValue<string[]>(value, "ImageIDs");
            }
        }

        [DataSourceProperty]
        public int OptionTypeID
        {
            get
            {
                return this._optionTypeId;
            }
            set
            {
                if (this._optionTypeId == value)
                {
                    return;
                }
                this._optionTypeId = value;
                base.OnPropertyChangedWithValue(value, "OptionTypeID");
            }
        }

        [DataSourceProperty]
        public bool IsRelevant
        {
            get
            {
                return this._isRelevant;
            }
            set
            {
                if (this._isRelevant == value)
                {
                    return;
                }
                this._isRelevant = value;
                base.OnPropertyChangedWithValue(value, "IsRelevant");
            }
        }

        /// <summary>
        /// RefreshValues runs here, so name and description are filled at construction. Because it
        /// is virtual, an override in a subclass runs before that subclass's constructor body.
        /// </summary>
        protected ADGenericOptionDataVM(IOptionData option, TextObject name, TextObject description, OptionsVM.OptionsDataType typeID)
        {
            this.Option = option;
            this._nameObj = name;
            this._descriptionObj = description;
            this.OptionTypeID = (int)typeID;
            this.RefreshValues();
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            this.Name = this._nameObj.ToString();
            this.Description = this._descriptionObj.ToString();
        }

        public object GetOptionType()
        {
            return this.Option.GetOptionType();
        }

        public IOptionData GetOptionData()
        {
            return this.Option;
        }

        public abstract void UpdateValue();

        public abstract void Cancel();

        public abstract bool IsChanged();

        public abstract void SetValue(float value);

        public abstract void ResetData();

        public abstract void ApplyValue();
    }
}
