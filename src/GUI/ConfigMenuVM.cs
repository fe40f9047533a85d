/*
 * Builds the view model for a settings screen that edits the fields of
 * ConfigManager.Instance.Config, grouped into four categories whose option lists come from
 * iterator properties. The constructor reloads the config, wraps each list in an
 * ArmsDealerCategoryVM, pauses the active game state and refreshes the categories. Each numeric or
 * toggle option takes its starting value from the shared config and carries a delegate that writes
 * the new value back to it. Confirming calls UpdateValue on every option, may show a reload
 * notice, then saves through ConfigManager, refreshes GlobalSettings and raises SaveConfigAction.
 * Cancelling calls Cancel on every option instead, and both paths end in OnFinished.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.GUIVM;
using TaleWorlds.Core.ViewModelCollection.Input;
using System.Xml.Serialization;

namespace ArmsDealer.GUI
{
    /// <summary>
    /// Holds one ArmsDealerCategoryVM per settings group, plus the flags PromptIsOpen, ResetMode
    /// and IsFinished. The methods here write those flags but never read them.
    /// </summary>
    public class ConfigMenuVM : ViewModel
    {
        /// <summary>
        /// Because the event is static, its subscribers belong to the type rather than to one menu
        /// instance, so they stay attached after a menu is gone. Only SaveToConfig raises it, after
        /// the config update, the GlobalSettings refresh and the success message.
        /// </summary>
        public static event Action SaveConfigAction;

        /// <summary>
        /// The label strings are resolved once, when the view model is constructed, from the
        /// localization id in braces, with the trailing text as fallback. A language change made
        /// after that does not update them.
        /// </summary>
        public string Title { get; } = new TextObject("{=adConfigArmsDealer}ArmsDealer").ToString();

        public string CloseText { get; } = new TextObject("{=adCancel}Cancel").ToString();

        public string SaveText { get; } = new TextObject("{=adConfirm}Confirm").ToString();

        /// <summary>
        /// Starts false and only OnFinished sets it to true. No method here sets it back to false.
        /// </summary>
        internal bool IsFinished { get; set; } = false;

        /// <summary>
        /// The insertion order in the constructor (melee, logical, range, armor) is the order in
        /// which ExecuteDone and ExecuteCancel visit the categories.
        /// </summary>
        private List<ArmsDealerCategoryVM> _allCategories = new List<ArmsDealerCategoryVM>();

        public ConfigMenuVM()
        {
            // The config must be reloaded before any option list is enumerated. Each option is
            // built with the current value of its config field as an argument, so it captures
            // whatever is loaded at the moment the iterator yields it.
            ConfigManager.Instance.ReadConfig();

            // Each list property is an iterator, so passing it here creates no options yet. The
            // config values are read only when the category enumerates the sequence, which is why
            // ReadConfig must run first.
            MeleeOptions = new ArmsDealerCategoryVM(this, new TextObject("{=adConfigMeleeWeaponSetting}Melee Weapon Settings"), MeleeWeaponSetting);
            LogicalOptions = new ArmsDealerCategoryVM(this, new TextObject("{=adConfigLogicalSetting}Logical Setting"), LogicalSettingList);
            RangeOptions = new ArmsDealerCategoryVM(this, new TextObject("{=adConfigRangeWeaponSetting}Range Weapon Settings"), RangeWeaponSetting);
            ArmorOptions = new ArmsDealerCategoryVM(this, new TextObject("{=adConfigArmorSetting}Armor Settings"), ArmorSetting);

            // These are the same four objects the properties expose. Collecting them lets confirm
            // and cancel loop over every category without naming each one.
            _allCategories.Add(MeleeOptions);
            _allCategories.Add(LogicalOptions);
            _allCategories.Add(RangeOptions);
            _allCategories.Add(ArmorOptions);

            // Pausing runs before the first refresh and records the previous pause flag in
            // OldGameStateManagerDisabledStatus.
            PauseGame();
            RefreshValues();
        }

        /// <summary>
        /// Refreshes the base view model first, then each category in a fixed order. The
        /// constructor relies on this call to fill the freshly built categories.
        /// </summary>
        public override void RefreshValues()
        {
            // Any exception is discarded, so a failure in one category leaves the categories after
            // it unrefreshed, and the caller gets no signal.
            try
            {
                base.RefreshValues();

                // The order here (melee, logical, range, armor) matches the order in
                // _allCategories.
                MeleeOptions.RefreshValues();
                LogicalOptions.RefreshValues();
                RangeOptions.RefreshValues();
                ArmorOptions.RefreshValues();
            }
            catch (Exception)
            {
            }
        }

        // 完成配置
        private void ExecuteDone()
        {
            // On the confirm path, option values are committed before the config is compared and
            // saved. Any exception ends the sequence silently, so an error in one option's
            // UpdateValue also skips saving and OnFinished.
            try
            {
                foreach (ArmsDealerCategoryVM categoryVM in this._allCategories)
                {
                    foreach (ConfigOptionsMenuItemVM optionsMenuItemVM in categoryVM.Options)
                    {
                        // UpdateValue runs once per option, following the order of _allCategories
                        // and then the order of each category's Options collection.
                        optionsMenuItemVM.UpdateValue();
                    }
                }

                // The comparison runs after the options are committed but before SaveToConfig
                // calls GlobalSettings.Instance.RefreshValues. It therefore compares the troop
                // count now in the config with the value GlobalSettings held before this save.
                // Example: GlobalSettings holds 20 and the committed value is 30, so the reload
                // notice appears; if the committed value is also 20, nothing is shown.
                if (ConfigManager.Instance.Config.BlackFlagTroopNum != GlobalSettings.Instance.BlackFlagTroopNum)
                {
                    // Set before the inquiry opens; both button callbacks below clear it again.
                    PromptIsOpen = true;
                    // The inquiry uses plain text without localization ids and asks the player to
                    // reload the save so that all settings take effect. Only the affirmative
                    // button is shown. Opening it does not hold up this method, so saving and
                    // OnFinished run at once while the notice is still on screen.
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("需要重新加载存档").ToString(), new TextObject("为了使所有配置项生效，需要立刻重新加载存档，否则会出现问题").ToString(), true, false, "确认", string.Empty, new Action(() =>
                    {
                        // The affirmative and negative callbacks do the same thing: they only
                        // clear the flag.
                        PromptIsOpen = false;
                    }), new Action(() =>
                    {
                       PromptIsOpen = false;
                    }), ""), false);
                }

                // Saving comes before OnFinished, so IsFinished is raised only after ConfigManager
                // has been updated. SaveToConfig catches its own exceptions, so a failed save
                // still reaches OnFinished.
                SaveToConfig();
                OnFinished();
            }
            catch (Exception)
            {
            }
        }

        // 取消配置
        public void ExecuteCancel()
        {
            // On the cancel path, every option gets Cancel and nothing goes through ConfigManager.
            // An exception in any Cancel call skips the remaining options and OnFinished.
            try
            {
                // Categories are visited in the same order as on the confirm path.
                foreach (ArmsDealerCategoryVM categoryVM in this._allCategories)
                {
                    foreach (ConfigOptionsMenuItemVM optionsMenuItemVM in categoryVM.Options)
                    {
                        optionsMenuItemVM.Cancel();
                    }
                }
                // Reached only if every Cancel call returned without throwing.
                OnFinished();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks the screen as finished only while SubModule._configurationSettingsIsOpen is true.
        /// When that flag is false the call does nothing, and IsFinished keeps its earlier value.
        /// </summary>
        public void OnFinished()
        {
            try
            {
                // The flag is read through the SubModule type, not through this instance, so its
                // state comes from outside this view model.
                bool flag = SubModule._configurationSettingsIsOpen;
                if (flag)
                {
                    this.IsFinished = true;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the shared config object in place through ResetToDefault. It does not save,
        /// refresh the categories or touch ResetMode. The reset toggle path, by contrast, only sets
        /// ResetMode after the player confirms.
        /// </summary>
        private void OnResetToDefaults()
        { 
            ConfigManager.Instance.Config.ResetToDefault();
        }

        /// <summary>
        /// Registers the label under the given text variable name through MBTextManager and returns
        /// the same string. One call can therefore publish the variable and also serve as the
        /// option's name argument. Example: SetOptionName("IncreaseAttackNum", label) sets the
        /// variable IncreaseAttackNum to label and returns label.
        /// </summary>
        private static string SetOptionName(string variableName, string text)
        {
            MBTextManager.SetTextVariable(variableName, text, false);
            return text;
        }

        /// <summary>
        /// Yields the general options in display order. Each numeric option receives a name, an
        /// optional second text, a flag that is true exactly where its setter truncates to int and
        /// false where it keeps the float, then the minimum, maximum, current config value and
        /// setter. Toggle options pass the current bool as 1 or 0 and write a bool back. The last
        /// item is a reset toggle that starts at 0 and calls OnResetValuesToggled.
        /// </summary>
        private IEnumerable<IOptionData> LogicalSettingList
        {
            get
            {
                // Integer settings are stored by casting the incoming float, which truncates
                // toward zero: 37.9 is stored as 37. The range here is 1 to 200.
                yield return new NumbericOption(SetOptionName("IncreaseAttackNum", new TextObject("{=adConfigIncreaseAttackNum}Increase Attack Num").ToString()), null, null, true, 1f, 200f, ConfigManager.Instance.Config.IncreaseAttackNum, delegate (float x)
                {
                    ConfigManager.Instance.Config.IncreaseAttackNum = (int)x;
                });
                yield return new NumbericOption(SetOptionName("DeclineAttackNum", new TextObject("{=adConfigDeclineAttackNum}Decline Attack Num").ToString()), null, null, true, 1f, 200f, ConfigManager.Instance.Config.DeclineAttackNum, delegate (float x)
                {
                    ConfigManager.Instance.Config.DeclineAttackNum = (int)x;
                });
                // Range 1 to 20, stored as an int.
                yield return new NumbericOption(SetOptionName("AddXpExpRate", new TextObject("{=adConfigAddXpExpRate}Add Xp Exp Rate").ToString()), null, null, true, 1f, 20f, ConfigManager.Instance.Config.AddXpExpRate, delegate (float x)
                {
                    ConfigManager.Instance.Config.AddXpExpRate = (int)x;
                });
                // Cooldowns in this list allow 0 to 150, except BlackFlagCooldown further down.
                yield return new NumbericOption(SetOptionName("CooldownAddXP", new TextObject("{=adConfigCooldownAddXP}Cooldown Add XP").ToString()), null, null, true, 0, 150, ConfigManager.Instance.Config.CooldownAddXP, delegate (float x)
                {
                    ConfigManager.Instance.Config.CooldownAddXP = (int)x;
                });
                // BuyTroopsRate and BloodResume store the float unchanged within 0 to 1, so a
                // fraction such as 0.25 is kept. Their flag before the range is false.
                yield return new NumbericOption(SetOptionName("BuyTroopsRate", new TextObject("{=adConfigBuyTroopsRate}Buy Troops Rate").ToString()), null, null, false, 0f, 1f, ConfigManager.Instance.Config.BuyTroopsRate, delegate (float x)
                {
                    ConfigManager.Instance.Config.BuyTroopsRate = x;
                });
                yield return new NumbericOption(SetOptionName("BloodResume", new TextObject("{=adConfigBloodRate}Blood Resume").ToString()), new TextObject("{strHealCalculate}").ToString(), null, false, 0f, 1f, ConfigManager.Instance.Config.BloodResume, delegate (float x)
                {
                    ConfigManager.Instance.Config.BloodResume = x;
                });
                yield return new NumbericOption(SetOptionName("RebuildCooldown", new TextObject("{=adConfigRebuildCooldown}Rebuild Cooldown").ToString()), null, null, true, 0, 150, ConfigManager.Instance.Config.RebuildCooldown, delegate (float x)
                {
                    ConfigManager.Instance.Config.RebuildCooldown = (int)x;
                });
                yield return new NumbericOption(SetOptionName("DonateCooldown", new TextObject("{=adConfigHelpPoorCooldown}Donate Cooldown").ToString()), null, null, true, 0, 150, ConfigManager.Instance.Config.DonateCooldown, delegate (float x)
                {
                    ConfigManager.Instance.Config.DonateCooldown = (int)x;
                });

                // This is the value ExecuteDone compares against GlobalSettings to decide whether
                // to show the reload notice. Its range is 0 to 60.
                yield return new NumbericOption(SetOptionName("BlackFlagTroopNum", new TextObject("{=adConfigBlackFlagTroopNum}BlackFlag Troop Num").ToString()), null, null, true, 0, 60, ConfigManager.Instance.Config.BlackFlagTroopNum, delegate (float x)
                {
                    ConfigManager.Instance.Config.BlackFlagTroopNum = (int)x;
                });

                // Range 0 to 720, wider than the 0 to 150 of the other cooldowns in this list.
                yield return new NumbericOption(SetOptionName("BlackFlagCooldown", new TextObject("{=adConfigBlackFlagCooldown}BlackFlag Cooldown").ToString()), null, null, true, 0, 720, ConfigManager.Instance.Config.BlackFlagCooldown, delegate (float x)
                {
                    ConfigManager.Instance.Config.BlackFlagCooldown = (int)x;
                });

                // A narrow range of 0 to 10, while AddXpToLord below allows 0 to 30000.
                yield return new NumbericOption(SetOptionName("AddMoneyToLord", new TextObject("{=adConfigAddMoneyToLord}Add Money To Lord").ToString()), null, null, true, 0, 10, ConfigManager.Instance.Config.AddMoneyToLord, delegate (float x)
                {
                    ConfigManager.Instance.Config.AddMoneyToLord = (int)x;
                });
                yield return new NumbericOption(SetOptionName("AddXpToLord", new TextObject("{=adConfigAddXpToLord}Add Xp To Lord").ToString()), null, null, true, 0, 30000, ConfigManager.Instance.Config.AddXpToLord, delegate (float x)
                {
                    ConfigManager.Instance.Config.AddXpToLord = (int)x;
                });

                
                // The starting state is passed as a float, with true mapped to 1 and false to 0.
                // The delegate receives the new state as a bool and stores it directly.
                yield return new ToggleOption(SetOptionName("HasChildrenLimit", new TextObject("{=adConfigHasChildrenLimit}Has Children Limit").ToString()), null, null, null, ConfigManager.Instance.Config.HasChildrenLimit ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.HasChildrenLimit = x;
                });
                yield return new ToggleOption(SetOptionName("FakeTournamaent", new TextObject("{=adConfigFakeTournamaent}Fake Tournamaent").ToString()), null, null, null, ConfigManager.Instance.Config.FakeTournamaent ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.FakeTournamaent = x;
                });
                yield return new ToggleOption(SetOptionName("ToggleLegacyTask", new TextObject("{=adConfigToggleLegacyTask}Toggle Legacy Task").ToString()), null, null, null, ConfigManager.Instance.Config.ToggleLegacyTask ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.ToggleLegacyTask = x;
                });

                yield return new ToggleOption(SetOptionName("SkipMainTask", new TextObject("{=adConfigSkipMainTask}SkipMainTask").ToString()), null, null, null, ConfigManager.Instance.Config.SkipMainTask ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.SkipMainTask = x;
                });
                yield return new NumbericOption(SetOptionName("TrainCooldown", new TextObject("{=adConfigTrainCooldown}").ToString()), null, null, true, 0, 200, ConfigManager.Instance.Config.TrainCooldown, delegate (float x)
                {
                    ConfigManager.Instance.Config.TrainCooldown = (int)x;
                });
                // Range 1 to 10, so the stored value is never below 1 when it comes from this
                // option.
                yield return new NumbericOption(SetOptionName("UpgradeDifficulty", new TextObject("{=adConfigUpgradeDifficulty}Upgrade Difficulty").ToString()), null, null, true, 1f, 10f, ConfigManager.Instance.Config.UpgradeDifficulty, delegate (float x)
                {
                    ConfigManager.Instance.Config.UpgradeDifficulty = (int)x;
                });
                // Stored as the plain bool.
                yield return new ToggleOption(SetOptionName("AutoUpgrade", new TextObject("{=adConfigAutoUpgrade}Auto Upgrade").ToString()), null, null, null, ConfigManager.Instance.Config.AutoUpgrade ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.AutoUpgrade = x;
                });

                // These three labels contain a placeholder in braces that is filled when the text
                // is turned into a string. The toggles write TroopGender, TroopGender2 and
                // TroopGender3, while their localization ids end in nothing, 1 and 2.
                yield return new ToggleOption(SetOptionName("TroopGender", new TextObject("{=adConfigTroopGender}{AD_DIY_Troop_Name} is Female").ToString()), null, null, null, ConfigManager.Instance.Config.TroopGender ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.TroopGender = x;
                });
                yield return new ToggleOption(SetOptionName("TroopGender2", new TextObject("{=adConfigTroopGender1}{AD_DIY_Troop_Name_1} is Female").ToString()), null, null, null, ConfigManager.Instance.Config.TroopGender2 ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.TroopGender2 = x;
                });
                yield return new ToggleOption(SetOptionName("TroopGender3", new TextObject("{=adConfigTroopGender2}{AD_DIY_Troop_Name_2} is Female").ToString()), null, null, null, ConfigManager.Instance.Config.TroopGender3 ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.TroopGender3 = x;
                });



                // 重置为默认值
                yield return new ToggleOption(new TextObject("{=adConfigResetToDefault}Reset Values").ToString(), new TextObject("{=adConfigResetToDefaultInfo}Reset Values,then click Confirm").ToString(), null, null, 0.0f, new Action<bool>(this.OnResetValuesToggled));
            }
        }

        /// <summary>
        /// Yields the melee weapon options. Every damage value ranges 80 to 666 and every speed 50
        /// to 150, all truncated to int. Chengying, Modao and Tulong each get swing and thrust
        /// pairs, Pishan gets swing values only and Liangyin thrust values only.
        /// </summary>
        private IEnumerable<IOptionData> MeleeWeaponSetting
        {
            get
            {
                // Example: moving this option to 120 writes 120 to ChengyingSwingDamage once the
                // setter runs. The starting position is the value ReadConfig loaded.
                yield return new NumbericOption(SetOptionName("ChengyingSwingDamage", new TextObject("{=adConfigChengyingSwingDamage}Chengying Swing Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.ChengyingSwingDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.ChengyingSwingDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ChengyingSwingSpeed", new TextObject("{=adConfigChengyingSwingSpeed}Chengying Swing Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.ChengyingSwingSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.ChengyingSwingSpeed = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ChengyingThrustDamage", new TextObject("{=adConfigChengyingThrustDamage}Chengying Thrust Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.ChengyingThrustDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.ChengyingThrustDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ChengyingThrustSpeed", new TextObject("{=adConfigChengyingThrustSpeed}Chengying Thrust Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.ChengyingThrustSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.ChengyingThrustSpeed = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ModaoSwingDamage", new TextObject("{=adConfigModaoSwingDamage}Modao Swing Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.ModaoSwingDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.ModaoSwingDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ModaoSwingSpeed", new TextObject("{=adConfigModaoSwingSpeed}Modao Swing Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.ModaoSwingSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.ModaoSwingSpeed = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ModaoThrustDamage", new TextObject("{=adConfigModaoThrustDamage}Modao Thrust Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.ModaoThrustDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.ModaoThrustDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ModaoThrustSpeed", new TextObject("{=adConfigModaoThrustSpeed}Modao Thrust Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.ModaoThrustSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.ModaoThrustSpeed = (int)x;
                });
                yield return new NumbericOption(SetOptionName("TulongSwingDamage", new TextObject("{=adConfigTulongSwingDamage}Tulong Swing Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.TulongSwingDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.TulongSwingDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("TulongSwingSpeed", new TextObject("{=adConfigTulongSwingSpeed}Tulong Swing Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.TulongSwingSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.TulongSwingSpeed = (int)x;
                });
                yield return new NumbericOption(SetOptionName("TulongThrustDamage", new TextObject("{=adConfigTulongThrustDamage}Tulong Thrust Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.TulongThrustDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.TulongThrustDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("TulongThrustSpeed", new TextObject("{=adConfigTulongThrustSpeed}Tulong Thrust Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.TulongThrustSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.TulongThrustSpeed = (int)x;
                });

                // Pishan has no thrust entries in this list.
                yield return new NumbericOption(SetOptionName("PishanSwingDamage", new TextObject("{=adConfigPishanSwingDamage}Pishan Swing Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.PishanSwingDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.PishanSwingDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("PishanSwingSpeed", new TextObject("{=adConfigPishanSwingSpeed}Pishan Swing Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.PishanSwingSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.PishanSwingSpeed = (int)x;
                });

                // Liangyin has no swing entries in this list.
                yield return new NumbericOption(SetOptionName("LiangyinThrustDamage", new TextObject("{=adConfigLiangyinThrustDamage}Liangyin Thrust Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.LiangyinThrustDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.LiangyinThrustDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("LiangyinThrustSpeed", new TextObject("{=adConfigLiangyinThrustSpeed}Liangyin Thrust Speed").ToString()), null, null, true, 50, 150, ConfigManager.Instance.Config.LiangyinThrustSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.LiangyinThrustSpeed = (int)x;
                });
            }
        }

        /// <summary>
        /// Yields the ranged weapon options. The three weight options keep the float within 0.1 to
        /// 1 and carry a second text from a localization id; every other numeric option here stores
        /// an int. AllowGreatBomb is the only toggle in this list.
        /// </summary>
        private IEnumerable<IOptionData> RangeWeaponSetting
        {
            get
            {
                // The text variable is named ZhugejianWeight, but the value goes to
                // Config.ZhugeWeight, so variable names and config fields do not always match.
                yield return new NumbericOption(SetOptionName("ZhugejianWeight", new TextObject("{=adConfigZhugejianWeight}Zhuge jian Weight").ToString()), new TextObject("{=adConfigOriginWeight}").ToString(), null, false, 0.1f, 1f, ConfigManager.Instance.Config.ZhugeWeight, delegate (float x)
                {
                    ConfigManager.Instance.Config.ZhugeWeight = x;
                });
                // Range 20 to 1000, much wider than the 1 to 100 of ZhugeStackAmount below.
                yield return new NumbericOption(SetOptionName("ZhugejianStackAmount", new TextObject("{=adConfigZhugejianStackAmount}Zhugejian Stack Amount").ToString()), null, null, true, 20, 1000, ConfigManager.Instance.Config.ZhugejianStackAmount, delegate (float x)
                {
                    ConfigManager.Instance.Config.ZhugejianStackAmount = (int)x;
                });
                // This option carries a second text from the adConfigReload id, with a range of 1
                // to 100.
                yield return new NumbericOption(SetOptionName("ZhugeStackAmount", new TextObject("{=adConfigZhugeStackAmount}Zhuge Stack Amount").ToString()), new TextObject("{=adConfigReload}Zhuge Stack Amount").ToString(), null, true, 1, 100, ConfigManager.Instance.Config.ZhugeStackAmount, delegate (float x)
                {
                    ConfigManager.Instance.Config.ZhugeStackAmount = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ZhugeThrustDamage", new TextObject("{=adConfigZhugeThrustDamage}Zhuge ThrustDamage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.ZhugeThrustDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.ZhugeThrustDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("ZhugeMissileSpeed", new TextObject("{=adConfigZhugeMissileSpeed}Zhuge MissileSpeed").ToString()), null, null, true, 100, 300, ConfigManager.Instance.Config.ZhugeMissileSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.ZhugeMissileSpeed = (int)x;
                });

                // Same 0.1 to 1 float range and second text id as the Zhuge weight.
                yield return new NumbericOption(SetOptionName("BoomWeight", new TextObject("{=adConfigBoomWeight}Boom Weight").ToString()), new TextObject("{=adConfigOriginWeight}").ToString(), null, false, 0.1f, 1f, ConfigManager.Instance.Config.BoomWeight, delegate (float x)
                {
                    ConfigManager.Instance.Config.BoomWeight = x;
                });
                // Range 1 to 500.
                yield return new NumbericOption(SetOptionName("BoomStackAmount", new TextObject("{=adConfigBoomStackAmount}Boom Stack Amountt").ToString()), null, null, true, 1, 500, ConfigManager.Instance.Config.BoomStackAmount, delegate (float x)
                {
                    ConfigManager.Instance.Config.BoomStackAmount = (int)x;
                });

                // The minimum here is 100, higher than the 80 used by the other damage options.
                yield return new NumbericOption(SetOptionName("BoomDamage", new TextObject("{=adConfigBoomDamage}Boom Damage").ToString()), null, null, true, 100, 666, ConfigManager.Instance.Config.BoomDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.BoomDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("BoomMissileSpeed", new TextObject("{=adConfigBoomMissileSpeed}Boom MissileSpeed").ToString()), null, null, true, 100, 500, ConfigManager.Instance.Config.BoomMissileSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.BoomMissileSpeed = (int)x;
                });
                yield return new ToggleOption(SetOptionName("AllowGreatBomb", new TextObject("{=adConfigAllowGreatBomb}Allow Great Bomb").ToString()), null, null, null, ConfigManager.Instance.Config.AllowGreatBomb ? 1f : 0f, delegate (bool x)
                {
                    ConfigManager.Instance.Config.AllowGreatBomb = x;
                });

                // Uses the adConfigOriginWeightArrow text id, unlike the other two weights, which
                // share adConfigOriginWeight.
                yield return new NumbericOption(SetOptionName("LuoriWeight", new TextObject("{=adConfigLuoriWeight}Luori Weight").ToString()), new TextObject("{=adConfigOriginWeightArrow}").ToString(), null, false, 0.1f, 1f, ConfigManager.Instance.Config.LuoriWeight, delegate (float x)
                {
                    ConfigManager.Instance.Config.LuoriWeight = x;
                });
                // Range 20 to 500.
                yield return new NumbericOption(SetOptionName("LuorijianStackAmount", new TextObject("{=adConfigLuorijianStackAmount}Luorijian Stack Amount").ToString()), null, null, true, 20, 500, ConfigManager.Instance.Config.LuorijianStackAmount, delegate (float x)
                {
                    ConfigManager.Instance.Config.LuorijianStackAmount = (int)x;
                });

                // Range 100 to 400, stored as an int.
                yield return new NumbericOption(SetOptionName("LuoriThrustSpeed", new TextObject("{=adConfigLuoriThrustSpeed}Luori Thrust Speed").ToString()), null, null, true, 100, 400, ConfigManager.Instance.Config.LuoriThrustSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.LuoriThrustSpeed = (int)x;
                });

                yield return new NumbericOption(SetOptionName("LuoriThrustDamage", new TextObject("{=adConfigLuoriThrustDamage}Luori Thrust Damage").ToString()), null, null, true, 80, 666, ConfigManager.Instance.Config.LuoriThrustDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.LuoriThrustDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("LuoriMissileSpeed", new TextObject("{=adConfigLuoriMissileSpeed}Luori Missile Speed").ToString()), null, null, true, 100, 300, ConfigManager.Instance.Config.LuoriMissileSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.LuoriMissileSpeed = (int)x;
                });

            }
        }

        /// <summary>
        /// Yields armor options and the Xuelifei and Daoli groups. Head, arm and leg armor allow 0
        /// to 666, while body armor starts at 20. Xuelifei and Daoli share identical ranges: weight
        /// 300 to 500, hit points 150 to 2000, maneuver 50 to 1000, charge damage 10 to 500 and
        /// speed 30 to 150.
        /// </summary>
        private IEnumerable<IOptionData> ArmorSetting
        {
            get
            {
                yield return new NumbericOption(SetOptionName("RuanjiaHeadArmor", new TextObject("{=adConfigRuanjiaHeadArmor}Ruanjia HeadArmor").ToString()), null, null, true, 0, 666, ConfigManager.Instance.Config.RuanjiaHeadArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.RuanjiaHeadArmor = (int)x;
                });
                // The body armor minimum is 20, unlike the 0 for head, arm and leg.
                yield return new NumbericOption(SetOptionName("RuanjiaBodyArmor", new TextObject("{=adConfigRuanjiaBodyArmor}Ruanjia BodyArmor").ToString()), null, null, true, 20, 666, ConfigManager.Instance.Config.RuanjiaBodyArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.RuanjiaBodyArmor = (int)x;
                });
                yield return new NumbericOption(SetOptionName("RuanjiaArmArmor", new TextObject("{=adConfigRuanjiaArmArmor}Ruanjia ArmArmor").ToString()), null, null, true, 0, 666, ConfigManager.Instance.Config.RuanjiaArmArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.RuanjiaArmArmor = (int)x;
                });
                yield return new NumbericOption(SetOptionName("RuanjiaLegArmor", new TextObject("{=adConfigRuanjiaLegArmor}Ruanjia LegArmor").ToString()), null, null, true, 0, 666, ConfigManager.Instance.Config.RuanjiaLegArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.RuanjiaLegArmor = (int)x;
                });

                yield return new NumbericOption(SetOptionName("JinsiruanjiaHeadArmor", new TextObject("{=adConfigJinsiruanjiaHeadArmor}Jinsiruanjia HeadArmor").ToString()), null, null, true, 0, 666, ConfigManager.Instance.Config.JinsiruanjiaHeadArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.JinsiruanjiaHeadArmor = (int)x;
                });
                yield return new NumbericOption(SetOptionName("JinsiruanjiaBodyArmor", new TextObject("{=adConfigJinsiruanjiaBodyArmor}Jinsiruanjia BodyArmor").ToString()), null, null, true, 20, 666, ConfigManager.Instance.Config.JinsiruanjiaBodyArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.JinsiruanjiaBodyArmor = (int)x;
                });
                yield return new NumbericOption(SetOptionName("JinsiruanjiaArmArmor", new TextObject("{=adConfigJinsiruanjiaArmArmor}Jinsiruanjia ArmArmor").ToString()), null, null, true, 0, 666, ConfigManager.Instance.Config.JinsiruanjiaArmArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.JinsiruanjiaArmArmor = (int)x;
                });
                yield return new NumbericOption(SetOptionName("JinsiruanjiaLegArmor", new TextObject("{=adConfigJinsiruanjiaLegArmor}Jinsiruanjia LegArmor").ToString()), null, null, true, 0, 666, ConfigManager.Instance.Config.JinsiruanjiaLegArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.JinsiruanjiaLegArmor = (int)x;
                });

                yield return new NumbericOption(SetOptionName("XuelifeiWeight", new TextObject("{=adConfigXuelifeiWeight}Xuelifei Weight").ToString()), null, null, true, 300, 500, ConfigManager.Instance.Config.XuelifeiWeight, delegate (float x)
                {
                    ConfigManager.Instance.Config.XuelifeiWeight = (int)x;
                });
                // The two hit points options are the only ones in this list with a second text.
                yield return new NumbericOption(SetOptionName("XuelifeiHitPoints", new TextObject("{=adConfigXuelifeiHitPoints}Xuelifei HitPoints").ToString()), new TextObject("{=adConfigOriginHitpPoints}Origin HitpPoints").ToString(), null, true, 150, 2000, ConfigManager.Instance.Config.XuelifeiHitPoints, delegate (float x)
                {
                    ConfigManager.Instance.Config.XuelifeiHitPoints = (int)x;
                });
                yield return new NumbericOption(SetOptionName("XuelifeiManeuver", new TextObject("{=adConfigXuelifeiManeuver}Xuelifei Maneuver").ToString()), null, null, true, 50, 1000, ConfigManager.Instance.Config.XuelifeiManeuver, delegate (float x)
                {
                    ConfigManager.Instance.Config.XuelifeiManeuver = (int)x;
                });
                yield return new NumbericOption(SetOptionName("XuelifeiChargeDamage", new TextObject("{=adConfigXuelifeiChargeDamage}Xuelifei ChargeDamage").ToString()), null, null, true, 10, 500, ConfigManager.Instance.Config.XuelifeiChargeDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.XuelifeiChargeDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("XuelifeiSpeed", new TextObject("{=adConfigXuelifeiSpeed}Xuelifei Speed").ToString()), null, null, true, 30, 150, ConfigManager.Instance.Config.XuelifeiSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.XuelifeiSpeed = (int)x;
                });

                yield return new NumbericOption(SetOptionName("DaoliWeight", new TextObject("{=adConfigDaoliWeight}Daoli Weight").ToString()), null, null, true, 300, 500, ConfigManager.Instance.Config.DaoliWeight, delegate (float x)
                {
                    ConfigManager.Instance.Config.DaoliWeight = (int)x;
                });
                yield return new NumbericOption(SetOptionName("DaoliHitPoints", new TextObject("{=adConfigDaoliHitPoints}Daoli HitPoints").ToString()), new TextObject("{=adConfigOriginHitpPoints}Origin HitpPoints").ToString(), null, true, 150, 2000, ConfigManager.Instance.Config.DaoliHitPoints, delegate (float x)
                {
                    ConfigManager.Instance.Config.DaoliHitPoints = (int)x;
                });
                yield return new NumbericOption(SetOptionName("DaoliManeuver", new TextObject("{=adConfigDaoliManeuver}Daoli Maneuver").ToString()), null, null, true, 50, 1000, ConfigManager.Instance.Config.DaoliManeuver, delegate (float x)
                {
                    ConfigManager.Instance.Config.DaoliManeuver = (int)x;
                });
                yield return new NumbericOption(SetOptionName("DaoliChargeDamage", new TextObject("{=adConfigDaoliChargeDamage}Daoli ChargeDamage").ToString()), null, null, true, 10, 500, ConfigManager.Instance.Config.DaoliChargeDamage, delegate (float x)
                {
                    ConfigManager.Instance.Config.DaoliChargeDamage = (int)x;
                });
                yield return new NumbericOption(SetOptionName("DaoliSpeed", new TextObject("{=adConfigDaoliSpeed}Daoli Speed").ToString()), null, null, true, 30, 150, ConfigManager.Instance.Config.DaoliSpeed, delegate (float x)
                {
                    ConfigManager.Instance.Config.DaoliSpeed = (int)x;
                });
                // Two HorceArmor body values, each 50 to 666. The second is stored in
                // HorceArmorBodyArmor1, while its localization id ends in 2.
                yield return new NumbericOption(SetOptionName("HorceArmorBodyArmor", new TextObject("{=adConfigHorceArmorBodyArmor1}HorceArmor BodyArmor").ToString()), null, null, true, 50, 666, ConfigManager.Instance.Config.HorceArmorBodyArmor, delegate (float x)
                {
                    ConfigManager.Instance.Config.HorceArmorBodyArmor = (int)x;
                });
                yield return new NumbericOption(SetOptionName("HorceArmorBodyArmor1", new TextObject("{=adConfigHorceArmorBodyArmor2}HorceArmor BodyArmor1").ToString()), null, null, true, 50, 666, ConfigManager.Instance.Config.HorceArmorBodyArmor1, delegate (float x)
                {
                    ConfigManager.Instance.Config.HorceArmorBodyArmor1 = (int)x;
                });

            }
        }

        /// <summary>
        /// Assigned once in the constructor and never reassigned; _allCategories holds these same
        /// instances.
        /// </summary>
        public ArmsDealerCategoryVM LogicalOptions { get; }
        public ArmsDealerCategoryVM MeleeOptions { get; }
        public ArmsDealerCategoryVM RangeOptions { get; }
        public ArmsDealerCategoryVM ArmorOptions { get; }
        public ArmsDealerCategoryVM NpcOptions { get; }
        public ArmsDealerCategoryVM DefaultOptions { get; }

        /// <summary>
        /// Persists through ConfigManager.UpdateConfig, reloads GlobalSettings through its
        /// RefreshValues, shows a green message and finally raises SaveConfigAction. The green
        /// message appears before subscribers run, so an exception from a subscriber leads to both
        /// the green and the red message. Steps already done are not rolled back.
        /// </summary>
        public void SaveToConfig()
        {
            try
            {
                // Runs first, so GlobalSettings refreshes after the config has been written
                // through ConfigManager.
                ConfigManager.Instance.UpdateConfig();
                GlobalSettings.Instance.RefreshValues();
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adConfigSaveSuccess}ArmsDealer configuration saved successfully.").ToString(), Colors.Green));
                // Every handler attached to the static event runs here, including handlers added
                // by earlier menu instances.
                SaveConfigAction.Invoke();
            }
            catch (Exception)
            {
                // Shown for an exception in any of the steps above, including the subscriber call.
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adConfigSaveFail}ArmsDealer configuration saved fail.").ToString(), Colors.Red));
            }
        }

        /// <summary>
        /// Reloads ConfigManager's config without rebuilding the categories. Options that were
        /// already yielded keep the starting values they captured.
        /// </summary>
        public void ReadConfig()
        {
            ConfigManager.Instance.ReadConfig();
        }

        /// <summary>
        /// Records the current ActiveStateDisabledByUser value and then sets it to true. When
        /// Game.Current is null nothing changes, and the recorded status keeps its previous value.
        /// </summary>
        internal void PauseGame()
        {
            try
            {
                // Without a running game there is no GameStateManager to change.
                if (Game.Current != null)
                {
                    this.OldGameStateManagerDisabledStatus = Game.Current.GameStateManager.ActiveStateDisabledByUser;
                    Game.Current.GameStateManager.ActiveStateDisabledByUser = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the flag to false whenever a game exists, whatever status PauseGame recorded in
        /// OldGameStateManagerDisabledStatus.
        /// </summary>
        internal void UnpauseGame()
        {
            try
            {
                if (Game.Current != null)
                {
                    Game.Current.GameStateManager.ActiveStateDisabledByUser = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Publicly readable but written only by PauseGame. It holds the value seen at the last
        /// PauseGame call made while a game was running.
        /// </summary>
        public bool OldGameStateManagerDisabledStatus { get; private set; }
        /// <summary>
        /// Set to true only after the player confirms the reset inquiry; nothing in this class
        /// reads or clears it.
        /// </summary>
        internal bool ResetMode { get; set; }
        /// <summary>
        /// True while an inquiry opened by this class is on screen. It is set before each inquiry
        /// is shown and cleared by every button callback.
        /// </summary>
        internal bool PromptIsOpen { get; set; }

        /// <summary>
        /// Called by the reset toggle. Switching it on opens a confirm/cancel inquiry; only the
        /// confirm button sets ResetMode, and both buttons clear PromptIsOpen. Switching it off
        /// does nothing, and the config itself is not changed here.
        /// </summary>
        private void OnResetValuesToggled(bool x)
        {
            if (x)
            {
                PromptIsOpen = true;
                // Both buttons are shown here, unlike the reload notice in ExecuteDone, which
                // shows only the affirmative one.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=adConfigResetToDefault}Reset to default").ToString(), new TextObject("{=adConfigResetQuestion}Do you want to reset the ArmsDealer configuration to its default values?").ToString(), true, true, new TextObject("{=adConfirm}Confirm").ToString(), new TextObject("{=adCancel}Cancel").ToString(), delegate ()
                {
                    ResetMode = true;
                    PromptIsOpen = false;
                }, () => PromptIsOpen = false, ""), false);
            }
        }

        /// <summary>
        /// None is -1, then BooleanOption is 0 and NumericOption 1 by succession.
        /// MultipleSelectionOption is pinned to 3, so no member has the value 2, and InputOption
        /// and ActionOption become 4 and 5.
        /// </summary>
        public enum OptionsDataType
        {
            None = -1,
            BooleanOption,
            NumericOption,
            MultipleSelectionOption = 3,
            InputOption,
            ActionOption
        }
    }
}
