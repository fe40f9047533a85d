// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Party;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>The running campaign: its starter, menus, conversations and world.</summary>
    public class Campaign : GameType
    {
        public enum GameLoadingType
        {
            NewCampaign,
            SavedCampaign
        }

        public static Campaign Current { get; set; }

        /// <summary>Whether this campaign is a new one or a loaded save.</summary>
        public GameLoadingType CampaignGameLoadingType { get; }

        public CampaignObjectManager CampaignObjectManager { get; } = new CampaignObjectManager();

        public CampaignGameStarter CampaignGameStarter { get; }

        public GameMenuManager GameMenuManager { get; }

        public ConversationManager ConversationManager { get; }

        public GameModels Models { get; }

        public QuestManager QuestManager { get; } = new QuestManager();

        public CampaignTime CampaignStartTime { get; } = CampaignTime.Now;

        public CampaignBehaviorManager CampaignBehaviorManager { get; }

        /// <summary>The campaign's behaviour of this type (CampaignBehaviorManager.GetBehavior).</summary>
        public T GetCampaignBehavior<T>() where T : CampaignBehaviorBase => CampaignBehaviorManager.GetBehavior<T>();

        /// <summary>The encounter the player is in, if any (PlayerEncounter.Current).</summary>
        public PlayerEncounter PlayerEncounter { get; internal set; }

        public ConversationContext CurrentConversationContext { get; set; }

        /// <summary>Every kingdom and clan registered with the object manager.</summary>
        public IEnumerable<IFaction> Factions => MBObjectManager.Instance.GetObjectTypeList<Kingdom>().Cast<IFaction>()
            .Concat(MBObjectManager.Instance.GetObjectTypeList<Clan>());

        /// <summary>Every hero of the campaign (those registered with the object manager), as they are now.</summary>
        private readonly MBReadOnlyList<Hero> _heroes = new MBReadOnlyList<Hero>(() => Hero.All);

        /// <summary>A party is done with: its members and prisoners leave it.</summary>
        private void FinalizeParty(PartyBase party)
        {
            party.MemberRoster.Clear();
            party.PrisonRoster.Clear();
        }

        public Campaign(GameLoadingType gameLoadingType)
        {
            CampaignGameLoadingType = gameLoadingType;
            GameMenuManager = new GameMenuManager();
            ConversationManager = new ConversationManager();
            CampaignGameStarter = new CampaignGameStarter(GameMenuManager, ConversationManager);
            GameConversations.AddTo(CampaignGameStarter);
            GameMenus.SettlementMenus.AddTo(CampaignGameStarter);
            GameMenus.EncounterMenus.AddTo(CampaignGameStarter);
            // The game's default models; modules may replace them in the starter's list at game start.
            CampaignGameStarter.AddModel(new DefaultPartySpeedCalculatingModel());
            CampaignGameStarter.AddModel(new DefaultPartyMoraleModel());
            CampaignGameStarter.AddModel(new DefaultClanPoliticsModel());
            CampaignGameStarter.AddModel(new DefaultDiplomacyModel());
            CampaignGameStarter.AddModel(new DefaultCharacterDevelopmentModel());
            Models = new GameModels(CampaignGameStarter);
            CampaignBehaviorManager = new CampaignBehaviorManager(CampaignGameStarter);
            // The game's own behaviours, before the modules add theirs.
            CampaignGameStarter.AddBehavior(new SandBox.CampaignBehaviors.BarterBehaviors.DiplomaticBartersBehavior());
            CampaignGameStarter.AddBehavior(new SandBox.CampaignBehaviors.HideoutCampaignBehavior());
            CampaignGameStarter.AddBehavior(new SandBox.CampaignBehaviors.BanditSpawnCampaignBehavior());
        }
    }

    /// <summary>The campaign's objects, as they are now.</summary>
    public class CampaignObjectManager
    {
        /// <summary>The heroes registered with the object manager that are not dead.</summary>
        public MBReadOnlyList<Hero> AliveHeroes { get; } = new MBReadOnlyList<Hero>(() => Hero.All.Where(hero => hero.IsAlive).ToList());
    }

    /// <summary>The options the player chose for the campaign.</summary>
    public static class CampaignOptions
    {
        /// <summary>Ironman: the campaign keeps one save.</summary>
        public static bool IsIronmanMode { get; set; }
    }
}
