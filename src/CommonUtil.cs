/*
 * Holds shared mod state and helpers: a static instance set by the constructor, tuning constants,
 * the troop-state codes that TroopMorale and TroopSpeed read, and three lists that sort a fixed
 * set of troop ids into mounted, archer and infantry. Construction must happen when
 * CharacterObject.Find can resolve those ids, because the lists are filled at that point. The
 * remaining methods read or write members by name through reflection.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using System;
using System.Reflection;

namespace ArmsDealer 
{
    public class CommonUtil 
    {
        public static CommonUtil instance;

        /// <summary>
        /// InitAllType looks up each name as a character id and walks the values by index from 0,
        /// so members must stay contiguous from 0 with no explicit gaps.
        /// </summary>
        public enum Troops 
        {
            khuzait_khans_guard = 0
            , khuzait_heavy_horse_archer
            , khuzait_heavy_lancer
            , khuzait_marksman
            , khuzait_darkhan 
            , druzhinnik_champion
            , sturgian_shock_troop
            , sturgian_veteran_warrior
            , sturgian_ulfhednar
            , sturgian_horse_raider
            , sturgian_veteran_bowman
            , vlandian_banner_knight
            , vlandian_sharpshooter
            , vlandian_voulgier
            , vlandian_pikeman
            , vlandian_vanguard
            , vlandian_sergeant
            , aserai_vanguard_faris
            , aserai_master_archer
            , aserai_veteran_infantry
            , aserai_mameluke_heavy_cavalry
            , mamluke_palace_guard  
            , battanian_fian_champion
            , battanian_oathsworn
            , battanian_horseman
            , battanian_veteran_falxman
            , battanian_wildling
            , battanian_mounted_skirmisher
            , mp_light_cavalry_aserai_troop
            , beni_zilal_tier_3
            , imperial_elite_cataphract
            , sword_sister
        }
        /// <summary>
        /// normalState is compared with these values. Under forest, TroopMorale sets a slower speed
        /// and a morale bonus; under wind, TroopSpeed sets a faster speed and a morale penalty.
        /// </summary>
        public enum TroopState 
        {
            fire = 0,
            hill = 1,
            wind = 2,
            forest = 3
        }

        public const int realtionToBetray = 50;
        public const int realtionToAdopt = 60;
        public const int realtionToPersudeWarStart = 20;
        public const int realtionToPersudeWarNext = 50;
        public const int realtionToPersudeWarFinal = 80;
        public const int renownToBetray = 500;
        public const float maxStrength = 5000.0f;
        public const float minMoneySuccessRate = 20f;
        public const float maxMoneySuccessRate = 80f;
        public const float extraSuccessRate = 80f;
        public const float minMoney = 50000.0f;
        public const float maxMoney = 100000.0f;
        public const float cooldownMoneyTime = 72f;
        public const float cooldownPersudeTime = 96f;
        public const float cooldownAddXP = 120f;
        public const int armsdealerMoneyNum = 8000;
        public const int influenceCost = 50;
        public const int renownCost = 200;
        public const int maxSkillLevel = 300;
        public const int relationAdd = 10;
        public const int maxEquimentNum = 3;
        public const int increaseAttackNum = 5;
        public const int declineAttackNum = 5;
        /// <summary>
        /// TroopSpeed adds ResultNumber × (rate − 1). So 1.3 gives +30% under wind, and
        /// TroopMorale's 2 − 1.3 = 0.7 gives −30% under forest.
        /// </summary>
        public const float changeSpeedRate = 1.3f;
        /// <summary>
        /// Under forest this becomes +3 on main-party morale. Wind stores −3 in
        /// TroopMorale.moraleChange, which is added only while normalState is 4.
        /// </summary>
        public const int changeMoraleNum = 3;
        public float addXpMoney = 5000.0f;
        /// <summary>
        /// -1 matches no TroopState value, so neither model reassigns its multipliers while the
        /// state stays -1.
        /// </summary>
        public int battleState = -1,
            normalState = -1;
        public List<CharacterObject> infantry = new List<CharacterObject>();
        public List<CharacterObject> mounted = new List<CharacterObject>();
        public List<CharacterObject> archer = new List<CharacterObject>();

        public CommonUtil() 
        {
            // The last constructed instance wins. TroopMorale and TroopSpeed dereference it, so
            // one must exist before they compute.
            instance = this;
            this.InitAllType();
        }

        /// <summary>
        /// Mounted is checked first, then archer, then infantry, so a mounted archer goes into
        /// mounted. Ids that Find cannot resolve are skipped. The lists are never cleared, so a
        /// second call adds duplicates.
        /// </summary>
        public void InitAllType() 
        {
            string[] troopNames = Enum.GetNames(typeof(Troops));
            for (int i = 0; i < troopNames.Length; i++) 
            {
                string troopName = Enum.GetName(typeof(Troops), i).ToString();
                CharacterObject character = CharacterObject.Find(troopName);
                if (character != null) 
                {
                    if (character.IsMounted) 
                    {
                        this.mounted.Add(character);
                    }
                    else if (character.IsArcher) 
                    {
                        this.archer.Add(character);
                    }
                    else 
                    {
                        this.infantry.Add(character);
                    }
                }
            }
        }

        /// <summary>
        /// Finds only non-public instance methods; an unknown name makes GetMethod return null, and
        /// Invoke then throws NullReferenceException.
        /// </summary>
        public void InvokeNonPublicMethod(object instance, string methodName, object[] param) 
        {
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.NonPublic;
            instance.GetType().GetMethod(methodName, BINDING_FLAGS).Invoke(instance, param);
        }

        /// <summary>
        /// Sets an instance property of any visibility and returns the value read back afterwards.
        /// </summary>
        public static object SetNotPublicPro(object instance, string varName, object newVar) 
        {
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo info = instance.GetType().GetProperty(varName, BINDING_FLAGS);
            info.SetValue(instance, newVar);
            return info.GetValue(instance);
        }
        public static object GetNotPublicPro(object instance, string varName) 
        {
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return instance.GetType().GetProperty(varName, BINDING_FLAGS).GetValue(instance);
        }

        /// <summary>
        /// Searches static but not public fields, unlike SetNotPublicVar, which searches public but
        /// not static ones.
        /// </summary>
        public static object GetNotPublicVar(object instance, string varName) 
        {
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            return instance.GetType().GetField(varName, BINDING_FLAGS).GetValue(instance);
        }

        public static object SetNotPublicVar(object instance, string varName, object newVar) 
        {
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo info = instance.GetType().GetField(varName, BINDING_FLAGS);
            info.SetValue(instance, newVar);
            return info.GetValue(instance);
        }
    }
}
