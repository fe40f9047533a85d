/*
 * Restyles steppe hideouts, removes listed custom troops from winners' prison rosters, and feeds
 * encounter and companion data to mission-side state, reacting to four campaign events. When the
 * player attacks and defeats a villager or caravan party, it offers a talk with the ZhangSanId
 * companion. This happens only while that companion is in the clan, free, and below story stage 6.
 * The talk reason it sets is kept on AdWandererBehavior, and the opposing leader and the two
 * companions are written to LogicArms.Instance. SyncData is empty, so nothing here is saved with
 * the campaign.
 */
using ArmsDealer.HookPatch;
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.Behaviors;

internal class CampaignBehavior : CampaignBehaviorBase
{
    /// <summary>
    /// StringIds looked up among the main hero's clan companions, both after battles and at each
    /// mission start.
    /// </summary>
    private const string ZhangSanId = "lord_ad_npc_zhangsan";
    private const string YuenvId = "lord_ad_npc_yuenv";

    public override void RegisterEvents()
    {
        // The listeners are non-serialized, so RegisterEvents must run again on every load to hook
        // them.
        CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        CampaignEvents.OnMissionStartedEvent.AddNonSerializedListener(this, FindBattle);
        CampaignEvents.GameMenuOptionSelectedEvent.AddNonSerializedListener(this, GetEnemyInformation);
        CampaignEvents.MapEventEnded.AddNonSerializedListener(this, HandleMapEventEnded);
    }

    private static void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
    {
        // If this culture object is not defined, the method returns and no hideout is renamed or
        // restyled.
        var ad_bandit_blackflag = Game.Current?.ObjectManager.GetObject<CultureObject>("ad_bandit_blackflag");
        if (ad_bandit_blackflag == null)
        {
            return;
        }

        var text = new TextObject("{=adPlaceBlackFlag}Black Flag Hideout");
        // Tries ids hideout_steppe_1 through hideout_steppe_10; missing ids or settlements that
        // are not hideouts are skipped.
        for (var index = 1; index <= 10; index++)
        {
            var settlement = Settlement.Find($"hideout_steppe_{index}");
            if (settlement != null && settlement.IsHideout)
            {
                settlement.Culture = ad_bandit_blackflag;
                // Each party gets its own copy of the name text rather than sharing one object.
                settlement.Party.SetCustomName(text.CopyTextObject());
            }
        }
    }

    private void HandleMapEventEnded(MapEvent mapEvent)
    {
        if (mapEvent == null)
        {
            ADInfo.Display("Error: MapEvent is null in HandleMapEventEnded");
            return;
        }

        // Prisoner cleanup runs for any decided map event, before the player-victory check, so it
        // also covers battles the player was not in.
        if (mapEvent.HasWinner && mapEvent.Winner != null)
        {
            RemoveCustomTroopsFromPrisonRoster(mapEvent.Winner);
        }

        if (!IsPlayerVictorious(mapEvent))
        {
            return;
        }

        // The defeated party is read from the defender side because IsPlayerVictorious requires
        // the player to lead the attackers.
        var mobileParty = mapEvent.DefenderSide?.LeaderParty?.MobileParty;
        if (mobileParty == null)
        {
            return;
        }

        var hero = Hero.MainHero.Clan.Companions.FirstOrDefault(h => h.StringId == ZhangSanId);
        if (hero == null || hero.IsPrisoner)
        {
            return;
        }

        var behavior = Campaign.Current.CampaignBehaviorManager.GetBehavior<AdWandererBehavior>();
        if (behavior.StoryStageZhangSan >= 6)
        {
            return;
        }

        // Villager with no peasant conversation yet gives reason 2. A caravan with no caravan
        // conversation gives reason 3. Anything else returns with no inquiry. For example, a
        // beaten caravan with HasConversationCaravan false fails the first test, passes neither
        // return condition, and sets reason 3.
        if (!behavior.HasConversationPeasant && mobileParty.IsVillager)
        {
            behavior.TalkReasonZhangSan = 2;
        }
        else if (behavior.HasConversationCaravan || !mobileParty.IsCaravan)
        {
            return;
        }
        else
        {
            behavior.TalkReasonZhangSan = 3;
        }

        ShowZhangSanInquiry(hero);
    }

    private void RemoveCustomTroopsFromPrisonRoster(MapEventSide winnerSide)
    {
        foreach (MapEventParty party in winnerSide.Parties)
        {
            TroopRoster prisonRoster = party.Party.PrisonRoster;
            // FirstOrDefault on the roster returns a default element with a null Character when
            // nothing matches, which the next check relies on. Only the first matching troop type
            // per party is found.
            TroopRosterElement troopRosterElement =
                prisonRoster.GetTroopRoster().FirstOrDefault(t =>
                    MainTroopBehavior.AD_DIY_TROOP_ID.Contains(t.Character?.StringId));
            if (troopRosterElement.Character != null) //Check if it is ad_diy_troops
            {
                // Passing the full count removes the whole stack of that troop type.
                prisonRoster.RemoveTroop(troopRosterElement.Character,
                    prisonRoster.GetTroopCount(troopRosterElement.Character));
            }
        }
    }

    private bool IsPlayerVictorious(MapEvent mapEvent)
    {
        // The player's main party must be the attackers' leader party, so wins as a defender or as
        // a non-leading ally return false.
        return mapEvent.IsPlayerMapEvent && PartyBase.MainParty != null && mapEvent.HasWinner &&
               PartyBase.MainParty.Side == mapEvent.WinningSide &&
               PartyBase.MainParty == mapEvent.AttackerSide.LeaderParty;
    }

    private void ShowZhangSanInquiry(Hero zhangSan)
    {
        MBTextManager.SetTextVariable("AD_COMPANION_NAME", zhangSan.Name);
        var titleText = new TextObject("{=adInquiryCompanionSuggestion}Companion's Opinion").ToString();
        var text = new TextObject(
            "{=adInquiryTextCompanionSuggestion}{AD_COMPANION_NAME} has something to discuss with you. Would you like to meet him?").ToString();
        // Accepting calls AfterRaiding.MeetZhangsan; declining has no callback.
        InformationManager.ShowInquiry(
            new InquiryData(titleText, text, true, true,
                new TextObject("{=adInquiryGoSee}Go Meet").ToString(),
                new TextObject("{=adInquiryNoSee}Decline").ToString(), AfterRaiding.MeetZhangsan, null), true);
    }

    private void GetEnemyInformation(GameMenu gameMenu, GameMenuOption gameMenuOption)
    {
        if (PlayerEncounter.Current == null || PlayerEncounter.Battle == null)
        {
            return;
        }

        // Picks the side opposite the player.
        var mapEventSide =
            PlayerEncounter.Current.PlayerSide == BattleSideEnum.Attacker
                ? PlayerEncounter.Battle.DefenderSide
                : PlayerEncounter.Battle.AttackerSide;
        if (mapEventSide?.LeaderParty?.LeaderHero != null)
        {
            // Overwritten each time a menu option is chosen during an encounter; left unchanged
            // when the opposing leader party has no hero.
            LogicArms.Instance.Character = mapEventSide.LeaderParty.LeaderHero.CharacterObject;
        }
    }

    public override void SyncData(IDataStore dataStore)
    {
    }

    private void FindBattle(IMission mission)
    {
        Hero hero = Hero.MainHero.Clan.Companions.FirstOrDefault(h => h.StringId == ZhangSanId);
        Hero hero2 = Hero.MainHero.Clan.Companions.FirstOrDefault(h => h.StringId == YuenvId);
        if (hero != null)
        {
            // These flags are only ever set to true here, never cleared.
            LogicArms.Instance.HasZhangSan = true;
            LogicArms.Instance.ZhangSanHero = hero;
        }

        if (hero2 != null)
        {
            LogicArms.Instance.HasYuenv = true;
            LogicArms.Instance.YuenvHero = hero2;
        }

        if (Mission.Current?.Scene != null)
        {
            // Each mission behavior is added only once per mission and only when the mission has a
            // scene.
            if (Mission.Current.GetMissionBehavior<CampaignMissionMissionLogic>() == null)
            {
                Mission.Current.AddMissionBehavior(new CampaignMissionMissionLogic());
            }

            if (Mission.Current.GetMissionBehavior<FeiDaoMissionMissionLogic>() == null)
            {
                Mission.Current.AddMissionBehavior(new FeiDaoMissionMissionLogic());
            }
        }
    }
}
