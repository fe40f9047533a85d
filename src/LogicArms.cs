/*
 * Keeps the mod's campaign-side state and the helpers that act on it, reached through the static
 * instance that the constructor sets. Construction records item string ids and, if a game is
 * running, collects the matching ItemObjects. InitAllType separately sorts the troops named in the
 * Troops enum into mounted, archer and infantry lists. Reflection helpers read, write or call
 * non-public members by name, searching the runtime type and then its direct base. The rest prices
 * troops and heroes, sets a hero's relation with the player, picks bandit clans, and opens a
 * conversation with a hero by building a player encounter around him.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using System.Reflection;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.Military;
using ArmsDealer.Diplomacy;
using ArmsDealer.Plans;
using TaleWorlds.SaveSystem;
using HarmonyLib;
using ArmsDealer.Utils;
using static TaleWorlds.CampaignSystem.Hero;

namespace ArmsDealer
{
    /// <summary>
    /// Each construction assigns itself to the static instance, replacing any earlier one.
    /// </summary>
    class LogicArms
    {
        //Instance
        public static LogicArms instance;

        //static value
        public const int realtionToBetray = 50;
        public const int realtionToAdopt = 60;
        public const int realtionToPersudeWarStart = 20;
        public const int realtionToPersudeWarNext = 50;
        public const int realtionToPersudeWarFinal = 80;
        public const int renownToBetray = 500;
        public const float maxStrength = 5000f;

        public const float minMoneySuccessRate = 20f;
        public const float maxMoneySuccessRate = 80f;
        public const float extraSuccessRate = 80f;

        public const float minMoney = 50000f;
        public const float maxMoney = 100000f;
        public const float cooldownMoneyTime = 72f;
        public const float cooldownPersudeTime = 96f;

        public const int renownCost = 200;
        public const int maxSkillLevel = 480;

        public const int relationAdd = 10;
        public const float changeSpeedRate = 1.3f;
        public const int changeMoraleNum = 3;
        public const int moraleNumByDown = 15;

        public CampaignTime timeToPersude = new CampaignTime();

        //Add Xp
        public float addXpMoney = 5000;
        public CampaignTime timeToAddXP = new CampaignTime();

        public bool hasKillPlan = false;
        public int duelCooldown = 168;
        public float bloodResume = 0.2f;

        public int buyFoodCooldown = 148;

        public List<string> finishedTaskID = new List<string>();

        /// <summary>
        /// Each name must equal a troop's StringId exactly, because InitAllType passes the enum
        /// name to CharacterObject.Find; a name with no match is skipped silently. The members must
        /// keep the implicit values 0, 1, 2 and onward, since InitAllType looks each up by integer
        /// index. For an index with no member, Enum.GetName gives null and ToString on it throws.
        /// </summary>
        public enum Troops
        {
            //Khuzait
            khuzait_khans_guard,
            khuzait_heavy_horse_archer,
            khuzait_heavy_lancer,
            khuzait_marksman,
            khuzait_darkhan,
            khuzait_kheshig,
            //Sturgia
            druzhinnik_champion,
            sturgian_shock_troop,
            sturgian_veteran_warrior,
            sturgian_ulfhednar,
            sturgian_horse_raider,
            sturgian_veteran_bowman,
            //Vlandia
            vlandian_banner_knight,
            vlandian_sharpshooter,
            vlandian_voulgier,
            vlandian_pikeman,
            vlandian_vanguard,
            vlandian_sergeant,
            //Aserai
            aserai_vanguard_faris,
            aserai_master_archer,
            aserai_veteran_infantry,
            aserai_mameluke_heavy_cavalry,
            mamluke_palace_guard,
            //Battania
            battanian_fian_champion,
            battanian_oathsworn,
            battanian_horseman,
            battanian_veteran_falxman,
            battanian_wildling,
            battanian_mounted_skirmisher,
            //Empire
            jawwal_tier_3,
            beni_zilal_tier_3,
            imperial_elite_cataphract,
            bucellarii,
            imperial_palatine_guard,
            sword_sister,
            legion_of_the_betrayed_tier_3
        }

        public enum TroopState
        {
            fire,
            hill,
            wind,
            forest
        }

        //By Time
        public List<MapEvent> mapEvents = new List<MapEvent>();

        //Plan Variable
        public bool hasZhangSan = false;
        public bool hasYuenv = false;
        public Hero ZhangSanHero = null;
        public Hero YuenvHero = null;
        public CharacterObject character = null;
        public int battleState = -1;
        public int normalState = -1;
        public bool hasModifyDamage = false;
        public int arrowIndex = -1;
        public bool IsImmuseDamage = false;

        //Troops
        public List<CharacterObject> characters = new List<CharacterObject>();
        public List<CharacterObject> infantry = new List<CharacterObject>();
        public List<CharacterObject> mounted = new List<CharacterObject>();
        public List<CharacterObject> archer = new List<CharacterObject>();
        public List<IDiplomacy> diplomacies = new List<IDiplomacy>();
        public List<IMilitary> militaries = new List<IMilitary>();
        public List<IPlan> plans = new List<IPlan>();
        public List<ItemObject> weapon = new List<ItemObject>();
        public List<string> weaponId = new List<string>();

        public int playerClanTier = -1;
        public bool isAtWarWithBlackFlag = false;
        public List<CampaignTime> blackFlagSpawnTime = new List<CampaignTime>();
        public bool initBlackFlag = false;

        /// <summary>
        /// Sets the static instance first, and adds every id before InitAllNewWeapon runs, since
        /// that call filters ItemObject.All against this list. When no game is current yet, weapon
        /// stays empty until InitAllNewWeapon is called with a game running.
        /// </summary>
        public LogicArms()
        {
            instance = this;
            weaponId.Add("crossbow_zhuge");
            weaponId.Add("crossbow_zhuge_jian");
            weaponId.Add("ad_ruanjia");
            weaponId.Add("ad_yanyue");
            weaponId.Add("ad_tulong");
            weaponId.Add("ad_chengying");
            weaponId.Add("ad_boom");
            weaponId.Add("ad_whitehorse");
            weaponId.Add("ad_liangyin");
            weaponId.Add("ad_luori_bow");
            weaponId.Add("ad_luori_arrow");
            weaponId.Add("ad_pishan_axe");
            weaponId.Add("ad_blackhorse");
            weaponId.Add("ad_horce_armor");
            weaponId.Add("ad_horce_armor_1");
            weaponId.Add("ad_ruanjia_new");
            weaponId.Add("ad_steel_round_shield");
            InitAllNewWeapon();
        }

        /// <summary>
        /// Checks IsMounted before IsArcher, so a mounted archer goes to mounted and only foot
        /// archers reach archer; every other troop lands in infantry. The lists are appended to
        /// without clearing, so a second call lists each troop twice.
        /// </summary>
        public void InitAllType()
        {
            for (int n = 0; n < Enum.GetNames(typeof(Troops)).Length; n++)
            {
                CharacterObject co = CharacterObject.Find(Enum.GetName(typeof(Troops), n).ToString());
                if (co != null)
                {
                    if (co.IsMounted)
                    {
                        mounted.Add(co);
                    }
                    else if (co.IsArcher)
                    {
                        archer.Add(co);
                    }
                    else
                    {
                        infantry.Add(co);
                    }
                }
            }
        }

        //反射其他方法
        public static void InvokeNonPublicMethod(object instance, string methodName, params object[] param)
        {
            // Looks only at non-public instance methods, first on the runtime type and then on its
            // direct base. A method declared higher up, or a public or static one, is not found,
            // and Invoke then throws NullReferenceException. An overloaded name makes GetMethod
            // throw AmbiguousMatchException, and exceptions from the called method arrive wrapped
            // in TargetInvocationException.
            Type type = instance.GetType();
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method == null)
            {
                method = type.BaseType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            }
            method.Invoke(instance, param);
        }

        //反射其他方法having return
        public static object InvokeNonPublicMethodWithReturn(object instance, string methodName, object[] param)
        {
            Type type = instance.GetType();
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (method == null)
            {
                method = type.BaseType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            }
            object result;
            try
            {
                result = method.Invoke(instance, param);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the invocation wrapper so the caller catches the called method's own
                // exception type, unlike InvokeNonPublicMethod.
                throw ex.InnerException;
            }
            return result;
        }

        //反射设置私有的变量
        public static object SetNotPublicPro(object instance, string varName, object newVar)
        {
            Type type = instance.GetType();
            // Falls back to the base type not only when the property is missing but also when the
            // one found has no setter, covering a get-only override over a settable base property.
            // Returns the property read back after the set, not the argument.
            PropertyInfo propertyInfo = type.GetProperty(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (propertyInfo == null || propertyInfo.SetMethod == null)
            {
                propertyInfo = type.BaseType.GetProperty(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            }
            propertyInfo.SetValue(instance, newVar);
            return propertyInfo.GetValue(instance);
        }

        //反射取得私有的变量
        public static object GetNotPublicPro(object instance, string varName)
        {
            Type type = instance.GetType();
            PropertyInfo propertyInfo = type.GetProperty(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (propertyInfo == null)
            {
                propertyInfo = type.BaseType.GetProperty(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            }
            return propertyInfo.GetValue(instance);
        }

        //反射取得私有的参数
        public static object GetNotPublicVar(object instance, string varName)
        {
            Type type = instance.GetType();
            // These flags take static but not public fields, the reverse of SetNotPublicVar, which
            // takes public but not static ones; a field readable here may not be writable there.
            // For a static field, GetValue ignores the instance, which still supplies the type to
            // search.
            FieldInfo fieldInfo = type.GetField(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (fieldInfo == null)
            {
                fieldInfo = type.BaseType.GetField(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            }
            return fieldInfo.GetValue(instance);
        }

        //反射设置私有的参数
        public static object SetNotPublicVar(object instance, string varName, object newVar)
        {
            Type type = instance.GetType();
            FieldInfo fieldInfo = type.GetField(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (fieldInfo == null)
            {
                fieldInfo = type.BaseType.GetField(varName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            }
            fieldInfo.SetValue(instance, newVar);
            return fieldInfo.GetValue(instance);
        }

        // SetNotPublicVar under the name that Utils/GuardTroopState.cs uses.
        public static object SetNonPublicField(object instance, string fieldName, object value)
        {
            return SetNotPublicVar(instance, fieldName, value);
        }

        public void InitAllNewWeapon()
        {
            // Does nothing without a current game. With one, it appends matches, so calling it
            // twice lists each item twice.
            if (Game.Current != null)
            {
                foreach (ItemObject item in ItemObject.All)
                {
                    //记录武器
                    if (weaponId.Contains(item.StringId))
                    {
                        weapon.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Prices a troop or hero for the action in doWhat, compared case-sensitively with "Bride"
        /// and "Recuit"; any other string takes the general path. For a non-hero of another culture
        /// with power 2, Social 5 and dayPunish 15: 2 × 300 / 1 = 600, × 1.3 = 780, × 15 = 11700.
        /// The switch lets a null doWhat through, but doWhat.Equals below throws on it.
        /// </summary>
        public float CalculateCost(CharacterObject troops, string doWhat)
        {
            float cost = 0;
            float day = Campaign.Current.CampaignStartTime.ElapsedDaysUntilNow;
            float dayPunish = day - Clan.PlayerClan.Renown / 3f;
            // Elapsed days minus a third of clan renown, held between 4 and 15. Day 30 with renown
            // 45 gives 15; day 10 with renown 90 gives −20, raised to 4.
            dayPunish = MathF.Clamp(dayPunish, 4, 15);
            //Skill Punish
            int skillLevel = 0;
            switch (doWhat)
            {
                case "Bride":
                    // Integer division, so Roguery below 200 gives 0 or 1 and leaves the price
                    // undivided later, while 250 gives 2 and halves it. MainHero is Hero.MainHero,
                    // brought in by the using static directive.
                    skillLevel = MainHero.GetSkillValue(DefaultSkills.Roguery) / 100;
                    break;
            }
            //convention Punish
            int convention = MainHero.GetAttributeValue(CharacterAttributesEnum.Social) / 5;
            // Social is integer-divided by 5, so values under 5 give 0, which the guard treats as
            // 1.
            cost = troops.GetPower() * 300 / (convention <= 0 ? 1 : convention);
            //Culture Punish
            cost *= troops.Culture == MainHero.Culture ? 0.8f : 1.3f;
            cost *= dayPunish;
            cost /= skillLevel <= 1 ? 1 : skillLevel;
            // Only the first matching trait counts, checked in the order Generosity,
            // Authoritarian, Thug, so a generous thug still gets the discount. Every hero then
            // costs ten times more.
            if (troops.IsHero)
            {
                if (troops.HeroObject.GetTraitLevel(DefaultTraits.Generosity) > 0)
                {
                    cost /= 1.5f;
                }
                else if (troops.HeroObject.GetTraitLevel(DefaultTraits.Authoritarian) > 0)
                {
                    cost *= 1.2f;
                }
                else if (troops.HeroObject.GetTraitLevel(DefaultTraits.Thug) > 0)
                {
                    cost *= 1.5f;
                }
                cost *= 10;
            }

            if (cost <= 0)
            {
                cost = troops.GetPower() * 100 * day;
            }

            // Recruiting discards every earlier step, hero multipliers and fallback included, and
            // uses 2500 × power, reduced by a tenth per clan tier.
            if (doWhat.Equals("Recuit"))
            {
                cost = 2500 * troops.GetPower();
                float punishRate = Clan.PlayerClan.Tier / 10f;
                cost *= (1 - punishRate);
                if (ConfigManager.Instance.Config.BuyTroopsRate >= 0)
                {
                    cost *= ConfigManager.Instance.Config.BuyTroopsRate;
                }  
                else
                {
                    cost = 0;
                }
            }

            return cost;
        }

        /// <summary>
        /// Returns false both when the weapon kind maps to no item and when it maps to an item with
        /// another StringId; the comparison is exact and case-sensitive.
        /// </summary>
        public bool IsUsingNewWeapon(int weaponKind, string id)
        {
            ItemObject item = ItemObject.GetItemFromWeaponKind(weaponKind);
            if (item != null)
            {
                if (item.StringId.Equals(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the relation to the absolute value relation rather than adding it: the delta is the
        /// target minus the ceiling of the current relation. Targets above 100 are cut to 100, and
        /// the stored result is clamped to −100..100. When the current ceiling is negative or
        /// exactly 99, the stored change gets 2 extra, but the event does not. A target of 50 from
        /// −10 stores a delta of 62, while OnHeroRelationChanged receives 60 and the message shows
        /// 50.
        /// </summary>
        private void ChangeRelation(int relation, Hero hero)
        {
            if (relation > 100)
            {
                relation = 100;
            }
            bool isNeg = false;
            int relationToAdd = relation - MathF.Ceiling(hero.GetRelationWithPlayer());
            if (MathF.Ceiling(hero.GetRelationWithPlayer()) < 0 || MathF.Ceiling(hero.GetRelationWithPlayer()) == 99)
            {
                relationToAdd += 2;
                isNeg = true;
            }
            object[] parm = new object[] { MainHero, hero, relationToAdd, true };
            Hero effectiveHero;
            Hero effectiveOther;
            // The new value is written between the heroes the diplomacy model selects as
            // effective, which need not be MainHero and hero themselves. It is based on their
            // relation rather than GetRelationWithPlayer.
            Campaign.Current.Models.DiplomacyModel.GetHeroesForEffectiveRelation(MainHero, hero, out effectiveHero, out effectiveOther);
            int relationOfhero = CharacterRelationManager.GetHeroRelation(effectiveHero, effectiveOther) + relationToAdd;
            relationOfhero = MBMath.ClampInt(relationOfhero, -100, 100);
            effectiveHero.SetPersonalRelation(effectiveOther, relationOfhero);
            if (isNeg)
            {
                parm[2] = ((int)parm[2] - 2);
            }
            // Raised through reflection after SetPersonalRelation, so handlers see the new value;
            // the arguments are MainHero, the hero, the delta and true.
            LogicArms.InvokeNonPublicMethod(CampaignEventDispatcher.Instance, "OnHeroRelationChanged", parm);
            MBTextManager.SetTextVariable("AD_RELATION_MAN_NAME", hero.Name);
            MBTextManager.SetTextVariable("AD_RELATION", relation);
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strAddRelationInfo}Change Relation with {AD_RELATION_MAN_NAME} to {AD_RELATION}").ToString()));
        }

        public void ArmDealerChangeRelation(int relation)
        {
            ChangeRelation(relation, Hero.OneToOneConversationHero);
        }

        public void ArmDealerChangeRelation(int relation, Hero hero)
        {
            ChangeRelation(relation, hero);
        }

        public bool IsConversationPlayerCompanion()
        {
            // Also counts the player's spouse; throws if no conversation hero is set.
            if (Hero.OneToOneConversationHero.IsPlayerCompanion || Hero.OneToOneConversationHero == MainHero.Spouse)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first bandit clan whose StringId is exactly ad_bandit_blackflag, or null
        /// when none matches.
        /// </summary>
        public Clan GetBlackFlagClan()
        {
            Clan blackFlagClan = null;
            foreach (Clan clan in Clan.BanditFactions)
            {
                if (clan.StringId.Equals("ad_bandit_blackflag")){
                    blackFlagClan = clan;
                    break;
                }
            }
            return blackFlagClan;
        }

        /// <summary>
        /// Each eligible bandit faction other than the current one overwrites selectedFaction, and
        /// after each the loop stops with about even odds. The pick is therefore not uniform: with
        /// three eligible factions they win about 1/2, 1/4 and 1/4. With none eligible,
        /// selectedFaction is left unchanged.
        /// </summary>
        public static void SpawnOtherBandit(ref Clan selectedFaction)
        {
            foreach (Clan item in Clan.BanditFactions)
            {
                if (item.IsBanditFaction && !item.IsMinorFaction && item != selectedFaction)
                {
                    selectedFaction = item;
                    if (MBRandom.RandomInt(1, 100) < 50)
                    {
                        break;
                    }
                }
            }
        }
        

        /// <summary>
        /// Prefers the inner exception's message and prefixes extra. The text goes through
        /// TextObject, so braces in it are read as text markup, and it is shown in red.
        /// </summary>
        public void ShowException(Exception ex, string extra)
        {
            String mess = String.Empty;
            if (ex.InnerException != null){
                mess = ex.InnerException.Message;
            }
            else{
                mess = ex.Message;
            }
            InformationManager.DisplayMessage(new InformationMessage(new TextObject(extra + mess).ToString(), Colors.Red));
        }

        /// <summary>
        /// A null hero only shows a message. A wanderer without a party is met directly, with no
        /// encounter and a null party in the conversation data. Otherwise the party to meet is
        /// chosen in order: the hero's own, his settlement's, the player's current settlement's,
        /// then the first settlement that has a party. The encounter is then forced past its
        /// opening stages before the conversation mission opens.
        /// </summary>
        public void StartMeeting(Hero hero)
        {

            if(hero == null)
            {
                ADInfo.Display("{=strBirdDie}", "");
                return;
            }

            PartyBase encounteredParty = hero.PartyBelongedTo?.Party;
            Hero mainHero = MainHero;
            PartyBase mainParty = mainHero.PartyBelongedTo?.Party;
            if (!hero.IsWanderer || encounteredParty != null)
            {
                if (encounteredParty == null && hero.CurrentSettlement != null)
                {
                    // A lord sitting in a settlement with no party moves the player's party into
                    // that settlement, whose party he is met with. This needs the player to have
                    // a party.
                    mainHero.PartyBelongedTo.CurrentSettlement = hero.CurrentSettlement;
                    encounteredParty = hero.CurrentSettlement.Party;
                }
                if (encounteredParty == null && hero.CurrentSettlement == null && mainHero.CurrentSettlement != null)
                    encounteredParty = mainHero.CurrentSettlement.Party;
                    
                PlayerEncounter.Start();
                // Also reached when the party found is led by the player; the first settlement
                // with a party then stands in.
                if(encounteredParty == null || encounteredParty.LeaderHero == Hero.MainHero)
                {
                    foreach(Settlement settlement in Settlement.All)
                    {
                        if(settlement.Party != null)
                        {
                            encounteredParty = settlement.Party;
                            break;
                        }    
                    }
                }

                PlayerEncounter.Current.SetupFields(mainParty, encounteredParty);
                Campaign.Current.CurrentConversationContext = ConversationContext.PartyEncounter;
                // These private fields are set by name through AccessTools, marking the encounter
                // as begun, handled and past its meeting. AccessTools.Field gives null for a name
                // PlayerEncounter lacks, and SetValue then throws.
                AccessTools.Field(typeof(PlayerEncounter), "_mapEventState").SetValue(PlayerEncounter.Current, PlayerEncounterState.Begin);
                AccessTools.Field(typeof(PlayerEncounter), "_stateHandled").SetValue(PlayerEncounter.Current, true);
                AccessTools.Field(typeof(PlayerEncounter), "_meetingDone").SetValue(PlayerEncounter.Current, true);
            }

            ConversationCharacterData playerData = new ConversationCharacterData(CharacterObject.PlayerCharacter, mainParty, true, false, false, false);
            ConversationCharacterData heroData = new ConversationCharacterData(hero.CharacterObject, encounteredParty, true, false, false, false);
            CampaignMission.OpenConversationMission(playerData, heroData, "", "");
        }
    }
}
