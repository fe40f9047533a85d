/*
 * Holds the mod's tunable settings as plain read-write properties and gives them starting values
 * in ResetToDefault. The values fall into feature toggles and cooldowns, per-item weapon, armor
 * and mount stats, and troop options. Other code reads them; for instance, CalculateCost in
 * LogicArms scales the recruit price by BuyTroopsRate through ConfigManager.Instance.Config.
 * Nothing validates or clamps a value on set, so any range a setting needs must be kept by the
 * code that reads it.
 */
using System;

namespace ArmsDealer
{
    /// <summary>
    /// SerializableAttribute marks instances for serializers that honor it; every member is a
    /// public auto-property, so the whole settings state is just the set of properties below.
    /// </summary>
    [Serializable]
    public class ArmsConfig
    {
        //Exg
        public int IncreaseAttackNum { get; set; }
        public int DeclineAttackNum { get; set; }
        //TroopTraining
        public int AddXpExpRate { get; set; }
        public int CooldownAddXP { get; set; }
        //Buy Troops
        public float BuyTroopsRate { get; set; }
        //Hero Blood
        public float BloodResume { get; set; }
        //Adopt children
        public bool HasChildrenLimit { get; set; }

        //QuestCooldown
        public int RebuildCooldown { get; set; }
        /// <summary>
        /// ResetToDefault sets the Rebuild and Donate cooldowns to 140 and the BlackFlag cooldown
        /// to 720.
        /// </summary>
        public int DonateCooldown { get; set; }
        public int BlackFlagCooldown { get; set; }
        public int AddMoneyToLord { get; set; }
        public bool SkipMainTask { get; set; }
        public bool FakeTournamaent { get; set; }
        public bool AutoUpgrade { get; set; }
        /// <summary>
        /// AddXpToLord is the one property ResetToDefault leaves alone, so it keeps its earlier
        /// value, which is 0 on a newly built instance.
        /// </summary>
        public int AddXpToLord { get; set; }
        public int BlackFlagTroopNum { get; set; }

        /// <summary>
        /// Per-item stat values, grouped by name prefix. Each gets a fixed starting number in
        /// ResetToDefault, such as 200 swing damage and 80 swing speed for the Modao pair.
        /// </summary>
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
        public int LuoriMissileSpeed { get; set; }
        public int RuanjiaHeadArmor { get; set; }
        public int RuanjiaBodyArmor { get; set; }
        public int RuanjiaLegArmor { get; set; }
        public int RuanjiaArmArmor { get; set; }
        public int JinsiruanjiaHeadArmor { get; set; }
        public int JinsiruanjiaBodyArmor { get; set; }
        public int JinsiruanjiaLegArmor { get; set; }
        public int JinsiruanjiaArmArmor { get; set; }
        /// <summary>
        /// Unlike the float Weight settings of the missile items above, these two mount weights are
        /// ints, defaulting to 400 and 460.
        /// </summary>
        public int XuelifeiWeight { get; set; }     
        public int XuelifeiHitPoints { get; set; }
        public int XuelifeiManeuver { get; set; }
        public int XuelifeiChargeDamage { get; set; }
        public int XuelifeiSpeed { get; set; }
        public int DaoliWeight { get; set; }
        public int DaoliHitPoints { get; set; }
        public int DaoliManeuver { get; set; }
        public int DaoliChargeDamage { get; set; }
        public int DaoliSpeed { get; set; }
        public int HorceArmorBodyArmor { get; set; }
        public int HorceArmorBodyArmor1 { get; set; }

        public bool TroopGender { get; set; }
        public bool TroopGender2 { get; set; }
        public bool TroopGender3 { get; set; }
        public bool ToggleLegacyTask { get; set; }

        //Upgrade Setting
        public int UpgradeDifficulty { get; set; }
        public int TrainCooldown { get; set; }


        /// <summary>
        /// Overwrites nearly every property with a fixed constant and touches no other state, so
        /// calling it again restores the same values. Before it runs, a new instance holds 0 in
        /// every number and false in every bool. With BuyTroopsRate at 0, a recruit price in
        /// CalculateCost becomes 2500 × power × (1 − tier/10) × 0 = 0.
        /// </summary>
        public void ResetToDefault()
        {
            this.ModaoSwingSpeed = 80;
            this.ModaoSwingDamage = 200;
            this.ModaoThrustDamage = 160;
            this.ModaoThrustSpeed = 70;
            this.RuanjiaHeadArmor = 40;
            this.RuanjiaBodyArmor = 90;
            this.RuanjiaLegArmor = 90;
            this.RuanjiaArmArmor = 90;
            this.BoomStackAmount = 4;
            this.BoomDamage = 500;
            this.BoomMissileSpeed = 500;
            this.BoomWeight = 1.0f;
            this.ZhugeWeight = 1.0f;
            this.ZhugeStackAmount = 10;
            this.ZhugejianStackAmount = 100;
            this.ZhugeMissileSpeed = 150;
            this.ZhugeThrustDamage = 150;
            this.ChengyingSwingSpeed = 120;
            this.ChengyingSwingDamage = 120;
            this.ChengyingThrustDamage = 120;
            this.ChengyingThrustSpeed = 120;
            this.TulongSwingSpeed = 120;
            this.TulongSwingDamage = 100;
            this.TulongThrustDamage = 100;
            this.TulongThrustSpeed = 120;
            this.PishanSwingDamage = 270;
            this.PishanSwingSpeed = 70;
            this.JinsiruanjiaHeadArmor = 40;
            this.JinsiruanjiaBodyArmor = 90;
            this.JinsiruanjiaLegArmor = 90;
            this.JinsiruanjiaArmArmor = 90;
            this.LuoriWeight = 1.0f;
            this.LuorijianStackAmount = 100;
            this.LuoriThrustSpeed = 200;
            this.LuoriThrustDamage = 120;
            this.LuoriMissileSpeed = 150;
            this.LiangyinThrustDamage = 60;
            this.LiangyinThrustSpeed = 100;
            this.XuelifeiWeight = 400;
            this.XuelifeiSpeed = 90;
            this.XuelifeiChargeDamage = 40;
            this.XuelifeiManeuver = 100;
            this.XuelifeiHitPoints = 200;
            this.DaoliWeight = 460;
            this.DaoliSpeed = 90;
            this.DaoliChargeDamage = 40;
            this.DaoliManeuver = 100;
            this.DaoliHitPoints = 200;
            this.HorceArmorBodyArmor = 150;
            this.HorceArmorBodyArmor1 = 150;
            this.AllowGreatBomb = false;
            this.IncreaseAttackNum = 5;
            this.DeclineAttackNum = 5;
            this.AddXpExpRate = 1;
            // At 1.0 the recruit price is left as is: power 2 at clan tier 3 gives 2500 × 2 × 0.7
            // = 3500. Any value below 0 makes recruiting free rather than negative.
            this.BuyTroopsRate = 1.0f;
            this.CooldownAddXP = 120;
            this.BloodResume = 0.1f;
            this.HasChildrenLimit = true;
            this.DonateCooldown = 140;
            this.RebuildCooldown = 140;
            this.SkipMainTask = false;
            this.BlackFlagTroopNum = 1;
            this.BlackFlagCooldown = 720;
            this.AddMoneyToLord = 5;
            this.TroopGender = false;
            this.TroopGender2 = false;
            this.TroopGender3 = false;
            this.ToggleLegacyTask = false;
            this.AutoUpgrade = false;
            // HasChildrenLimit and FakeTournamaent are the only toggles that start as true; every
            // other bool here starts false.
            this.FakeTournamaent = true;
            this.UpgradeDifficulty = 5;
            this.TrainCooldown = 100;
        }
    }
}
