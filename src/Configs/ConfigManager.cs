/*
 * Loads the mod's settings from an XML file, keeps listed numeric settings inside fixed ranges,
 * writes the file back and pushes the values onto the matching game items. ReadConfig either
 * creates the file with defaults or deserializes it. It then runs NormalizeLoadedConfig, which
 * raises the version and clamps properties by reflection. Any change there triggers UpdateConfig,
 * which rewrites the file through a temporary copy and then calls ApplyConfig. ApplyConfig runs
 * SetAllData, which finds each item by string ID in LogicArms.Instance.Weapons and writes stats
 * into its non-public properties. Every step shares the single Config object of the one lazily
 * built instance, so Config must be filled by a load or reset before ApplyConfig has values to
 * push.
 */
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace ArmsDealer.Configs
{
    /// <summary>
    /// Configuration manager for Arms Dealer mod
    /// Handles configuration reading, validation, and applying values to game items
    /// </summary>
    internal class ConfigManager
    {
        #region Singleton Pattern

        /// <summary>
        /// Thread-safe singleton instance using Lazy initialization
        /// </summary>
        private static readonly System.Lazy<ConfigManager> _instance =
            new System.Lazy<ConfigManager>(() => new ConfigManager());

        /// <summary>
        /// The Lazy wrapper builds the instance on first access, and its default mode lets only one
        /// thread run the constructor, so every caller shares the same Config and the same two
        /// paths.
        /// </summary>
        public static ConfigManager Instance => _instance.Value;

        #endregion Singleton Pattern

        #region Configuration Ranges

        /// <summary>
        /// Pre-compiled validation ranges for all numeric configuration parameters
        /// Format: PropertyName -> (Min, Max)
        /// </summary>
        private static readonly Dictionary<string, (double Min, double Max)> NumericRanges =
            new Dictionary<string, (double Min, double Max)>
            {
                // Chengying weapon ranges
                ["ChengyingSwingDamage"] = (80, 666),
                ["ChengyingSwingSpeed"] = (50, 150),

                ["ChengyingThrustDamage"] = (80, 666),
                ["ChengyingThrustSpeed"] = (50, 150),

                // Modao (Glaive) ranges
                ["ModaoSwingDamage"] = (80, 666),
                ["ModaoSwingSpeed"] = (50, 150),

                ["ModaoThrustDamage"] = (80, 666),
                ["ModaoThrustSpeed"] = (50, 150),

                // Tulong ranges
                ["TulongSwingDamage"] = (80, 666),
                ["TulongSwingSpeed"] = (50, 150),

                ["TulongThrustDamage"] = (80, 666),
                ["TulongThrustSpeed"] = (50, 150),

                // Pishan ranges
                ["PishanSwingDamage"] = (80, 666),
                ["PishanSwingSpeed"] = (50, 150),

                // Liangyin ranges
                ["LiangyinThrustDamage"] = (80, 666),
                ["LiangyinThrustSpeed"] = (50, 150),

                // Zhugejian ranges
                ["ZhugeWeight"] = (0.1, 1),
                ["ZhugejianStackAmount"] = (20, 2000),
                ["ZhugeStackAmount"] = (1, 500),
                ["ZhugeThrustDamage"] = (80, 666),
                ["ZhugeMissileSpeed"] = (100, 300),

                // Boom ranges
                ["BoomWeight"] = (0.1, 1),
                ["BoomStackAmount"] = (1, 500),
                ["BoomDamage"] = (100, 666),
                ["BoomMissileSpeed"] = (100, 500),

                // Luoriarrow ranges
                ["LuoriWeight"] = (0.1, 1),
                ["LuorijianStackAmount"] = (20, 500),
                ["LuoriThrustSpeed"] = (100, 400),
                ["LuoriThrustDamage"] = (80, 666),
                ["LuoriArrowDamage"] = (1, 300),
                ["LuoriMissileSpeed"] = (100, 300),

                // Zimu ranges
                ["ZiMuAmount"] = (1, 100),

                // Feijian ranges
                ["FeiJianStackAmount"] = (1, 100),
                ["FeiJianDamage"] = (20, 666),
                ["FeiJianMissileSpeed"] = (50, 300),

                // Long Falx ranges
                ["LongFalxSwingDamage"] = (50, 500),
                ["LongFalxSwingSpeed"] = (30, 200),

                // Death Falx ranges
                ["DeathFalxSwingDamage"] = (50, 500),
                ["DeathFalxSwingSpeed"] = (30, 200),

                // Zhurijavelin ranges
                ["ZhuriJavelinStackAmount"] = (1, 100),
                ["ZhuriJavelinDamage"] = (50, 666),
                ["ZhuriJavelinMissileSpeed"] = (50, 300),

                // Shield ranges
                ["SteelShieldHitPoints"] = (500, 10000),
                ["SteelShieldBodyArmor"] = (1, 500),

                // Ruanjia ranges
                ["RuanjiaHeadArmor"] = (0, 666),
                ["RuanjiaBodyArmor"] = (20, 666),
                ["RuanjiaArmArmor"] = (0, 666),
                ["RuanjiaLegArmor"] = (0, 666),

                ["JinsiruanjiaHeadArmor"] = (0, 666),
                ["JinsiruanjiaBodyArmor"] = (20, 666),
                ["JinsiruanjiaArmArmor"] = (0, 666),
                ["JinsiruanjiaLegArmor"] = (0, 666),

                // Horse ranges
                ["XuelifeiWeight"] = (300, 500),
                ["XuelifeiHitPoints"] = (150, 2000),
                ["XuelifeiManeuver"] = (50, 1000),
                ["XuelifeiChargeDamage"] = (10, 500),
                ["XuelifeiSpeed"] = (30, 150),

                ["DaoliWeight"] = (300, 500),
                ["DaoliHitPoints"] = (150, 2000),
                ["DaoliManeuver"] = (50, 1000),
                ["DaoliChargeDamage"] = (10, 500),
                ["DaoliSpeed"] = (30, 150),

                ["HorceArmorBodyArmor"] = (50, 666),
                ["HorceArmorBodyArmor1"] = (50, 666),

                // Progression system ranges
                ["BloodResume"] = (0, 1),
                ["RebuildCooldown"] = (0, 150),
                ["DonateCooldown"] = (0, 150),
                ["AddMoneyToLord"] = (0, 10),
                ["AddXpToLord"] = (0, 30000),
                ["BossNumber"] = (3, 10),
                ["TrainCooldown"] = (0, 200),
                ["UpgradeDifficulty"] = (1, 10),
                ["TroopSkillLevelLimit"] = (300, 800),
            };

        #endregion Configuration Ranges

        #region Private Fields

        /// <summary>
        /// Fixed at construction. It is both the file ReadConfig deserializes and the target that
        /// WriteConfigFile replaces, and ReadConfig and UpdateConfig create its directory on
        /// demand.
        /// </summary>
        private readonly string _configPath;
        /// <summary>
        /// Destination handed to Helper.WriteErrorLog for every entry; nothing in this class
        /// creates its folder.
        /// </summary>
        private readonly string _errorLogPath;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Current configuration instance
        /// </summary>
        public ArmsConfig Config { get; private set; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Only computes paths, and no file is touched until ReadConfig or UpdateConfig runs. When
        /// the personal folder path is rooted, Path.Combine drops BasePath.Name that precedes it,
        /// so the config sits under the user's documents folder, while the error log path is built
        /// under BasePath.Name.
        /// </summary>
        private ConfigManager()
        {
            // Initialize paths once
            _configPath = Path.Combine(
                BasePath.Name,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Mount and Blade II Bannerlord",
                "Configs",
                "ArmsDealer",
                "config.xml"
            );
            _errorLogPath = Path.Combine(
                BasePath.Name,
                "Modules",
                "ArmsDealer",
                "ModuleData",
                "ErrorLog.xml"
            );
        }

        #endregion Constructor

        #region Error Logging

        /// <summary>
        /// Writes an error entry to the error log file
        /// </summary>
        /// <param name="error">Error description to log</param>
        public void WriteErrorLogEntry(string error)
        {
            // Null or empty messages never reach Helper.WriteErrorLog, so callers can pass
            // unchecked text.
            if (!string.IsNullOrEmpty(error))
            {
                Helper.WriteErrorLog(error, _errorLogPath);
            }
        }

        #endregion Error Logging

        #region Configuration Management

        /// <summary>
        /// Reads configuration from file, creates default if file doesn't exist
        /// </summary>
        public void ReadConfig()
        {
            // Any failure in this block lands in the handlers below, including one raised by
            // UpdateConfig after a successful load. Each handler replaces Config with in-memory
            // defaults that are neither written to disk nor applied to items.
            try
            {
                // Ensure directory exists
                Directory.CreateDirectory(Path.GetDirectoryName(_configPath));

                // Verify config file exists
                if (!File.Exists(_configPath))
                {
                    // A missing file gets defaults, which are written out and applied at once;
                    // nothing is deserialized on this path.
                    WriteConfigWithDefaultValues();
                    return;
                }

                // Check if file has ConfigVersion BEFORE deserializing
                string fileContent = File.ReadAllText(_configPath);
                // After deserialization, a missing element just leaves whatever value ArmsConfig
                // gives ConfigVersion on construction, so the raw text is checked first to tell an
                // old file apart. The match is literal: an element written as <ConfigVersion /> or
                // with attributes counts as absent.
                bool hasConfigVersionTag = fileContent.Contains("<ConfigVersion>");

                // Deserialize configuration
                using (StreamReader reader = new StreamReader(_configPath))
                {
                    // XmlSerializer ignores unknown elements and leaves missing ones at their
                    // constructed values, so older or partial files still load.
                    XmlSerializer serializer = new XmlSerializer(typeof(ArmsConfig));
                    // Malformed XML, or a root element that does not match ArmsConfig, throws
                    // InvalidOperationException here, which the second handler below catches.
                    Config = (ArmsConfig)serializer.Deserialize(reader);
                    
                    // If file had no ConfigVersion tag, set it to 0 to force update
                    if (!hasConfigVersionTag && Config != null)
                    {
                        // Trace: a file without the tag loads and its version is forced to 0.
                        // NormalizeLoadedConfig then sees 0 < 1, raises it to 1 and returns true,
                        // so the file is rewritten with the tag and applied.
                        Config.ConfigVersion = 0;
                    }
                    
                    // Validate and normalize values after loading
                    if (NormalizeLoadedConfig())
                    {
                        // Only a changed config is written and applied from here. When
                        // normalization returns false, the loaded values sit in Config and this
                        // method does not push them onto items.
                        UpdateConfig();
                    }
                }
            }
            catch (IOException ioEx)
            {
                // IO failures, such as a locked or unreadable file, fall back to defaults, and the
                // fallback does not rewrite the file.
                WriteErrorLogEntry("IO error reading config: " + ioEx.Message);
                ADInfo.Display("Failed to read ArmsDealer configuration, using default values.", "");
                InitializeDefaultConfig();
            }
            catch (InvalidOperationException xmlEx)
            {
                // The three handlers differ only in the logged prefix. The specific types are
                // listed first so they are matched before the general Exception handler.
                WriteErrorLogEntry("XML deserialization error: " + xmlEx.Message);
                ADInfo.Display("Failed to read ArmsDealer configuration, using default values.", "");
                InitializeDefaultConfig();
            }
            catch (Exception ex)
            {
                // Covers everything else, such as a non-IO exception from WriteConfigFile inside
                // UpdateConfig; it too swaps the loaded Config for defaults.
                WriteErrorLogEntry("Unexpected error reading config: " + ex.Message);
                ADInfo.Display("Failed to read ArmsDealer configuration, using default values.", "");
                InitializeDefaultConfig();
            }
        }

        /// <summary>
        /// Updates configuration file and applies changes
        /// </summary>
        public void UpdateConfig()
        {
            // Creating the directory here lets UpdateConfig work on its own without ReadConfig
            // preparing the folder; CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
            WriteConfigFile();
            // The file is written before items are touched. If writing throws, ApplyConfig is
            // never reached and items keep their previous stats.
            ApplyConfig();
        }

        /// <summary>
        /// Applies current configuration to game
        /// </summary>
        public void ApplyConfig()
        {
            // Pushes the current Config onto items without reading or writing the file.
            SetAllData();
        }

        /// <summary>
        /// Writes configuration with default values
        /// </summary>
        public void WriteConfigWithDefaultValues()
        {
            // Throws away the current Config entirely, then persists and applies the defaults.
            InitializeDefaultConfig();
            UpdateConfig();
        }

        /// <summary>
        /// Initializes configuration with default values
        /// </summary>
        private void InitializeDefaultConfig()
        {
            // A fresh object is built before ResetToDefault, so a previous Config, which may be
            // null after a failed load, is never reused.
            Config = new ArmsConfig();
            Config.ResetToDefault();
        }

        /// <summary>
        /// Writes configuration to file
        /// </summary>
        private void WriteConfigFile()
        {
            // Serializing into a sibling .tmp file first means a failure partway through leaves
            // the real config file untouched.
            string tempPath = _configPath + ".tmp";

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ArmsConfig));
                using (StreamWriter writer = new StreamWriter(tempPath))
                {
                    serializer.Serialize(writer, Config);
                }

                // The real file is overwritten only after the temp file is complete. There is no
                // catch here, so an exception propagates to the caller after the finally cleanup.
                File.Copy(tempPath, _configPath, true);
            }
            finally
            {
                // Runs on success and failure alike, so no .tmp file is left beside the config.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        /// <summary>
        /// Validates and normalizes configuration values after loading from file
        /// </summary>
        private bool NormalizeLoadedConfig()
        {
            // The result tells ReadConfig whether to rewrite and apply. It is true when the config
            // was recreated, version-bumped or had any property clamped.
            bool hasChanges = false;

            // Check config version and upgrade if needed
            const int CURRENT_CONFIG_VERSION = 1; // Increment this when adding new properties
            // A null result from deserialization is replaced with defaults and reported as
            // changed, so those defaults get written out.
            if (Config == null)
            {
                InitializeDefaultConfig();
                return true;
            }

            // Moving an older file up to the current version is enough on its own to force a
            // rewrite. That rewrite also stores properties the old file lacked, with the values
            // they currently hold.
            if (Config.ConfigVersion < CURRENT_CONFIG_VERSION)
            {
                Config.ConfigVersion = CURRENT_CONFIG_VERSION;
                hasChanges = true;
            }

            // Range validation & clamping for target types using NumericRanges
            foreach (KeyValuePair<string, (double Min, double Max)> kv in NumericRanges)
            {
                // Each NumericRanges key is looked up as a public ArmsConfig property by exact
                // name, so keys must match property names. A key with no such property is skipped
                // silently, and properties absent from the table, such as the troop gender flags,
                // are never range-checked.
                PropertyInfo prop = typeof(ArmsConfig).GetProperty(kv.Key);
                object value = prop?.GetValue(Config);
                if (prop == null || value == null) continue;

                double dv = System.Convert.ToDouble(value);
                double clamped = System.Math.Max(kv.Value.Min, System.Math.Min(kv.Value.Max, dv));
                // A value outside its bounds by less than 0.0001 is left untouched and does not
                // count as a change.
                if (System.Math.Abs(dv - clamped) >= 0.0001) // Use small threshold instead of !=
                {
                    // The clamped double is cast back to the property's own type. Anything that is
                    // neither float nor short is set as int, which truncates any fraction.
                    if (prop.PropertyType == typeof(float)) prop.SetValue(Config, (float)clamped);
                    else if (prop.PropertyType == typeof(short)) prop.SetValue(Config, (short)clamped);
                    else prop.SetValue(Config, (int)clamped);
                    // A single clamped property is enough to have the whole file rewritten and
                    // reapplied.
                    hasChanges = true;
                }
            }
            return hasChanges;
        }

        #endregion Configuration Management

        #region Private Methods

        /// <summary>
        /// Applies configuration settings to game items
        /// </summary>
        private void SetAllData()
        {
            // The whole item pass shares one try. An exception in any item's action therefore
            // stops every item after it, including the troop gender step, and it is swallowed
            // without a log entry.
            try
            {
                // Verify LogicArms instance
                if (LogicArms.Instance == null)
                {
                    // Without LogicArms.Instance there is no item list to search, so nothing is
                    // applied, not even the troop genders.
                    return;
                }

                // ==================== CHENGYING WEAPON CONFIGURATION ====================
                ConfigureWeapon("ad_chengying", w =>
                {
                    // Only PrimaryWeapon changes here, so any further usages of the item keep
                    // their stats. The member names are passed as strings and have to match the
                    // game's property names exactly.
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.ChengyingThrustDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustSpeed", Config.ChengyingThrustSpeed);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "SwingDamage", Config.ChengyingSwingDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "SwingSpeed", Config.ChengyingSwingSpeed);
                });

                // ==================== MODAO (GLAIVE) WEAPON CONFIGURATION ====================
                ConfigureWeapon("ad_yanyue", w =>
                {
                    // Unlike Chengying, every WeaponComponentData of this item is updated, so all
                    // its usages get the same swing and thrust values.
                    foreach (var wData in w.WeaponComponent.Weapons)
                    {
                        LogicArms.SetNonPublicProperty(wData, "SwingDamage", Config.ModaoSwingDamage);
                        LogicArms.SetNonPublicProperty(wData, "SwingSpeed", Config.ModaoSwingSpeed);
                        LogicArms.SetNonPublicProperty(wData, "ThrustDamage", Config.ModaoThrustDamage);
                        LogicArms.SetNonPublicProperty(wData, "ThrustSpeed", Config.ModaoThrustSpeed);
                    }
                });

                // ==================== TULONG WEAPON CONFIGURATION ====================
                ConfigureWeapon("ad_tulong", w =>
                {
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.TulongThrustDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustSpeed", Config.TulongThrustSpeed);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "SwingDamage", Config.TulongSwingDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "SwingSpeed", Config.TulongSwingSpeed);
                });

                // ==================== PISHAN WEAPON CONFIGURATION ====================
                ConfigureWeapon("ad_pishan_axe", w =>
                {
                    // Only swing values are set for this item; its thrust stats stay as the game
                    // defines them.
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "SwingDamage", Config.PishanSwingDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "SwingSpeed", Config.PishanSwingSpeed);
                });

                // ==================== ARMOR CONFIGURATION ====================
                // Ruanjia (Soft Armor)
                ConfigureArmor("ad_ruanjia", a =>
                {
                    // ConfigureArmor has already checked ArmorComponent for null before this
                    // action runs.
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "HeadArmor", Config.RuanjiaHeadArmor);
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "BodyArmor", Config.RuanjiaBodyArmor);
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "LegArmor", Config.RuanjiaLegArmor);
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "ArmArmor", Config.RuanjiaArmArmor);
                });

                // This second armor item reads the separate Jinsiruanjia settings, not the Ruanjia
                // ones.
                ConfigureArmor("ad_ruanjia_new", a =>
                {
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "HeadArmor", Config.JinsiruanjiaHeadArmor);
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "BodyArmor", Config.JinsiruanjiaBodyArmor);
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "LegArmor", Config.JinsiruanjiaLegArmor);
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "ArmArmor", Config.JinsiruanjiaArmArmor);
                });

                // ==================== RANGED WEAPON CONFIGURATION ====================
                // Boom (Bomb)
                ConfigureWeapon("ad_boom", w =>
                {
                    // Weight is scaled by 0.1, so the allowed 0.1 to 1 setting becomes an item
                    // weight of 0.01 to 0.1; for example, BoomWeight 0.5 gives 0.05. MaxDataValue
                    // is written as a short, and the 500 cap fits easily.
                    LogicArms.SetNonPublicProperty(w, "Weight", 0.1f * Config.BoomWeight);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.BoomStackAmount);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.BoomDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MissileSpeed", Config.BoomMissileSpeed);
                });

                // Zhugejian Bolts
                ConfigureWeapon("crossbow_zhuge_jian", w =>
                {
                    // Uses the same 0.1 scaling as the bomb, so ZhugeWeight 1 gives a weight of
                    // 0.1. The 2000 stack cap still fits in a short.
                    LogicArms.SetNonPublicProperty(w, "Weight", 0.1f * Config.ZhugeWeight);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.ZhugejianStackAmount);
                });

                // Zhuge Crossbow
                ConfigureWeapon("crossbow_zhuge", w =>
                {
                    // The crossbow and ad_zhuge_bug read the same three Zhuge settings, so
                    // changing one setting changes both items identically.
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.ZhugeStackAmount);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.ZhugeThrustDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MissileSpeed", Config.ZhugeMissileSpeed);
                });

                ConfigureWeapon("ad_zhuge_bug", w =>
                {
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.ZhugeStackAmount);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.ZhugeThrustDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MissileSpeed", Config.ZhugeMissileSpeed);
                });

                // Luoriarrow Bow and Arrows
                ConfigureWeapon("ad_luori_arrow", w =>
                {
                    // The arrows take LuoriArrowDamage, while the bow below takes
                    // LuoriThrustDamage; these are separate settings with separate ranges.
                    LogicArms.SetNonPublicProperty(w, "Weight", 0.1f * Config.LuoriWeight);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.LuorijianStackAmount);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.LuoriArrowDamage);
                    // The flag is OR'd in, so repeated passes leave it set rather than toggling
                    // it, and the item's other flags are kept.
                    w.PrimaryWeapon.WeaponFlags |= WeaponFlags.CanPenetrateShield;
                });

                ConfigureWeapon("ad_luori_bow", w =>
                {
                    // Only this bow's ThrustSpeed is cast to short; the other speed writes pass
                    // the config value as it is.
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustSpeed", (short)Config.LuoriThrustSpeed);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.LuoriThrustDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MissileSpeed", Config.LuoriMissileSpeed);
                });

                // Zimu Knives
                ConfigureWeapon("ad_zimu_knife", w =>
                {
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", Config.ZiMuAmount);
                });

                // Feijian
                ConfigureWeapon("ad_feijian", w =>
                {
                    // The stack amount is cast to short like the other MaxDataValue writes, and
                    // its 100 cap fits.
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.FeiJianStackAmount);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.FeiJianDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MissileSpeed", Config.FeiJianMissileSpeed);
                });

                // Long Falx and Death Falx
                ConfigureWeapon("tor_long_falx", w =>
                {
                    // Both falx items update every usage, as the glaive does, and touch only swing
                    // values.
                    foreach (var wData in w.WeaponComponent.Weapons)
                    {
                        LogicArms.SetNonPublicProperty(wData, "SwingDamage", Config.LongFalxSwingDamage);
                        LogicArms.SetNonPublicProperty(wData, "SwingSpeed", Config.LongFalxSwingSpeed);
                    }
                });

                ConfigureWeapon("ad_death_falx", w =>
                {
                    foreach (var wData in w.WeaponComponent.Weapons)
                    {
                        LogicArms.SetNonPublicProperty(wData, "SwingDamage", Config.DeathFalxSwingDamage);
                        LogicArms.SetNonPublicProperty(wData, "SwingSpeed", Config.DeathFalxSwingSpeed);
                    }
                });

                // Zhuri Javelin
                ConfigureWeapon("ad_zhuri_javelin", w =>
                {
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MaxDataValue", (short)Config.ZhuriJavelinStackAmount);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "ThrustDamage", Config.ZhuriJavelinDamage);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "MissileSpeed", Config.ZhuriJavelinMissileSpeed);
                });

                // ==================== SHIELD CONFIGURATION ====================
                ConfigureWeapon("ad_steel_round_shield", w =>
                {
                    // The shield's durability and armor are stored on its weapon data, so they are
                    // written to PrimaryWeapon rather than an armor component.
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "HitPoints", Config.SteelShieldHitPoints);
                    LogicArms.SetNonPublicProperty(w.PrimaryWeapon, "BodyArmor", Config.SteelShieldBodyArmor);
                });

                // ==================== HALBERD CONFIGURATION ====================
                ConfigureWeapon("ad_liangyin", w =>
                {
                    // Every usage of this item gets the thrust values, while swing stats are left
                    // alone.
                    foreach (var wData in w.WeaponComponent.Weapons)
                    {
                        LogicArms.SetNonPublicProperty(wData, "ThrustDamage", Config.LiangyinThrustDamage);
                        LogicArms.SetNonPublicProperty(wData, "ThrustSpeed", Config.LiangyinThrustSpeed);
                    }
                });

                // ==================== HORSE CONFIGURATION ====================
                // Xuelifei (White Horse)
                ConfigureHorse("ad_whitehorse", h =>
                {
                    // Horse weight is written straight from the config, without the 0.1 scaling
                    // used for the ranged items.
                    LogicArms.SetNonPublicProperty(h, "Weight", Config.XuelifeiWeight);
                    // The hit point setting feeds HitPointBonus on the horse component.
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "HitPointBonus", Config.XuelifeiHitPoints);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "Maneuver", Config.XuelifeiManeuver);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "ChargeDamage", Config.XuelifeiChargeDamage);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "Speed", Config.XuelifeiSpeed);
                });

                // Daoli (Black Horse)
                ConfigureHorse("ad_blackhorse", h =>
                {
                    LogicArms.SetNonPublicProperty(h, "Weight", Config.DaoliWeight);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "HitPointBonus", Config.DaoliHitPoints);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "Maneuver", Config.DaoliManeuver);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "ChargeDamage", Config.DaoliChargeDamage);
                    LogicArms.SetNonPublicProperty(h.HorseComponent, "Speed", Config.DaoliSpeed);
                });

                // ==================== HORSE ARMOR CONFIGURATION ====================
                ConfigureArmor("ad_horce_armor", a =>
                {
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "BodyArmor", Config.HorceArmorBodyArmor);
                });

                ConfigureArmor("ad_horce_armor_1", a =>
                {
                    LogicArms.SetNonPublicProperty(a.ArmorComponent, "BodyArmor", Config.HorceArmorBodyArmor1);
                });

                // ==================== TROOP GENDER CONFIGURATION ====================
                if (MainTroopBehavior.Instance != null)
                {
                    // Array order matters: index 0 carries TroopGender1 and index 3 carries
                    // TroopGender4. The step is skipped when MainTroopBehavior.Instance is null.
                    MainTroopBehavior.Instance.SetFemale(new bool[] {
                        Config.TroopGender1,
                        Config.TroopGender2,
                        Config.TroopGender3,
                        Config.TroopGender4
                    });
                }
            }
            catch (Exception)
            {
                // Silently ignore configuration errors
            }
        }

        /// <summary>
        /// Configures a weapon item based on its ID
        /// </summary>
        private void ConfigureWeapon(string id, Action<ItemObject> configureAction)
        {
            // Plain weapons only require the item itself. The actions reach into PrimaryWeapon or
            // WeaponComponent directly, so a null there raises an exception that SetAllData's
            // catch absorbs.
            ItemObject weapon = GetNewItem(id);
            if (weapon != null)
            {
                configureAction(weapon);
            }
        }

        /// <summary>
        /// Configures an armor item based on its ID
        /// </summary>
        private void ConfigureArmor(string id, Action<ItemObject> configureAction)
        {
            ItemObject armor = GetNewItem(id);
            // An item found without an ArmorComponent is skipped quietly, with no log entry.
            if (armor?.ArmorComponent != null)
            {
                configureAction(armor);
            }
        }

        /// <summary>
        /// Configures a horse item based on its ID
        /// </summary>
        private void ConfigureHorse(string id, Action<ItemObject> configureAction)
        {
            ItemObject horse = GetNewItem(id);
            // An item found without a HorseComponent is skipped quietly, just as armor is.
            if (horse?.HorseComponent != null)
            {
                configureAction(horse);
            }
        }

        /// <summary>
        /// Retrieves item from game catalog by ID
        /// </summary>
        private ItemObject GetNewItem(string id)
        {
            // A missing LogicArms instance or item list returns null without logging, unlike a
            // missing ID.
            if (LogicArms.Instance?.Weapons == null)
            {
                return null;
            }

            // This is a linear search in which the first item whose StringId matches wins. Null
            // entries are stepped over by the null-conditional comparison.
            foreach (var item in LogicArms.Instance.Weapons)
            {
                if (item?.StringId == id)
                {
                    return item;
                }
            }

            // The entry is logged on every pass that misses, so each ApplyConfig call adds one
            // line per absent item.
            WriteErrorLogEntry($"Item with ID '{id}' not found.");
            return null;
        }

        #endregion Private Methods
    }
}
