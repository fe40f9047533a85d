/*
 * Drives a settings screen that groups options into four categories, each an ADOptionCategoryVM
 * built from an ADOptionsProvider list. Done commits every option with UpdateValue and then saves
 * through ConfigManager. Cancel calls Cancel on each category. Reset writes default values after a
 * confirmation dialog. All three exits run HandleClose, which clears the SubModule open flag and
 * runs the optional callback. When built with autoHandleClose, the exits also drop the game-state
 * disable request and pop the screen. SetConfig lets individual options apply a value at once, but
 * only after the constructor has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ScreenSystem;

namespace ArmsDealer
{
    public class ADConfigVM : ViewModel
    {
        /// <summary>
        /// Run by HandleClose; only the Action constructor sets it, so it is null when the bool
        /// constructor is used directly.
        /// </summary>
        private readonly Action _onClose;

        /// <summary>
        /// When true, this object registers itself as an active-state disable request and pops its
        /// own screen on every exit path; the Action constructor always passes false.
        /// </summary>
        private bool _autoHandleClose;

        private readonly ADOptionCategoryVM _commonOptionCategory;
        private readonly ADOptionCategoryVM _meleeWeaponOptionCategory;
        private readonly ADOptionCategoryVM _rangeWeaponOptionCategory;
        private readonly ADOptionCategoryVM _armorOptionCategory;

        /// <summary>
        /// Holds the categories in display order: common, armor, ranged, melee, which differs from
        /// their creation order. ExecuteCancel, ExecuteDone, IsOptionsChanged and SetConfig all
        /// walk this list.
        /// </summary>
        protected readonly List<ADOptionCategoryVM> _categories;

        /// <summary>
        /// Both index fields are written together by SetSelectedCategory; only CategoryIndex is
        /// bound and raises a change notification.
        /// </summary>
        private int _categoryIndex;
        private int _currentCategoryIndex;

        private string _title;
        private string _cancelLbl;
        private string _doneLbl;
        private string _resetLbl;

        /// <summary>
        /// Set as the constructor's last step, so any SetConfig call made while the categories and
        /// values are still being built does nothing.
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
                // Notifies the view only on a real change, so setting the same index twice raises
                // no event; the string properties below follow the same rule.
                if (value != this._categoryIndex)
                {
                    this._categoryIndex = value;
                    base.OnPropertyChangedWithValue((int)value, "CategoryIndex");
                }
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
                if (value != this._title)
                {
                    this._title = value;
                    base.OnPropertyChangedWithValue(value, "Title");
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
                if (value != this._cancelLbl)
                {
                    this._cancelLbl = value;
                    base.OnPropertyChangedWithValue(value, "CancelLbl");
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
                if (value != this._doneLbl)
                {
                    this._doneLbl = value;
                    base.OnPropertyChangedWithValue(value, "DoneLbl");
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
                if (value != this._resetLbl)
                {
                    this._resetLbl = value;
                    base.OnPropertyChangedWithValue(value, "ResetLbl");
                }
            }
        }
         public ADOptionCategoryVM CommonOptions
        {
            get
            {
                return this._commonOptionCategory;
            }
        }        
        public ADOptionCategoryVM MeleeWeaponOptions
        {
            get
            {
                return this._meleeWeaponOptionCategory;
            }
        }
        public ADOptionCategoryVM RangeWeaponOptions
        {
            get
            {
                return this._rangeWeaponOptionCategory;
            }
        }
        public ADOptionCategoryVM ArmorOptions
        {
            get
            {
                return this._armorOptionCategory;
            }
        }

        /// <summary>
        /// Builds all four categories, fills the list, selects index 0 (the common category),
        /// registers the disable request if needed, loads the labels, and only then marks the
        /// object initialized.
        /// </summary>
        public ADConfigVM(bool autoHandleClose)
        {
            this._autoHandleClose = autoHandleClose;
            this._categories = new List<ADOptionCategoryVM>();

            this._meleeWeaponOptionCategory = new ADOptionCategoryVM(this, new TextObject("{=adConfigMeleeWeaponSetting}MeleeWeaponSetting", null), ADOptionsProvider.GetMeleeWeaponOptionsList());
            this._rangeWeaponOptionCategory = new ADOptionCategoryVM(this, new TextObject("{=adConfigRangeWeaponSetting}RangeWeaponSetting", null), ADOptionsProvider.GetRangeWeaponOptionsList());
            this._armorOptionCategory = new ADOptionCategoryVM(this, new TextObject("{=adConfigArmorSetting}ArmorSetting", null), ADOptionsProvider.GetArmorOptionsList());
            this._commonOptionCategory = new ADOptionCategoryVM(this, new TextObject("{=adConfigLogicalSetting}CommonSetting", null), ADOptionsProvider.GetCommonOptionsList());
            
            this._categories.Add(this._commonOptionCategory);
            this._categories.Add(this._armorOptionCategory);
            this._categories.Add(this._rangeWeaponOptionCategory);
            this._categories.Add(this._meleeWeaponOptionCategory);
            this.SetSelectedCategory(0);
            // Registration needs a running game. Each close path unregisters under the same two
            // checks, so the request is only released when it was made.
            if (Game.Current != null && this._autoHandleClose)
            {
                Game.Current.GameStateManager.RegisterActiveStateDisableRequest(this);
            }
            this.RefreshValues();
            this._isInitialized = true;
        }

        /// <summary>
        /// Chains to the bool constructor with false, so closing the screen is left entirely to the
        /// supplied callback.
        /// </summary>
        public ADConfigVM(Action onClose) : this(false)
        {
            this._onClose = onClose;
        }
        /// <summary>
        /// Save Mods Configuration
        /// </summary>
        public void SaveADConfig()
        {
            // Any exception from UpdateConfig is caught and shown as a red failure message instead
            // of propagating. The green message appears only when UpdateConfig returns normally.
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
        public override void RefreshValues()
        {
            base.RefreshValues();

            // Each TextObject uses a localization id with English fallback text, so calling this
            // again re-reads the labels in the current language.
            this.Title = new TextObject("{=adConfigArmsDealer}ArmsDealer Config").ToString();
            this.CancelLbl = new TextObject("{=adCancel}Cancel", null).ToString();
            this.DoneLbl = new TextObject("{=adConfirm}Done", null).ToString();
            this.ResetLbl = new TextObject("{=adReset}Reset", null).ToString();

            // Lets each category refresh its own option entries after the screen labels are set.
            this.MeleeWeaponOptions.RefreshValues();
            this.RangeWeaponOptions.RefreshValues();
            this.ArmorOptions.RefreshValues();
            this.CommonOptions.RefreshValues();
        }

        public void HandleClose()
        {
            // The static flag is cleared before the callback runs, even when there is no callback
            // and the method returns early.
            SubModule._configurationSettingsIsOpen = false;
            Action onClose = this._onClose;
            if (onClose == null)
            {
                return;
            }
            onClose();
        }

        private void SetSelectedCategory(int index)
        {
            this.CategoryIndex = index;
            this._currentCategoryIndex = index;
        }

        public override void OnFinalize()
        {
            base.OnFinalize();
        }

        public void ExecuteCancel()
        {
            // Each category reverts its own pending edits; nothing is saved before closing.
            foreach (ADOptionCategoryVM optionCategoryVM in this._categories)
            {
                optionCategoryVM.Cancel();
            }
            this.HandleClose();
            if (this._autoHandleClose)
            {
                if (Game.Current != null)
                {
                    Game.Current.GameStateManager.UnregisterActiveStateDisableRequest(this);
                }
                ScreenManager.PopScreen();
            }
        }

        public void ExecuteDone()
        {
            // Every option in every category pushes its value with UpdateValue before SaveADConfig
            // writes, so the saved config matches what the screen shows.
            foreach (ADGenericOptionDataVM optionData in this._categories.SelectMany((ADOptionCategoryVM c) => c.Options))
            {
                optionData.UpdateValue();
            }
            this.SaveADConfig();
            this.HandleClose();
            if (this._autoHandleClose)
            {
                if (Game.Current != null)
                {
                    Game.Current.GameStateManager.UnregisterActiveStateDisableRequest(this);
                }
                ScreenManager.PopScreen();
            }
        }

        public void ExecuteResetToDefault()
        {
            // Only the Ok button runs OnResetToDefaults; the negative action is null, so Cancel
            // just closes the dialog and leaves the screen open.
            InformationManager.ShowInquiry(new InquiryData("", new TextObject("{=adConfigResetQuestion}Reset to default settings?", null).ToString(), true, true, new TextObject("{=adConfirm}Ok", null).ToString(), new TextObject("{=adCancel}Cancel", null).ToString(), new Action(this.OnResetToDefaults), null, "", 0f, null), false, false);
        }

        public bool IsOptionsChanged()
        {
            // Returns true as soon as any category reports a change; with no changes in any
            // category it returns false.
            return this._categories.Any((ADOptionCategoryVM c) => c.IsChanged());
        }

        private void OnResetToDefaults()
        {
            // Defaults are written directly through ConfigManager without updating the option view
            // models, and the screen then closes the same way Done and Cancel do.
            ConfigManager.Instance.WriteConfigWithDefaultValues();
            this.HandleClose();
            if (this._autoHandleClose)
            {
                if (Game.Current != null)
                {
                    Game.Current.GameStateManager.UnregisterActiveStateDisableRequest(this);
                }
                ScreenManager.PopScreen();
            }
        }

        public void SetConfig(IOptionData data, float val)
        {
            // Options are matched by reference against each entry's GetOptionData across all
            // categories; if more than one entry holds the same data, each one gets val.
            if (!_isInitialized) return;
            // Only the non-action option that holds data gets val, and it is applied at once.
            foreach (ADGenericOptionDataVM optionData in this._categories.SelectMany((ADOptionCategoryVM c) => c.Options))
            {
                if (!optionData.IsAction && optionData.GetOptionData() == data)
                {
                    optionData.SetValue(val);
                    optionData.UpdateValue();
                }
            }
        }
    }
}
