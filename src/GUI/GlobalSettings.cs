/*
 * Holds one process-wide copy of the mod's item, mount and troop tuning values, copied field by
 * field from ConfigManager.Instance.Config. The lazily created Instance builds this copy on first
 * access. RefreshValues must be called again after the configuration changes, because the
 * properties keep the values read last. Setting a property here does not write anything back to
 * the configuration. The values are grouped by item, and the existing comments mark the groups.
 */
namespace ArmsDealer.GUI
{
    public class GlobalSettings
    {
        /// <summary>
        /// This stays null until Instance is first read; after that, the same object is returned on
        /// every read.
        /// </summary>
        private static GlobalSettings _instance;
        /// <summary>
        /// Creates the object on first use, which also loads its values from the configuration at
        /// that moment.
        /// </summary>
        public static GlobalSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GlobalSettings();
                }
                return _instance;
            }
        }
        /// <summary>
        /// The constructor is public, so objects made with new are separate from Instance and each
        /// one holds its own snapshot.
        /// </summary>
        public GlobalSettings()
        {
            RefreshValues();
        }
        /// <summary>
        /// Copies every tuned value across one by one, so a property added to both classes keeps
        /// its default here until a matching line is added. Each assignment reads the current
        /// configuration, so a later change there is seen only after this method runs again.
        /// </summary>
        public void RefreshValues()
        {
            // The configuration is fetched once, and that single reference is used for all the
            // assignments below, so every value comes from the same configuration object.
            ArmsConfig config = ConfigManager.Instance.Config;
            ModaoSwingSpeed = config.ModaoSwingSpeed;
            ModaoSwingDamage = config.ModaoSwingDamage;
            ModaoThrustDamage = config.ModaoThrustDamage;
            ModaoThrustSpeed = config.ModaoThrustSpeed;//魔刀
            RuanjiaHeadArmor = config.RuanjiaHeadArmor;
            RuanjiaBodyArmor = config.RuanjiaBodyArmor;
            RuanjiaLegArmor = config.RuanjiaLegArmor;
            RuanjiaArmArmor = config.RuanjiaArmArmor;//软甲
            BoomStackAmount = config.BoomStackAmount;
            BoomDamage = config.BoomDamage;
            BoomMissileSpeed = config.BoomMissileSpeed;
            // Weights in this group are floats, while most other values are whole numbers.
            BoomWeight = config.BoomWeight; 
            //炸弹
            ZhugeWeight = config.ZhugeWeight;
            ZhugeStackAmount = config.ZhugeStackAmount;
            ZhugejianStackAmount = config.ZhugejianStackAmount;//工匠箭
            ZhugeMissileSpeed = config.ZhugeMissileSpeed;
            ZhugeThrustDamage = config.ZhugeThrustDamage;
            //诸葛连弩
            ChengyingSwingSpeed = config.ChengyingSwingSpeed;
            ChengyingSwingDamage = config.ChengyingSwingDamage;
            ChengyingThrustDamage = config.ChengyingThrustDamage;
            ChengyingThrustSpeed = config.ChengyingThrustSpeed;//秤影
            TulongSwingSpeed = config.TulongSwingSpeed;
            TulongSwingDamage = config.TulongSwingDamage;
            TulongThrustDamage = config.TulongThrustDamage;
            TulongThrustSpeed = config.TulongThrustSpeed;//屠戮
            PishanSwingDamage = config.PishanSwingDamage;
            PishanSwingSpeed = config.PishanSwingSpeed;
            //劈山
            JinsiruanjiaHeadArmor = config.JinsiruanjiaHeadArmor;
            JinsiruanjiaBodyArmor = config.JinsiruanjiaBodyArmor;
            JinsiruanjiaLegArmor = config.JinsiruanjiaLegArmor;
            JinsiruanjiaArmArmor = config.JinsiruanjiaArmArmor;//金丝软甲
            LuoriWeight = config.LuoriWeight;
            LuorijianStackAmount = config.LuorijianStackAmount;
            LuoriThrustSpeed = config.LuoriThrustSpeed;
            LuoriThrustDamage = config.LuoriThrustDamage;
            LuoriMissileSpeed = config.LuoriMissileSpeed;//落日
            LiangyinThrustDamage = config.LiangyinThrustDamage;
            LiangyinThrustSpeed = config.LiangyinThrustSpeed;//亮银
            XuelifeiWeight = config.XuelifeiWeight;
            XuelifeiSpeed = config.XuelifeiSpeed;
            XuelifeiChargeDamage = config.XuelifeiChargeDamage;
            XuelifeiManeuver = config.XuelifeiManeuver;
            XuelifeiHitPoints = config.XuelifeiHitPoints;//雪狸飞
            DaoliWeight = config.DaoliWeight;
            DaoliSpeed = config.DaoliSpeed;
            DaoliChargeDamage = config.DaoliChargeDamage;
            DaoliManeuver = config.DaoliManeuver;
            DaoliHitPoints = config.DaoliHitPoints;//掏里
            // The two horse armor values and the three gender switches are copied like the rest;
            // the code gives them no meaning beyond their separate configuration fields.
            HorceArmorBodyArmor = config.HorceArmorBodyArmor;
            HorceArmorBodyArmor1 = config.HorceArmorBodyArmor1;
            TroopGender = config.TroopGender;
            TroopGender2 = config.TroopGender2;
            TroopGender3 = config.TroopGender3;//铁林
            BlackFlagTroopNum = config.BlackFlagTroopNum;
        ToggleLegacyTask = config.ToggleLegacyTask;

        }
        //添加任务
        public int BlackFlagTroopNum { get; set; }
        //铁林军


        public int ChengyingThrustDamage { get; set; }
        public int ChengyingThrustSpeed { get; set; }//秤影
        public int ChengyingSwingDamage { get; set; }
        public int ChengyingSwingSpeed { get; set; }
        //魔刀
        public int ModaoSwingDamage { get; set; }
        public int ModaoSwingSpeed { get; set; }
        public int ModaoThrustDamage { get; set; }
        public int ModaoThrustSpeed { get; set; }
        //屠戮
        public int TulongThrustDamage { get; set; }
        public int TulongThrustSpeed { get; set; }
        public int TulongSwingDamage { get; set; }
        public int TulongSwingSpeed { get; set; }
        //劈山

        public int PishanSwingDamage { get; set; }
        public int PishanSwingSpeed { get; set; }
        //亮银
        public int LiangyinThrustDamage { get; set; }
        public int LiangyinThrustSpeed { get; set; }
        //诸葛连弩
        public float ZhugeWeight { get; set; }
        public int ZhugejianStackAmount { get; set; }
        public int ZhugeStackAmount { get; set; }
        public int ZhugeThrustDamage { get; set; }
        public int ZhugeMissileSpeed { get; set; }
        //炸弹
        public float BoomWeight { get; set; }
        public int BoomStackAmount { get; set; }
        public int BoomDamage { get; set; }
        public int BoomMissileSpeed { get; set; }
        public bool AllowGreatBomb { get; set; }
        //落日
        public float LuoriWeight { get; set; }
        public int LuorijianStackAmount { get; set; }
        public int LuoriThrustSpeed { get; set; }
        public int LuoriThrustDamage { get; set; }
        public int LuoriMissileSpeed { get; set; }
        //软甲
        public int RuanjiaHeadArmor { get; set; }
        public int RuanjiaBodyArmor { get; set; }
        public int RuanjiaLegArmor { get; set; }
        public int RuanjiaArmArmor { get; set; }//软甲

        public int JinsiruanjiaHeadArmor { get; set; }
        public int JinsiruanjiaBodyArmor { get; set; }
        public int JinsiruanjiaLegArmor { get; set; }
        public int JinsiruanjiaArmArmor { get; set; }//金丝软甲

        public int XuelifeiWeight { get; set; }
        public int XuelifeiHitPoints { get; set; }
        public int XuelifeiManeuver { get; set; }
        public int XuelifeiChargeDamage { get; set; }
        public int XuelifeiSpeed { get; set; }//雪狸飞
        public int DaoliWeight { get; set; }
        public int DaoliHitPoints { get; set; }
        public int DaoliManeuver { get; set; }
        public int DaoliChargeDamage { get; set; }
        public int DaoliSpeed { get; set; }//掏里
        public int HorceArmorBodyArmor { get; set; }
        public int HorceArmorBodyArmor1 { get; set; }
        /// <summary>
        /// These are plain properties with no change notification, so anything that reads them sees
        /// new values only after RefreshValues has run and it reads them again.
        /// </summary>
        public bool TroopGender { get; set; }
        public bool TroopGender2 { get; set; }
        public bool TroopGender3 { get; set; }//铁林

        /// <summary>
        /// This switch is copied in RefreshValues like the numeric settings, so a changed
        /// configuration switch takes effect here only after a refresh.
        /// </summary>
        public bool ToggleLegacyTask { get; set; }
        //添加任务


    }
}
