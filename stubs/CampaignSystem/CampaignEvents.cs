// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem.Election;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>The campaign's events; the stand-in game fires them as the game would.</summary>
    public static class CampaignEvents
    {
        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; private set; } = new MbEvent<CampaignGameStarter>();
        public static MbEvent OnNewGameCreatedEvent3 { get; private set; } = new MbEvent();
        public static MbEvent<float> TickEvent { get; private set; } = new MbEvent<float>();
        public static MbEvent HourlyTickEvent { get; private set; } = new MbEvent();
        public static MbEvent DailyTickEvent { get; private set; } = new MbEvent();
        public static MbEvent AfterDailyTickEvent { get; private set; } = new MbEvent();
        public static MbEvent WeeklyTickEvent { get; private set; } = new MbEvent();
        public static MbEvent<IMission> OnMissionStartedEvent { get; private set; } = new MbEvent<IMission>();
        public static MbEvent<GameMenuOption> GameMenuOptionSelectedEvent { get; private set; } = new MbEvent<GameMenuOption>();
        public static MbEvent<MapEvent> MapEventEnded { get; private set; } = new MbEvent<MapEvent>();
        public static MbEvent<CharacterObject> ConversationEnded { get; private set; } = new MbEvent<CharacterObject>();
        public static MbEvent<Hero> NewCompanionAdded { get; private set; } = new MbEvent<Hero>();
        public static MbEvent<IFaction, IFaction> WarDeclared { get; private set; } = new MbEvent<IFaction, IFaction>();
        public static MbEvent<Clan, Kingdom, Kingdom, bool, bool> ClanChangedKingdom { get; private set; } = new MbEvent<Clan, Kingdom, Kingdom, bool, bool>();
        public static MbEvent<Clan, Kingdom, Kingdom> MercenaryClanChangedKingdom { get; private set; } = new MbEvent<Clan, Kingdom, Kingdom>();
        public static MbEvent<KingdomDecision, DecisionOutcome, bool> KingdomDecisionConcluded { get; private set; } = new MbEvent<KingdomDecision, DecisionOutcome, bool>();
        public static MbEvent<PartyBase, PartyBase, object, bool> BattleStarted { get; private set; } = new MbEvent<PartyBase, PartyBase, object, bool>();
        public static MbEvent<Hero, Hero, int, bool> HeroRelationChanged { get; private set; } = new MbEvent<Hero, Hero, int, bool>();

        /// <summary>A new campaign starts with no listeners.</summary>
        public static void Reset()
        {
            OnSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
            OnNewGameCreatedEvent3 = new MbEvent();
            TickEvent = new MbEvent<float>();
            HourlyTickEvent = new MbEvent();
            DailyTickEvent = new MbEvent();
            AfterDailyTickEvent = new MbEvent();
            WeeklyTickEvent = new MbEvent();
            OnMissionStartedEvent = new MbEvent<IMission>();
            GameMenuOptionSelectedEvent = new MbEvent<GameMenuOption>();
            MapEventEnded = new MbEvent<MapEvent>();
            ConversationEnded = new MbEvent<CharacterObject>();
            NewCompanionAdded = new MbEvent<Hero>();
            WarDeclared = new MbEvent<IFaction, IFaction>();
            ClanChangedKingdom = new MbEvent<Clan, Kingdom, Kingdom, bool, bool>();
            MercenaryClanChangedKingdom = new MbEvent<Clan, Kingdom, Kingdom>();
            KingdomDecisionConcluded = new MbEvent<KingdomDecision, DecisionOutcome, bool>();
            BattleStarted = new MbEvent<PartyBase, PartyBase, object, bool>();
            HeroRelationChanged = new MbEvent<Hero, Hero, int, bool>();
        }
    }
}
