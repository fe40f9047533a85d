/*
 * Holds the mod's shared state behind Instance, together with cached reflection helpers, plan
 * registration, cost and relation calculations, and a way to open a conversation with a hero. The
 * constructor sets Instance, so the last LogicArms built is the one other classes read. It must
 * exist before plans such as PreventBetray are constructed, since they add themselves to Plans
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArmsDealer.Configs;
using ArmsDealer.Diplomacy;
using ArmsDealer.Interfaces;
using ArmsDealer.Plans;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
namespace ArmsDealer.Utils;

internal class LogicArms
{
    public Hero ZhangSanHero;

    public Hero YuenvHero;

    public CharacterObject Character;

    public CampaignTime TimeToPersuade;

    public bool HasKillPlan;

    public bool HasZhangSan;

    public bool HasYuenv;

    public bool HasModifyDamage;

    public bool IsImmuneDamage;

    public bool IsAtWarWithBlackFlag;

    public bool InitBlackFlag;

    /// <summary>
    /// When true, betrayal is allowed and ClanInfluenceModel adds no penalty; the PreventBetray
    /// dialog flips it.
    /// </summary>
    public bool AllowBetray = true;

    /// <summary>
    /// Item string IDs that InitializeWeapons turns into Weapons; an ID with no matching item is
    /// simply not added.
    /// </summary>
    public List<string> WeaponIds { get; } = new List<string>
    {
        "crossbow_zhuge",
        "crossbow_zhuge_jian",
        "ad_zhuge_bug",
        "ad_ruanjia",
        "ad_yanyue",
        "ad_tulong",
        "ad_chengying",
        "ad_boom",
        "ad_whitehorse",
        "ad_liangyin",
        "ad_luori_bow",
        "ad_luori_arrow",
        "ad_pishan_axe",
        "ad_blackhorse",
        "ad_horce_armor",
        "ad_horce_armor_1",
        "ad_ruanjia_new",
        "ad_steel_round_shield",
        "ad_zimu_knife",
        "ad_zhuri_javelin",
        "ad_feijian",
        "ad_death_falx",
        "tor_long_falx"
    };

    public List<ItemObject> Weapons { get; } = new List<ItemObject>();

    public List<MapEvent> MapEvents { get; } = new List<TaleWorlds.CampaignSystem.MapEvents.MapEvent>();

    public List<CharacterObject> Characters { get; } = new List<CharacterObject>();

    public List<IDiplomacy> Diplomacies { get; } = new List<IDiplomacy>();

    public List<IMilitary> Militaries { get; } = new List<IMilitary>();

    public int BattleState = -1;

    public int NormalState = -1;

    public int ArrowIndex = -1;

    public int PlayerClanTier = -1;

    public int DuelCooldown = 7 * 24;

    public int BuyFoodCooldown = 148;

    public float BloodResume = 0.2f;

    public List<TaleWorlds.CampaignSystem.CampaignTime> BlackFlagSpawnTime = new List<TaleWorlds.CampaignSystem.CampaignTime>();

    /// <summary>
    /// Plans add themselves here from their constructors, as PreventBetray does.
    /// </summary>
    public List<IPlan> Plans { get; } = new List<IPlan>();

    public static LogicArms Instance { get; private set; }

    public LogicArms()
    {
        Instance = this;
    }

    /// <summary>
    /// Throws for a null instance or a null or empty name. A method that cannot be found is
    /// silently skipped, and nothing runs.
    /// </summary>
    public static void InvokeNonPublicMethod(object instance, string methodName, object[] parameters)
    {
        if (instance == null || string.IsNullOrEmpty(methodName))
        {
            throw new ArgumentNullException(instance == null ? "instance" : "methodName");
        }

        var method = GetCachedMethod(instance.GetType(), methodName);

        method?.Invoke(instance, parameters);
    }

    /// <summary>
    /// Unlike InvokeNonPublicMethod, a missing method throws here. An exception raised inside the
    /// target is unwrapped from TargetInvocationException, so callers can catch its own type.
    /// </summary>
    public static object InvokeNonPublicMethodWithReturn(object instance, string methodName, object[] parameters)
    {
        if (instance == null || string.IsNullOrEmpty(methodName))
        {
            throw new ArgumentNullException(instance == null ? "instance" : "methodName");
        }

        var type = instance.GetType();
        var method = GetCachedMethod(type, methodName);

        if (method == null)
        {
            throw new InvalidOperationException($"Method {methodName} not found.");
        }

        try
        {
            return method.Invoke(instance, parameters);
        }
        catch (TargetInvocationException ex)
        {
            throw ex.InnerException ?? ex;
        }
    }

    /// <summary>
    /// Per-type caches keyed by member name. A failed lookup is stored as null, so it is not
    /// repeated.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

    private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _propertyCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

    private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> _fieldCache = new Dictionary<Type, Dictionary<string, FieldInfo>>();

    /// <summary>
    /// Searches non-public instance methods on the runtime type and then on its direct base type
    /// only. The name must identify a single method, because Type.GetMethod throws on ambiguous
    /// overloads.
    /// </summary>
    private static MethodInfo GetCachedMethod(Type type, string methodName)
    {
        if (!_methodCache.TryGetValue(type, out var typeCache))
        {
            typeCache = new Dictionary<string, MethodInfo>();
            _methodCache[type] = typeCache;
        }

        if (!typeCache.TryGetValue(methodName, out var method))
        {
            method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic) ??
                     type.BaseType?.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            typeCache[methodName] = method;
        }

        return method;
    }

    /// <summary>
    /// The instance must not be null. Public properties are found too, and the return value is read
    /// back from the property after the write.
    /// </summary>
    public static object SetNonPublicProperty(object instance, string propertyName, object value)
    {
        var propertyInfo = GetCachedProperty(instance.GetType(), propertyName);
        if (propertyInfo == null || !propertyInfo.CanWrite)
        {
            throw new InvalidOperationException($"Property {propertyName} not found or is read-only.");
        }

        propertyInfo.SetValue(instance, value);

        return propertyInfo.GetValue(instance);
    }

    public static object GetNonPublicProperty(object instance, string propertyName)
    {
        var propertyInfo = GetCachedProperty(instance.GetType(), propertyName);
        if (propertyInfo == null)
        {
            throw new InvalidOperationException($"Property {propertyName} not found.");
        }
        return propertyInfo.GetValue(instance);
    }

    private static PropertyInfo GetCachedProperty(Type type, string propertyName)
    {
        if (!_propertyCache.TryGetValue(type, out var typeCache))
        {
            typeCache = new Dictionary<string, PropertyInfo>();
            _propertyCache[type] = typeCache;
        }

        if (!typeCache.TryGetValue(propertyName, out var property))
        {
            property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ??
                       type.BaseType?.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            typeCache[propertyName] = property;
        }

        return property;
    }

    /// <summary>
    /// Non-public static fields are found as well, and for those FieldInfo.GetValue ignores the
    /// instance.
    /// </summary>
    public static object GetNonPublicField(object instance, string fieldName)
    {
        var fieldInfo = GetCachedField(instance.GetType(), fieldName);
        if (fieldInfo == null)
        {
            throw new InvalidOperationException($"Field {fieldName} not found.");
        }

        return fieldInfo.GetValue(instance);
    }

    public static object SetNonPublicField(object instance, string fieldName, object value)
    {
        var fieldInfo = GetCachedField(instance.GetType(), fieldName);
        if (fieldInfo == null)
        {
            throw new InvalidOperationException($"Field {fieldName} not found.");
        }
        fieldInfo.SetValue(instance, value);
        return fieldInfo.GetValue(instance);
    }

    /// <summary>
    /// Covers static and instance non-public fields, but not public ones, on the type and its
    /// direct base type.
    /// </summary>
    private static FieldInfo GetCachedField(Type type, string fieldName)
    {
        if (!_fieldCache.TryGetValue(type, out var typeCache))
        {
            typeCache = new Dictionary<string, FieldInfo>();
            _fieldCache[type] = typeCache;
        }

        if (!typeCache.TryGetValue(fieldName, out var field))
        {
            field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static) ??
                    type.BaseType?.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static);
            typeCache[fieldName] = field;
        }

        return field;
    }

    /// <summary>
    /// Each plan object is created only for its constructor side effects; PreventBetray, for one,
    /// adds itself to Plans, so Instance must already be set.
    /// </summary>
    public void RegisterPlans()
    {
        new BetrayLord();
        new PersudeWar();
        new AdoptChild();
        new PreventBetray();
        new KillLeader();
    }

    /// <summary>
    /// Does nothing without a running game. Otherwise the list is cleared first, so repeated calls
    /// add no duplicates.
    /// </summary>
    public void InitializeWeapons()
    {
        if (Game.Current == null)
        {
            return;
        }

        Weapons.Clear();
        foreach (ItemObject item in TaleWorlds.CampaignSystem.Extensions.Items.All)
        {
            if (WeaponIds.Contains(item.StringId))
            {
                Weapons.Add(item);
            }
        }
    }

    /// <summary>
    /// Scales troop power down by the main hero's Social attribute and up by campaign progress.
    /// Example: power 1 and Social 5 give 300, a shared culture gives 240, and a day factor of 15
    /// gives 3600. For any action but Bride the divisor is 1, so the result is 3600. A null troop
    /// costs 0.
    /// </summary>
    public float CalculateCost(CharacterObject troop, string action)
    {
        if (troop == null)
        {
            return 0;
        }

        float elapsedDaysUntilNow = Campaign.Current.Models.CampaignTimeModel.CampaignStartTime.ElapsedDaysUntilNow;
        // Days since the campaign started, minus a third of renown, kept between 4 and 15. For
        // example, 30 days and 30 renown give 30 - 10 = 20, clamped to 15.
        float num = TaleWorlds.TwoDimension.Mathf.Clamp(elapsedDaysUntilNow - Clan.PlayerClan.Renown / 3f, 4, 15);

        // Roguery lowers the cost only for Bride. Because of integer division it takes effect from
        // 200 skill, since Math.Max below turns 0 or 1 into a divisor of 1.
        int skillValue = action == "Bride" ? Hero.MainHero.GetSkillValue(DefaultSkills.Roguery) / 100 : 0;
        int attributeValue = Hero.MainHero.GetAttributeValue(DefaultCharacterAttributes.Social) / 5;
        float num2 = troop.GetPower() * 300 / Math.Max(attributeValue, 1);

        num2 *= troop.Culture == Hero.MainHero.Culture ? 0.8f : 1.3f;
        num2 *= num;
        num2 /= Math.Max(skillValue, 1);

        // For heroes, only the first matching trait applies, checked in the order Generosity,
        // Authoritarian, Thug. The result is then multiplied by 10.
        if (troop.IsHero)
        {
            Hero heroObject = troop.HeroObject;
            if (heroObject.GetTraitLevel(DefaultTraits.Generosity) > 0)
            {
                num2 /= 1.5f;
            }
            else if (heroObject.GetTraitLevel(DefaultTraits.Authoritarian) > 0)
            {
                num2 *= 1.2f;
            }
            else if (heroObject.GetTraitLevel(DefaultTraits.Thug) > 0)
            {
                num2 *= 1.5f;
            }

            num2 *= 10;
        }

        // Fallback for a non-positive result: power times 100 for each elapsed campaign day.
        if (num2 <= 0)
        {
            num2 = troop.GetPower() * 100 * elapsedDaysUntilNow;
        }

        // Recruit replaces everything above with 2500 * power * (1 - tier / 10), times the
        // configured rate, where a negative rate counts as 0. Power 2 at tier 3 gives 2500 * 2 *
        // 0.7 = 3500 before the rate.
        if (action == "Recruit")
        {
            num2 = 2500 * troop.GetPower() * (1 - Clan.PlayerClan.Tier / 10f);
            num2 *= ConfigManager.Instance.Config.BuyTroopsRate >= 0 ? ConfigManager.Instance.Config.BuyTroopsRate : 0;
        }

        return num2;
    }

    /// <summary>
    /// Moves the main hero's relation with hero toward the target: the change is target minus
    /// current, so a target of 50 from 20 gives +30. The target is capped at 100 but has no floor.
    /// The change lands on the pair the diplomacy model picks, clamped to -100..100.
    /// </summary>
    private void ChangeRelation(int relation, Hero hero)
    {
        if (hero == null)
        {
            return;
        }

        relation = Math.Min(relation, 100);
        var heroRelationWithPlayer = (int)Math.Ceiling(hero.GetRelationWithPlayer());

        var relationChange = relation - heroRelationWithPlayer;
        // A current relation that is negative or exactly 99 gets two extra points, so moving from
        // -10 toward 50 gives +62.
        if (heroRelationWithPlayer < 0 || heroRelationWithPlayer == 99)
        {
            relationChange += 2;
        }

        Campaign.Current.Models.DiplomacyModel.GetHeroesForEffectiveRelation(Hero.MainHero, hero, out Hero hero1, out Hero hero2);
        var resultRelation = MBMath.ClampInt(CharacterRelationManager.GetHeroRelation(hero1, hero2) + relationChange, -100, 100);
        hero1.SetPersonalRelation(hero2, resultRelation);
        CampaignEventDispatcher.Instance.OnHeroRelationChanged(hero1, hero2, relationChange, true,
            ChangeRelationAction.ChangeRelationDetail.Default, Hero.MainHero, hero);

        // The message reports the requested target, not the clamped value that was stored.
        MBTextManager.SetTextVariable("AD_RELATION_MAN_NAME", hero.Name);
        MBTextManager.SetTextVariable("AD_RELATION", relation);
        InformationManager.DisplayMessage(new InformationMessage(
            new TextObject("{=strAddRelationInfo}Change Relation with {AD_RELATION_MAN_NAME} to {AD_RELATION}").ToString()));
    }

    /// <summary>
    /// Uses the hero of the current one-to-one conversation; if there is none, nothing happens.
    /// </summary>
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
        var hero = Hero.OneToOneConversationHero;

        return hero != null && (hero.IsPlayerCompanion
                            || hero == Hero.MainHero.Spouse);
    }

    /// <summary>
    /// Prefers the inner exception's message, so errors wrapped by reflection calls show their
    /// cause.
    /// </summary>
    public void ShowException(Exception ex, string extra)
    {
        var exMessage = ex?.InnerException?.Message ?? ex?.Message ?? "Unknown error";
        InformationManager.DisplayMessage(new InformationMessage(
            new TextObject(extra + exMessage).ToString(), Colors.Red));
    }

    /// <summary>
    /// Opens a conversation with hero by building a PlayerEncounter directly. A null hero shows a
    /// message, and a wanderer with no party returns without one.
    /// </summary>
    public void StartMeeting(Hero hero)
    {
        Hero mainHero = Hero.MainHero;
        if (hero == null)
        {
            ADInfo.Display("{=strBirdDie}");
            return;
        }

        PartyBase meInParty = mainHero.PartyBelongedTo?.Party;
        PartyBase heroInParty = hero.PartyBelongedTo?.Party;
        if (hero.IsWanderer && heroInParty == null)
        {
            return;
        }

        // The other side of the encounter is the hero's party. Failing that, it is the hero's
        // settlement, and the main party's CurrentSettlement is moved there. Failing both, it is
        // the main hero's settlement.
        PartyBase party = heroInParty;
        if (heroInParty == null)
        {
            if (hero.CurrentSettlement != null)
            {
                Hero.MainHero.PartyBelongedTo.CurrentSettlement = hero.CurrentSettlement;
                party = hero.CurrentSettlement.Party;
            }
            else if (Hero.MainHero.CurrentSettlement != null)
            {
                party = Hero.MainHero.CurrentSettlement.Party;
            }
        }

        PlayerEncounter.Start();
        // Falls back to the first settlement that has a party when no side was found or the chosen
        // party is led by the main hero.
        if (party == null || party.LeaderHero == Hero.MainHero)
        {
            party = Settlement.All.FirstOrDefault(s => s.Party != null)?.Party;
        }

        PlayerEncounter.Current.SetupFields(meInParty, party);
        Campaign.Current.CurrentConversationContext = (ConversationContext)3;
        // These PlayerEncounter fields are private, so they are written through AccessTools. This
        // marks the encounter as begun, its state handled and its meeting done before the
        // conversation mission opens.
        AccessTools.Field(typeof(PlayerEncounter), "_mapEventState").SetValue(PlayerEncounter.Current, PlayerEncounterState.Begin);
        AccessTools.Field(typeof(PlayerEncounter), "_stateHandled").SetValue(PlayerEncounter.Current, true);
        AccessTools.Field(typeof(PlayerEncounter), "_meetingDone").SetValue(PlayerEncounter.Current, true);
        var heroData = new ConversationCharacterData(CharacterObject.PlayerCharacter, meInParty, true);
        var agentData = new ConversationCharacterData(hero.CharacterObject, party, true);
        CampaignMission.OpenConversationMission(heroData, agentData);
    }
}
