/*
 * Holds one set of tunable values as a plain serializable settings object, together with a version
 * stamp and a method that writes the built-in defaults. A new instance starts with ConfigVersion
 * at 1 and every other property at its type default (0, 0f or false). Those stay in place until
 * ResetToDefault runs or the values are filled in some other way. ResetToDefault works on the same
 * instance, so any code holding a reference sees the new values.
 */
using System;

namespace ArmsDealer.Configs
{
    /// <summary>
    /// Serializers that check for this attribute will accept the type; with auto-properties, the
    /// values they carry live in the compiler-made backing fields.
    /// </summary>
    [Serializable]
    public class ArmsConfig
    {
        /// <summary>
        /// Being a const, this value is copied into every calling assembly when it compiles, so
        /// changing it only reaches callers that are rebuilt.
        /// </summary>
        public const int CurrentConfigVersion = 1;

        /// <summary>
        /// This is a separate literal from CurrentConfigVersion, not a reference to it, so raising
        /// the constant leaves fresh instances at 1 until ResetToDefault stamps them.
        /// </summary>
        public int ConfigVersion { get; set; } = 1;

        /// <summary>
        /// No property from here down has an initializer, so a freshly built instance reads
        /// default(T) for each: for example, BoomDamage is 0 and EquipHero is false until they are
        /// assigned.
        /// </summary>
        public int IncreaseAttackNum { get; set; }
        public int DeclineAttackNum { get; set; }
        /// <summary>
        /// ResetToDefault never assigns AddXpExpRate, BuyTroopsRate or AddXpToLord, so a reset
        /// keeps whatever these held before: a stored BuyTroopsRate of 2.5 is still 2.5 afterwards,
        /// and on a new instance they stay 0.
        /// </summary>
        public int AddXpExpRate { get; set; }
        public float BuyTroopsRate { get; set; }
        public float BloodResume { get; set; }
        public bool HasChildrenLimit { get; set; }
        public int RebuildCooldown { get; set; }

        public int DonateCooldown { get; set; }

        public int AddMoneyToLord { get; set; }
        public bool FakeTournamaent { get; set; }
        public bool AutoUpgrade { get; set; }

        public int AddXpToLord { get; set; }

        public int ChengyingThrustDamage { get; set; }
        public int ChengyingThrustSpeed { get; set; }
        public int ChengyingSwingDamage { get; set; }
        public int ChengyingSwingSpeed { get; set; }
        public int ModaoSwingDamage { get; set; }
        public int ModaoSwingSpeed { get; set; }
        public int ModaoThrustDamage { get; set; }
        public int ModaoThrustSpeed { get; set; }
        public int TulongThrustDamage { get; set; }
        public int TulongThrustSpeed { get; set; }
        public int TulongSwingDamage { get; set; }
        public int TulongSwingSpeed { get; set; }
        public int PishanSwingDamage { get; set; }
        public int PishanSwingSpeed { get; set; }
        public int LiangyinThrustDamage { get; set; }
        public int LiangyinThrustSpeed { get; set; }

        public float ZhugeWeight { get; set; }
        public int ZhugejianStackAmount { get; set; }
        public int ZhugeStackAmount { get; set; }
        public int ZhugeThrustDamage { get; set; }
        public int ZhugeMissileSpeed { get; set; }
        public float BoomWeight { get; set; }
        public int BoomStackAmount { get; set; }
        public int BoomDamage { get; set; }
        public int BoomMissileSpeed { get; set; }
        public bool AllowGreatBomb { get; set; }

        public float LuoriWeight { get; set; }
        public int LuorijianStackAmount { get; set; }
        public int LuoriThrustSpeed { get; set; }
        public int LuoriThrustDamage { get; set; }
        public int LuoriArrowDamage { get; set; }
        public int LuoriMissileSpeed { get; set; }
        /// <summary>
        /// Unlike the other counts, this is a short, so it holds only -32768 to 32767, and an int
        /// has to be cast explicitly before it can be assigned.
        /// </summary>
        public short ZiMuAmount { get; set; }
        public int FeiJianStackAmount { get; set; }
        public int FeiJianDamage { get; set; }
        public int FeiJianMissileSpeed { get; set; }

        public int LongFalxSwingDamage { get; set; }
        public int LongFalxSwingSpeed { get; set; }
        public int DeathFalxSwingDamage { get; set; }
        public int DeathFalxSwingSpeed { get; set; }

        public int ZhuriJavelinStackAmount { get; set; }
        public int ZhuriJavelinDamage { get; set; }
        public int ZhuriJavelinMissileSpeed { get; set; }

        public int SteelShieldHitPoints { get; set; }
        public int SteelShieldBodyArmor { get; set; }
        public int RuanjiaHeadArmor { get; set; }
        public int RuanjiaBodyArmor { get; set; }
        public int RuanjiaLegArmor { get; set; }
        public int RuanjiaArmArmor { get; set; }

        public int JinsiruanjiaHeadArmor { get; set; }
        public int JinsiruanjiaBodyArmor { get; set; }
        public int JinsiruanjiaLegArmor { get; set; }
        public int JinsiruanjiaArmArmor { get; set; }

        /// <summary>
        /// The mount weights and hit points here are ints, while the weapon weights above are
        /// floats, so these take whole numbers only.
        /// </summary>
        public int XuelifeiWeight { get; set; }
        public int XuelifeiHitPoints { get; set; }
        public int XuelifeiManeuver { get; set; }
        public int BossNumber { get; set; }
        public int XuelifeiChargeDamage { get; set; }
        public int XuelifeiSpeed { get; set; }

        public int DaoliWeight { get; set; }
        public int DaoliHitPoints { get; set; }
        public int DaoliManeuver { get; set; }
        public int DaoliChargeDamage { get; set; }
        public int DaoliSpeed { get; set; }

        public int HorceArmorBodyArmor { get; set; }
        public int HorceArmorBodyArmor1 { get; set; }


        public bool TroopGender1 { get; set; }
        public bool TroopGender2 { get; set; }
        public bool TroopGender3 { get; set; }

        public bool TroopGender4 { get; set; }

        public int UpgradeDifficulty { get; set; }
        public int TrainCooldown { get; set; }

        public bool IgnoreManagerCondition { get; set; }

        public int TroopSkillLevelLimit { get; set; }

        public bool EquipHero { get; set; }

        public bool EquipCompanions { get; set; }

        public bool EquipCivilian { get; set; }

        public bool EquipFromLoot { get; set; }

        public  bool EquipFromStash { get; set; }

        public  bool EquipFromInventory { get; set; }

        public  bool KeepCrafted { get; set; }

        public  bool AutoEquipOnClose { get; set; }

        public  bool EquipFromDiscard { get; set; }

        public  bool EquipFromTrade { get; set; }

        public bool KeepCulture { get; set; }

        /// <summary>
        /// Overwrites almost every setting on this same instance instead of building a new one, so
        /// the order of the assignments below does not matter, because none of them reads another.
        /// The three rate and experience properties noted above are left unchanged.
        /// </summary>
        public void ResetToDefault()
        {
            // Stamping the version along with the defaults means a reset instance reports the
            // current version, whatever version it was loaded with.
            ConfigVersion = CurrentConfigVersion;

            ModaoSwingSpeed = 80;
            ModaoSwingDamage = 200;
            ModaoThrustDamage = 160;
            ModaoThrustSpeed = 70;

            RuanjiaHeadArmor = 40;
            RuanjiaBodyArmor = 90;
            RuanjiaLegArmor = 90;
            RuanjiaArmArmor = 90;

            BoomStackAmount = 4;
            BoomDamage = 500;
            BoomMissileSpeed = 500;
            // The int literal 1 is converted to 1.0f implicitly, because int to float is a
            // widening conversion in C#.
            BoomWeight = 1;

            ZhugeWeight = 1;
            ZhugeStackAmount = 10;
            ZhugejianStackAmount = 100;

            ZhugeMissileSpeed = 150;
            ZhugeThrustDamage = 150;


            ChengyingSwingSpeed = 120;
            ChengyingSwingDamage = 120;
            ChengyingThrustDamage = 120;
            ChengyingThrustSpeed = 120;

            TulongSwingSpeed = 120;
            TulongSwingDamage = 100;
            TulongThrustDamage = 100;
            TulongThrustSpeed = 120;

            PishanSwingDamage = 270;
            PishanSwingSpeed = 70;

            JinsiruanjiaHeadArmor = 40;
            JinsiruanjiaBodyArmor = 90;
            JinsiruanjiaLegArmor = 90;
            JinsiruanjiaArmArmor = 90;

            LuoriWeight = 1;
            LuorijianStackAmount = 100;
            LuoriThrustSpeed = 200;
            LuoriThrustDamage = 120;
            LuoriArrowDamage = 25;
            LuoriMissileSpeed = 150;
            // The literal 3 is a constant int that fits in short, so the compiler converts it with
            // no cast, while a non-constant int would need an explicit one.
            ZiMuAmount = 3;
            FeiJianStackAmount = 3;
            FeiJianDamage = 80;
            FeiJianMissileSpeed = 100;

            LongFalxSwingDamage = 120;
            LongFalxSwingSpeed = 80;
            DeathFalxSwingDamage = 160;
            DeathFalxSwingSpeed = 75;
            ZhuriJavelinStackAmount = 10;
            ZhuriJavelinDamage = 150;
            ZhuriJavelinMissileSpeed = 100;

            SteelShieldHitPoints = 2500;
            SteelShieldBodyArmor = 50;
            LiangyinThrustDamage = 60;
            LiangyinThrustSpeed = 100;

            XuelifeiWeight = 400;
            XuelifeiSpeed = 90;
            XuelifeiChargeDamage = 40;
            XuelifeiManeuver = 100;
            XuelifeiHitPoints = 200;

            DaoliWeight = 460;
            DaoliSpeed = 90;
            DaoliChargeDamage = 40;
            DaoliManeuver = 100;
            DaoliHitPoints = 200;

            HorceArmorBodyArmor = 150;
            HorceArmorBodyArmor1 = 150;

            AllowGreatBomb = false;
            IncreaseAttackNum = 5;
            DeclineAttackNum = 5;
            // The f suffix is required because 0.1 alone is a double, which cannot be assigned to
            // a float without a cast.
            BloodResume = 0.1f;
            HasChildrenLimit = true;
            DonateCooldown = 140;
            RebuildCooldown = 140;
            AddMoneyToLord = 5;

            // All four gender flags reset to false, the same as a freshly built instance.
            TroopGender1 = false;
            TroopGender2 = false;
            TroopGender3 = false;
            TroopGender4 = false;
            AutoUpgrade = false;
            FakeTournamaent = true;
            UpgradeDifficulty = 5;
            TrainCooldown = 100;

            // At 480 this limit is far larger than the other defaults, which are mostly in the
            // tens to hundreds.
            TroopSkillLevelLimit = 480;
            BossNumber = 5;

            IgnoreManagerCondition = false;

            // The Equip and Keep flags reset to a mix: taking gear from loot, stash and inventory
            // is on, and so are hero, companion and crafted-item handling, while civilian,
            // discard, trade, auto-equip on close and culture keeping are off.
            EquipHero = true;
            EquipCompanions = true;
            EquipCivilian = false;
            EquipFromLoot = true;
            EquipFromStash = true;
            EquipFromInventory = true;
            KeepCrafted = true;
            AutoEquipOnClose = false;
            EquipFromDiscard = false;
            EquipFromTrade = false;
            KeepCulture = false;
        }
    }
}
