/*
 * Builds the lists of option entries that a game options screen shows for the mod's weapons,
 * armor, mounts, general rules and auto-equip behaviour. Each public Get...List method reads the
 * current values from ConfigManager.Instance.Config into a local array of NumericOptionConfig or
 * BooleanOptionConfig records. Each record is paired with a setter delegate that writes a changed
 * value back to the same Config property. The two private Create... iterators turn those records
 * into ADNumericOptionData and ADBooleanOptionData objects and build the localized TextObject
 * labels as they go. Starting values are snapshots taken when a Get method runs, while the setters
 * look up ConfigManager.Instance again each time they fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine.Options;
using TaleWorlds.Localization;
using ArmsDealer.Interfaces;

namespace ArmsDealer.Configs
{
    /// <summary>
    /// Holds no state of its own. Every call reads and writes the shared configuration through
    /// ConfigManager.Instance, and each Get method builds fresh records, so calling it again after
    /// the configuration changes yields lists with the new starting values.
    /// </summary>
    public static class AdOptionsProvider
    {
        /// <summary>
        /// Immutable record for one slider entry. As a readonly struct, each array element holds
        /// its values inline, and they cannot be altered after construction. Nothing here checks
        /// that MinValue is below MaxValue or that Value lies inside that range.
        /// </summary>
        private readonly struct NumericOptionConfig
        {
            /// <summary>
            /// Localization key with inline fallback text in the {=id}Text form that TextObject
            /// reads; it becomes the option's label.
            /// </summary>
            public readonly string TranslationKey;
            /// <summary>
            /// Key for the description text. When it is exactly the same string as TranslationKey,
            /// CreateNumericOptions reuses the label's TextObject instead of building a second one.
            /// </summary>
            public readonly string DescriptionKey;
            /// <summary>
            /// Starting value as read from the configuration when the record was built; integer and
            /// short settings are widened to float to fit this field.
            /// </summary>
            public readonly float Value;
            /// <summary>
            /// True for whole-number settings. The matching setters then truncate with an int or
            /// short cast, so a value of 42.9 would be stored as 42.
            /// </summary>
            public readonly bool IsInt;
            /// <summary>
            /// Lower bound of the slider range, passed through unchanged to ADNumericOptionData.
            /// </summary>
            public readonly float MinValue;
            /// <summary>
            /// Upper bound of the slider range, also passed through unchanged; the fractional
            /// weight and ratio settings use 1 here.
            /// </summary>
            public readonly float MaxValue;
            /// <summary>
            /// Receives the new value as a float and writes it to one Config property. Each
            /// delegate in the lists looks up ConfigManager.Instance when it runs, not when it was
            /// created.
            /// </summary>
            public readonly Action<float> Setter;

            /// <summary>
            /// Copies each argument to its field unchanged. The entries below call this
            /// positionally, so they must keep this argument order: label key, description key,
            /// value, integer flag, minimum, maximum, setter.
            /// </summary>
            public NumericOptionConfig(string translationKey, string descriptionKey, float value, bool isInt, float minValue, float maxValue, Action<float> setter)
            {
                TranslationKey = translationKey;
                DescriptionKey = descriptionKey;
                Value = value;
                IsInt = isInt;
                MinValue = minValue;
                MaxValue = maxValue;
                Setter = setter;
            }
        }

        /// <summary>
        /// Record for a toggle entry. It has no description key, so CreateBooleanOptions uses the
        /// label text as the description too.
        /// </summary>
        private readonly struct BooleanOptionConfig
        {
            /// <summary>
            /// Localization key with inline fallback text, used as both label and description.
            /// </summary>
            public readonly string TranslationKey;
            /// <summary>
            /// Starting state read from the configuration; CreateBooleanOptions turns it into 1f
            /// for true or 0f for false.
            /// </summary>
            public readonly bool Value;
            /// <summary>
            /// Takes a float rather than a bool because the option data works in floats. Every
            /// setter in the lists treats exactly 1f as true and any other value as false.
            /// </summary>
            public readonly Action<float> Setter;

            /// <summary>
            /// Stores the arguments unchanged, with no check on the setter.
            /// </summary>
            public BooleanOptionConfig(string translationKey, bool value, Action<float> setter)
            {
                TranslationKey = translationKey;
                Value = value;
                Setter = setter;
            }
        }
        /// <summary>
        /// Lazy iterator: no option object or TextObject exists until the sequence is enumerated.
        /// Enumerating it twice builds two separate sets of option objects from the same records.
        /// The configuration values were already copied into the records by the caller, so
        /// enumerating late does not pick up later changes.
        /// </summary>
        private static IEnumerable<IOptionData> CreateNumericOptions(IEnumerable<NumericOptionConfig> configs)
        {
            // Yields one option per record in array order, so the order of each list below is the
            // order in which the entries are produced.
            foreach (var config in configs)
            {
                var mainText = new TextObject(config.TranslationKey);
                // Plain string equality decides the reuse. Most entries pass the same key twice
                // and share one TextObject. The weight, hit-point and Zhuge stack entries name a
                // different description key and get their own.
                var descriptionText = config.DescriptionKey == config.TranslationKey ? mainText : new TextObject(config.DescriptionKey);
                
                // No rounding or range check happens here; the record's value, integer flag,
                // bounds and setter go straight to ADNumericOptionData.
                yield return new ADNumericOptionData(
                    mainText, 
                    descriptionText, 
                    config.Value,
                    config.IsInt, 
                    config.MinValue, 
                    config.MaxValue, 
                    config.Setter
                );
            }
        }

        /// <summary>
        /// Lazy like CreateNumericOptions: each enumeration makes new ADBooleanOptionData objects
        /// and new wrapper delegates.
        /// </summary>
        private static IEnumerable<IOptionData> CreateBooleanOptions(IEnumerable<BooleanOptionConfig> configs)
        {
            // The foreach variable is a fresh copy on each iteration, so each lambda below
            // captures its own record and calls that record's setter rather than the last one's.
            foreach (var config in configs)
            {
                // One TextObject serves as both the label and the description, because the record
                // carries only a single key.
                var textObject = new TextObject(config.TranslationKey);
                
                // The wrapper normalises whatever value the option reports. Exactly 1f passes
                // through as 1f, and any other value, such as 0.5f, becomes 0f, so the record's
                // setter only ever sees 0f or 1f. Combined with the setters' x == 1f test, the
                // flag becomes true only when 1f arrives.
                yield return new ADBooleanOptionData(
                    textObject, 
                    textObject, 
                    config.Value ? 1f : 0f, 
                    x => config.Setter(x == 1f ? 1f : 0f)
                );
            }
        }
        
        /// <summary>
        /// All melee entries are whole-number settings: damage ranges from 80 to 666 and speed from
        /// 50 to 150. Each setter truncates, so a slider value of 99.6 stores 99.
        /// </summary>
        public static IEnumerable<IOptionData> GetMeleeWeaponOptionsList()
        {
            // Every Config property is read here, when the method runs, so the starting slider
            // positions reflect the configuration at that moment. The array is built eagerly, even
            // though the option objects are made lazily.
            var numericConfigs = new[]
            {
                new NumericOptionConfig("{=adConfigChengyingSwingDamage}Chengying Swing Damage", "{=adConfigChengyingSwingDamage}Chengying Swing Damage", (float)ConfigManager.Instance.Config.ChengyingSwingDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.ChengyingSwingDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigChengyingSwingSpeed}Chengying Swing Speed", "{=adConfigChengyingSwingSpeed}Chengying Swing Speed", (float)ConfigManager.Instance.Config.ChengyingSwingSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.ChengyingSwingSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigChengyingThrustDamage}Chengying Thrust Damage", "{=adConfigChengyingThrustDamage}Chengying Thrust Damage", (float)ConfigManager.Instance.Config.ChengyingThrustDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.ChengyingThrustDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigChengyingThrustSpeed}Chengying Thrust Speed", "{=adConfigChengyingThrustSpeed}Chengying Thrust Speed", (float)ConfigManager.Instance.Config.ChengyingThrustSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.ChengyingThrustSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigModaoSwingDamage}Modao Swing Damage", "{=adConfigModaoSwingDamage}Modao Swing Damage", (float)ConfigManager.Instance.Config.ModaoSwingDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.ModaoSwingDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigModaoSwingSpeed}Modao Swing Speed", "{=adConfigModaoSwingSpeed}Modao Swing Speed", (float)ConfigManager.Instance.Config.ModaoSwingSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.ModaoSwingSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigModaoThrustDamage}Modao Thrust Damage", "{=adConfigModaoThrustDamage}Modao Thrust Damage", (float)ConfigManager.Instance.Config.ModaoThrustDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.ModaoThrustDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigModaoThrustSpeed}Modao Thrust Speed", "{=adConfigModaoThrustSpeed}Modao Thrust Speed", (float)ConfigManager.Instance.Config.ModaoThrustSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.ModaoThrustSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigTulongSwingDamage}Tulong Swing Damage", "{=adConfigTulongSwingDamage}Tulong Swing Damage", (float)ConfigManager.Instance.Config.TulongSwingDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.TulongSwingDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigTulongSwingSpeed}Tulong Swing Speed", "{=adConfigTulongSwingSpeed}Tulong Swing Speed", (float)ConfigManager.Instance.Config.TulongSwingSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.TulongSwingSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigTulongThrustDamage}Tulong Thrust Damage", "{=adConfigTulongThrustDamage}Tulong Thrust Damage", (float)ConfigManager.Instance.Config.TulongThrustDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.TulongThrustDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigTulongThrustSpeed}Tulong Thrust Speed", "{=adConfigTulongThrustSpeed}Tulong Thrust Speed", (float)ConfigManager.Instance.Config.TulongThrustSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.TulongThrustSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigPishanSwingDamage}Pishan Swing Damage", "{=adConfigPishanSwingDamage}Pishan Swing Damage", (float)ConfigManager.Instance.Config.PishanSwingDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.PishanSwingDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigPishanSwingSpeed}Pishan Swing Speed", "{=adConfigPishanSwingSpeed}Pishan Swing Speed", (float)ConfigManager.Instance.Config.PishanSwingSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.PishanSwingSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigLiangyinThrustDamage}Liangyin Thrust Damage", "{=adConfigLiangyinThrustDamage}Liangyin Thrust Damage", (float)ConfigManager.Instance.Config.LiangyinThrustDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.LiangyinThrustDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigLiangyinThrustSpeed}Liangyin Thrust Speed", "{=adConfigLiangyinThrustSpeed}Liangyin Thrust Speed", (float)ConfigManager.Instance.Config.LiangyinThrustSpeed, true, 50f, 150f, delegate(float x) { ConfigManager.Instance.Config.LiangyinThrustSpeed = (int)x; })
            };

            // Returns the lazy sequence; the option objects are created only when the caller
            // enumerates it.
            return CreateNumericOptions(numericConfigs);
        }

        /// <summary>
        /// Mixes fractional and whole-number sliders. The weight entries are not integer, range
        /// from 0.1 to 1 and store the float unchanged, while the stack, damage and speed entries
        /// truncate to int. ZiMuAmount truncates to short, and its read value widens to float
        /// implicitly.
        /// </summary>
        public static IEnumerable<IOptionData> GetRangeWeaponOptionsList()
        {
            // The three weight entries and the Zhuge stack entry use a description key that
            // differs from their label key, so each gets a separate description TextObject; the
            // rest reuse the label.
            var numericConfigs = new[]
            {
                new NumericOptionConfig("{=adConfigZhugejianWeight}Zhuge jian Weight", "{=adConfigOriginWeight}", ConfigManager.Instance.Config.ZhugeWeight, false, 0.1f, 1f, delegate(float x) { ConfigManager.Instance.Config.ZhugeWeight = x; }),
                new NumericOptionConfig("{=adConfigZhugejianStackAmount}Zhugejian Stack Amount", "{=adConfigZhugejianStackAmount}Zhugejian Stack Amount", (float)ConfigManager.Instance.Config.ZhugejianStackAmount, true, 20f, 2000f, delegate(float x) { ConfigManager.Instance.Config.ZhugejianStackAmount = (int)x; }),
                new NumericOptionConfig("{=adConfigZhugeStackAmount}Zhuge Stack Amount", "{=adConfigReload}Zhuge Stack Amount", (float)ConfigManager.Instance.Config.ZhugeStackAmount, true, 1f, 500f, delegate(float x) { ConfigManager.Instance.Config.ZhugeStackAmount = (int)x; }),
                new NumericOptionConfig("{=adConfigZhugeThrustDamage}Zhuge ThrustDamage", "{=adConfigZhugeThrustDamage}Zhuge ThrustDamage", (float)ConfigManager.Instance.Config.ZhugeThrustDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.ZhugeThrustDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigZhugeMissileSpeed}Zhuge MissileSpeed", "{=adConfigZhugeMissileSpeed}Zhuge MissileSpeed", (float)ConfigManager.Instance.Config.ZhugeMissileSpeed, true, 100f, 300f, delegate(float x) { ConfigManager.Instance.Config.ZhugeMissileSpeed = (int)x; }),


                new NumericOptionConfig("{=adConfigBoomWeight}Boom Weight", "{=adConfigOriginWeight}", ConfigManager.Instance.Config.BoomWeight, false, 0.1f, 1f, delegate(float x) { ConfigManager.Instance.Config.BoomWeight = x; }),
                new NumericOptionConfig("{=adConfigBoomStackAmount}Boom Stack Amount", "{=adConfigBoomStackAmount}Boom Stack Amount", (float)ConfigManager.Instance.Config.BoomStackAmount, true, 1f, 500f, delegate(float x) { ConfigManager.Instance.Config.BoomStackAmount = (int)x; }),
                new NumericOptionConfig("{=adConfigBoomDamage}Boom Damage", "{=adConfigBoomDamage}Boom Damage", (float)ConfigManager.Instance.Config.BoomDamage, true, 100f, 666f, delegate(float x) { ConfigManager.Instance.Config.BoomDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigBoomMissileSpeed}Boom MissileSpeed", "{=adConfigBoomMissileSpeed}Boom MissileSpeed", (float)ConfigManager.Instance.Config.BoomMissileSpeed, true, 100f, 500f, delegate(float x) { ConfigManager.Instance.Config.BoomMissileSpeed = (int)x; }),

                new NumericOptionConfig("{=adConfigLuoriWeight}Luori Weight", "{=adConfigOriginWeightArrow}", ConfigManager.Instance.Config.LuoriWeight, false, 0.1f, 1f, delegate(float x) { ConfigManager.Instance.Config.LuoriWeight = x; }),
                new NumericOptionConfig("{=adConfigLuorijianStackAmount}Luorijian Stack Amount", "{=adConfigLuorijianStackAmount}Luorijian Stack Amount", (float)ConfigManager.Instance.Config.LuorijianStackAmount, true, 20f, 500f, delegate(float x) { ConfigManager.Instance.Config.LuorijianStackAmount = (int)x; }),
                new NumericOptionConfig("{=adConfigLuoriThrustSpeed}Luori Thrust Speed", "{=adConfigLuoriThrustSpeed}Luori Thrust Speed", (float)ConfigManager.Instance.Config.LuoriThrustSpeed, true, 100f, 400f, delegate(float x) { ConfigManager.Instance.Config.LuoriThrustSpeed = (int)x; }),
                new NumericOptionConfig("{=adConfigLuoriThrustDamage}Luori Thrust Damage", "{=adConfigLuoriThrustDamage}Luori Thrust Damage", (float)ConfigManager.Instance.Config.LuoriThrustDamage, true, 80f, 666f, delegate(float x) { ConfigManager.Instance.Config.LuoriThrustDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigLuoriMissileSpeed}Luori Missile Speed", "{=adConfigLuoriMissileSpeed}Luori Missile Speed", (float)ConfigManager.Instance.Config.LuoriMissileSpeed, true, 100f, 300f, delegate(float x) { ConfigManager.Instance.Config.LuoriMissileSpeed = (int)x; }),

                new NumericOptionConfig("{=adConfigZiMuAmount}Zi Mu Knife Amount", "{=adConfigZiMuAmount}Zi Mu Knife Amount", ConfigManager.Instance.Config.ZiMuAmount, true, 1f, 100f, delegate(float x) { ConfigManager.Instance.Config.ZiMuAmount = (short)x; })
            };

            // Single toggle; its setter stores true only for 1f, which is the only non-zero value
            // the wrapper in CreateBooleanOptions passes on.
            var booleanConfigs = new[]
            {
                new BooleanOptionConfig("{=adConfigAllowGreatBomb}Allow Great Bomb", ConfigManager.Instance.Config.AllowGreatBomb, delegate(float x) { ConfigManager.Instance.Config.AllowGreatBomb = x == 1f; })
            };

            // Concat keeps order and stays lazy: all numeric entries come first, then the toggle,
            // and neither part is built until enumeration.
            return CreateNumericOptions(numericConfigs).Concat(CreateBooleanOptions(booleanConfigs));
        }
        
        /// <summary>
        /// Armor and mount entries are all whole-number settings. Head, arm and leg armor may go
        /// down to 0, while body armor starts at 20. The two mount blocks share identical ranges,
        /// such as 150 to 2000 for hit points and 30 to 150 for speed.
        /// </summary>
        public static IEnumerable<IOptionData> GetArmorOptionsList()
        {
            // The HitPoints entries use a different description key from their label, so they get
            // a separate description TextObject. The two horse-armor entries map label keys ending
            // in 1 and 2 to the properties HorceArmorBodyArmor and HorceArmorBodyArmor1.
            var numericConfigs = new[]
            {
                new NumericOptionConfig("{=adConfigRuanjiaHeadArmor}Ruanjia HeadArmor", "{=adConfigRuanjiaHeadArmor}Ruanjia HeadArmor", (float)ConfigManager.Instance.Config.RuanjiaHeadArmor, true, 0f, 666f, delegate(float x) { ConfigManager.Instance.Config.RuanjiaHeadArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigRuanjiaBodyArmor}Ruanjia BodyArmor", "{=adConfigRuanjiaBodyArmor}Ruanjia BodyArmor", (float)ConfigManager.Instance.Config.RuanjiaBodyArmor, true, 20f, 666f, delegate(float x) { ConfigManager.Instance.Config.RuanjiaBodyArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigRuanjiaArmArmor}Ruanjia ArmArmor", "{=adConfigRuanjiaArmArmor}Ruanjia ArmArmor", (float)ConfigManager.Instance.Config.RuanjiaArmArmor, true, 0f, 666f, delegate(float x) { ConfigManager.Instance.Config.RuanjiaArmArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigRuanjiaLegArmor}Ruanjia LegArmor", "{=adConfigRuanjiaLegArmor}Ruanjia LegArmor", (float)ConfigManager.Instance.Config.RuanjiaLegArmor, true, 0f, 666f, delegate(float x) { ConfigManager.Instance.Config.RuanjiaLegArmor = (int)x; }),



                new NumericOptionConfig("{=adConfigJinsiruanjiaHeadArmor}Jinsiruanjia HeadArmor", "{=adConfigJinsiruanjiaHeadArmor}Jinsiruanjia HeadArmor", (float)ConfigManager.Instance.Config.JinsiruanjiaHeadArmor, true, 0f, 666f, delegate(float x) { ConfigManager.Instance.Config.JinsiruanjiaHeadArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigJinsiruanjiaBodyArmor}Jinsiruanjia BodyArmor", "{=adConfigJinsiruanjiaBodyArmor}Jinsiruanjia BodyArmor", (float)ConfigManager.Instance.Config.JinsiruanjiaBodyArmor, true, 20f, 666f, delegate(float x) { ConfigManager.Instance.Config.JinsiruanjiaBodyArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigJinsiruanjiaArmArmor}Jinsiruanjia ArmArmor", "{=adConfigJinsiruanjiaArmArmor}Jinsiruanjia ArmArmor", (float)ConfigManager.Instance.Config.JinsiruanjiaArmArmor, true, 0f, 666f, delegate(float x) { ConfigManager.Instance.Config.JinsiruanjiaArmArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigJinsiruanjiaLegArmor}Jinsiruanjia LegArmor", "{=adConfigJinsiruanjiaLegArmor}Jinsiruanjia LegArmor", (float)ConfigManager.Instance.Config.JinsiruanjiaLegArmor, true, 0f, 666f, delegate(float x) { ConfigManager.Instance.Config.JinsiruanjiaLegArmor = (int)x; }),

                new NumericOptionConfig("{=adConfigXuelifeiWeight}Xuelifei Weight", "{=adConfigXuelifeiWeight}Xuelifei Weight", (float)ConfigManager.Instance.Config.XuelifeiWeight, true, 300f, 500f, delegate(float x) { ConfigManager.Instance.Config.XuelifeiWeight = (int)x; }),
                new NumericOptionConfig("{=adConfigXuelifeiHitPoints}Xuelifei HitPoints", "{=adConfigOriginHitpPoints}Origin HitpPoints", (float)ConfigManager.Instance.Config.XuelifeiHitPoints, true, 150f, 2000f, delegate(float x) { ConfigManager.Instance.Config.XuelifeiHitPoints = (int)x; }),
                new NumericOptionConfig("{=adConfigXuelifeiManeuver}Xuelifei Maneuver", "{=adConfigXuelifeiManeuver}Xuelifei Maneuver", (float)ConfigManager.Instance.Config.XuelifeiManeuver, true, 50f, 1000f, delegate(float x) { ConfigManager.Instance.Config.XuelifeiManeuver = (int)x; }),
                new NumericOptionConfig("{=adConfigXuelifeiChargeDamage}Xuelifei ChargeDamage", "{=adConfigXuelifeiChargeDamage}Xuelifei ChargeDamage", (float)ConfigManager.Instance.Config.XuelifeiChargeDamage, true, 10f, 500f, delegate(float x) { ConfigManager.Instance.Config.XuelifeiChargeDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigXuelifeiSpeed}Xuelifei Speed", "{=adConfigXuelifeiSpeed}Xuelifei Speed", (float)ConfigManager.Instance.Config.XuelifeiSpeed, true, 30f, 150f, delegate(float x) { ConfigManager.Instance.Config.XuelifeiSpeed = (int)x; }),

                new NumericOptionConfig("{=adConfigDaoliWeight}Daoli Weight", "{=adConfigDaoliWeight}Daoli Weight", (float)ConfigManager.Instance.Config.DaoliWeight, true, 300f, 500f, delegate(float x) { ConfigManager.Instance.Config.DaoliWeight = (int)x; }),
                new NumericOptionConfig("{=adConfigDaoliHitPoints}Daoli HitPoints", "{=adConfigOriginHitpPoints}Origin HitpPoints", (float)ConfigManager.Instance.Config.DaoliHitPoints, true, 150f, 2000f, delegate(float x) { ConfigManager.Instance.Config.DaoliHitPoints = (int)x; }),
                new NumericOptionConfig("{=adConfigDaoliManeuver}Daoli Maneuver", "{=adConfigDaoliManeuver}Daoli Maneuver", (float)ConfigManager.Instance.Config.DaoliManeuver, true, 50f, 1000f, delegate(float x) { ConfigManager.Instance.Config.DaoliManeuver = (int)x; }),
                new NumericOptionConfig("{=adConfigDaoliChargeDamage}Daoli ChargeDamage", "{=adConfigDaoliChargeDamage}Daoli ChargeDamage", (float)ConfigManager.Instance.Config.DaoliChargeDamage, true, 10f, 500f, delegate(float x) { ConfigManager.Instance.Config.DaoliChargeDamage = (int)x; }),
                new NumericOptionConfig("{=adConfigDaoliSpeed}Daoli Speed", "{=adConfigDaoliSpeed}Daoli Speed", (float)ConfigManager.Instance.Config.DaoliSpeed, true, 30f, 150f, delegate(float x) { ConfigManager.Instance.Config.DaoliSpeed = (int)x; }),

                new NumericOptionConfig("{=adConfigHorceArmorBodyArmor1}HorceArmor BodyArmor", "{=adConfigHorceArmorBodyArmor1}HorceArmor BodyArmor", (float)ConfigManager.Instance.Config.HorceArmorBodyArmor, true, 50f, 666f, delegate(float x) { ConfigManager.Instance.Config.HorceArmorBodyArmor = (int)x; }),
                new NumericOptionConfig("{=adConfigHorceArmorBodyArmor2}HorceArmor BodyArmor1", "{=adConfigHorceArmorBodyArmor2}HorceArmor BodyArmor1", (float)ConfigManager.Instance.Config.HorceArmorBodyArmor1, true, 50f, 666f, delegate(float x) { ConfigManager.Instance.Config.HorceArmorBodyArmor1 = (int)x; })
            };

            // Numeric only; this group has no toggles, so no Concat is needed.
            return CreateNumericOptions(numericConfigs);
        }

        /// <summary>
        /// General rules: cooldowns, lord rewards, challenge size, training and troop limits as
        /// sliders, followed by a block of toggles.
        /// </summary>
        public static IEnumerable<IOptionData> GetCommonOptionsList()
        {
            // BloodResume is the one fractional entry here; it ranges from 0 to 1 and is stored
            // as-is. Its description gives the player a formula: with damage 100, a value of 0.5
            // and health at 40 of 100, recovery is 100 × 0.5 × (1 − 0.4) = 30. TrainCooldown,
            // UpgradeDifficulty and TroopSkillLevelLimit are read without an explicit float cast
            // and widen implicitly.
            var numericConfigs = new[]
            {
                new NumericOptionConfig("{=adConfigBloodRate}Blood Resume", "{=strHealCalculate}Health Recovery Amount = Damage * This Configuration Value * (1 - Current Health / Maximum Health)", ConfigManager.Instance.Config.BloodResume, false, 0f, 1f, delegate(float x) { ConfigManager.Instance.Config.BloodResume = x; }),
                new NumericOptionConfig("{=adConfigRebuildCooldown}Rebuild Cooldown", "{=adConfigRebuildCooldown}Rebuild Cooldown", (float)ConfigManager.Instance.Config.RebuildCooldown, true, 0f, 150f, delegate(float x) { ConfigManager.Instance.Config.RebuildCooldown = (int)x; }),

                new NumericOptionConfig("{=adConfigHelpPoorCooldown}Donate Cooldown", "{=adConfigHelpPoorCooldown}Donate Cooldown", (float)ConfigManager.Instance.Config.DonateCooldown, true, 0f, 150f, delegate(float x) { ConfigManager.Instance.Config.DonateCooldown = (int)x; }),
                new NumericOptionConfig("{=adConfigAddMoneyToLord}Add Money To Lord", "{=adConfigAddMoneyToLord}Add Money To Lord", (float)ConfigManager.Instance.Config.AddMoneyToLord, true, 0f, 10f, delegate(float x) { ConfigManager.Instance.Config.AddMoneyToLord = (int)x; }),
                new NumericOptionConfig("{=adConfigAddXpToLord}Add Xp To Lord", "{=adConfigAddXpToLord}Add Xp To Lord", (float)ConfigManager.Instance.Config.AddXpToLord, true, 0f, 30000f, delegate(float x) { ConfigManager.Instance.Config.AddXpToLord = (int)x; }),

                new NumericOptionConfig("{=adConfigFinalStageBlackKnights}Number of Black Knights in the Final Stage of the Warrior Challenge", "{=adConfigFinalStageBlackKnights}Number of Black Knights in the Final Stage of the Warrior Challenge", (float)ConfigManager.Instance.Config.BossNumber, true, 3f, 10f, delegate(float x) { ConfigManager.Instance.Config.BossNumber = (int)x; }),
                new NumericOptionConfig("{=adConfigTrainCooldown}Troop Training Cooldown Time", "{=adConfigTrainCooldown}Troop Training Cooldown Time", ConfigManager.Instance.Config.TrainCooldown, true, 0f, 200f, delegate(float x) { ConfigManager.Instance.Config.TrainCooldown = (int)x; }),
                new NumericOptionConfig("{=adConfigUpgradeDifficulty}Upgrade Difficulty", "{=adConfigUpgradeDifficulty}Upgrade Difficulty", ConfigManager.Instance.Config.UpgradeDifficulty, true, 1f, 10f, delegate(float x) { ConfigManager.Instance.Config.UpgradeDifficulty = (int)x; }),

                new NumericOptionConfig("{=adConfigGuardSkillLimit}Troop Skill Limit", "{=adConfigGuardSkillLimit}Troop Skill Limit", ConfigManager.Instance.Config.TroopSkillLevelLimit, true, 300f, 800f, delegate(float x) { ConfigManager.Instance.Config.TroopSkillLevelLimit = (int)x; })
            };

            // Each setter turns 1f into true and anything else into false. The gender labels
            // contain a brace-delimited variable in their text. Their keys run from no suffix up
            // to 3, while the properties run from TroopGender1 to TroopGender4, so each key maps
            // to the property numbered one higher.
            var booleanConfigs = new[]
            {
                new BooleanOptionConfig("{=adConfigHasChildrenLimit}Has Children Limit", ConfigManager.Instance.Config.HasChildrenLimit, delegate(float x) { ConfigManager.Instance.Config.HasChildrenLimit = x == 1f; }),
                new BooleanOptionConfig("{=adConfigFakeTournamaent}Fake Tournamaent", ConfigManager.Instance.Config.FakeTournamaent, delegate(float x) { ConfigManager.Instance.Config.FakeTournamaent = x == 1f; }),
                new BooleanOptionConfig("{=adConfigIgnoreManagerCondition}You can manage troops in towns you do not own", ConfigManager.Instance.Config.IgnoreManagerCondition, delegate(float x) { ConfigManager.Instance.Config.IgnoreManagerCondition = x == 1f; }),
                new BooleanOptionConfig("{=adConfigAutoUpgrade}Auto Upgrade", ConfigManager.Instance.Config.AutoUpgrade, delegate(float x) { ConfigManager.Instance.Config.AutoUpgrade = x == 1f; }),
                new BooleanOptionConfig("{=adConfigTroopGender}{AD_DIY_Troop_Name} is Female", ConfigManager.Instance.Config.TroopGender1, delegate(float x) { ConfigManager.Instance.Config.TroopGender1 = x == 1f; }),
                new BooleanOptionConfig("{=adConfigTroopGender1}{AD_DIY_Troop_Name_1} is Female", ConfigManager.Instance.Config.TroopGender2, delegate(float x) { ConfigManager.Instance.Config.TroopGender2 = x == 1f; }),
                new BooleanOptionConfig("{=adConfigTroopGender2}{AD_DIY_Troop_Name_2} is Female", ConfigManager.Instance.Config.TroopGender3, delegate(float x) { ConfigManager.Instance.Config.TroopGender3 = x == 1f; }),
                new BooleanOptionConfig("{=adConfigTroopGender3}{AD_DIY_Troop_Name_3} is Female", ConfigManager.Instance.Config.TroopGender4, delegate(float x) { ConfigManager.Instance.Config.TroopGender4 = x == 1f; })
            };

            // Numeric sliders first, then toggles, joined lazily as in the range-weapon list.
            return CreateNumericOptions(numericConfigs).Concat(CreateBooleanOptions(booleanConfigs));
        }

        /// <summary>
        /// Auto-equip settings are all toggles, so only the boolean path is used.
        /// </summary>
        public static IEnumerable<IOptionData> GetAutoEquipOptionsList()
        {
            // Eleven toggles, each writing one Config flag; their order here is the order of the
            // produced options.
            var booleanConfigs = new[]
            {
                new BooleanOptionConfig("{=adConfigEquipHero}Equip Player Hero", ConfigManager.Instance.Config.EquipHero, delegate(float x) { ConfigManager.Instance.Config.EquipHero = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipCompanions}Equip Companions", ConfigManager.Instance.Config.EquipCompanions, delegate(float x) { ConfigManager.Instance.Config.EquipCompanions = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipCivilian}Equip Civilian Equipment", ConfigManager.Instance.Config.EquipCivilian, delegate(float x) { ConfigManager.Instance.Config.EquipCivilian = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipFromLoot}Equip from Loot", ConfigManager.Instance.Config.EquipFromLoot, delegate(float x) { ConfigManager.Instance.Config.EquipFromLoot = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipFromStash}Equip from Stash", ConfigManager.Instance.Config.EquipFromStash, delegate(float x) { ConfigManager.Instance.Config.EquipFromStash = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipFromInventory}Equip from Inventory", ConfigManager.Instance.Config.EquipFromInventory, delegate(float x) { ConfigManager.Instance.Config.EquipFromInventory = x == 1f; }),
                new BooleanOptionConfig("{=adConfigKeepCrafted}Keep Crafted Weapons", ConfigManager.Instance.Config.KeepCrafted, delegate(float x) { ConfigManager.Instance.Config.KeepCrafted = x == 1f; }),
                new BooleanOptionConfig("{=adConfigKeepCulture}Keep Culture", ConfigManager.Instance.Config.KeepCulture, delegate(float x) { ConfigManager.Instance.Config.KeepCulture = x == 1f; }),
                new BooleanOptionConfig("{=adConfigAutoEquipOnClose}Auto Equip on Inventory Close", ConfigManager.Instance.Config.AutoEquipOnClose, delegate(float x) { ConfigManager.Instance.Config.AutoEquipOnClose = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipFromDiscard}Equip from Discard", ConfigManager.Instance.Config.EquipFromDiscard, delegate(float x) { ConfigManager.Instance.Config.EquipFromDiscard = x == 1f; }),
                new BooleanOptionConfig("{=adConfigEquipFromTrade}Equip from Trade", ConfigManager.Instance.Config.EquipFromTrade, delegate(float x) { ConfigManager.Instance.Config.EquipFromTrade = x == 1f; })
            };

            // Returned without Concat because there is no numeric part; the sequence is still
            // lazy.
            return CreateBooleanOptions(booleanConfigs);
        }
    }
}
