/*
 * Adds a Sword Saint Tournament entry to one settlement's arena menu and runs it as a duel
 * mission. At session launch the behavior registers three things: an arena option shown only in
 * town_ES3, a tournament menu with its text and a paid challenge option, and a way back to the
 * arena. Choosing the challenge first needs enough gold. It then charges the fee to the
 * settlement, returns to the arena menu and opens an arena-scene mission that includes
 * JianShengMissionLogic. The static IsSuccess flag is saved and loaded with the campaign through
 * SyncData.
 */
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using Helpers;
using SandBox;
using SandBox.Missions.MissionLogics;
using SandBox.Missions.MissionLogics.Arena;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Source.Missions;
using TaleWorlds.MountAndBlade.Source.Missions.Handlers;

namespace ArmsDealer.Behaviors
{
    /// <summary>
    /// Sword Nine
    /// </summary>
    internal class JianShengTournamentBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Entry fee in gold, used both by the entry check and by the charge; the menu texts state
        /// 1000 on their own, so changing this means updating those texts too.
        /// </summary>
        private const int EntryCost = 1000;
        /// <summary>
        /// String id of the only settlement whose arena menu shows the tournament option.
        /// </summary>
        private const string TargetSettlementId = "town_ES3";

        /// <summary>
        /// Static, so one value is shared by every instance of the behavior; SyncData saves and
        /// loads it under the key ADJianShengSuccess.
        /// </summary>
        public static bool IsSuccess = false;

        public JianShengTournamentBehavior()
        {
            // Each new behavior instance resets the shared flag, so it reads false until SyncData
            // loads a saved value.
            IsSuccess = false;
        }


        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            ArmsDealer.Utils.ADMenu menuResume = new ADMenu(campaignGameStarter);
            menuResume.AddConditionOption(
                "town_arena",
                "town_jiansheng_tournament",
                "{=addMenuGoToJianShengTournament}Visit the Sword Saint Tournament",
                GameMenuOption.LeaveType.Continue,
                (args) =>
                {
                    // The null-conditional keeps the option hidden, rather than throwing, when no
                    // settlement is current.
                    return Settlement.CurrentSettlement?.StringId == TargetSettlementId;
                },
                (menuCallbackArgs) =>
                {
                    GameMenu.SwitchToMenu("ad_menu_jiansheng_tournament");
                },
                0
            );
            // Menu ids tie these registrations together: the arena option switches to
            // ad_menu_jiansheng_tournament, and the text, the challenge option and the resume
            // option are all registered under that same id.
            menuResume.Add(
                "ad_menu_jiansheng_tournament",
                "{=adMenuTextJianShengTournament}The Sword Saint Tournament is hosted by the nameless swordsman Sword Nine. " +
                    "Pay 1000{GOLD_ICON} to participate in the challenge.{newline}" +
                    "Ranged weapons are prohibited, but there are no other restrictions.{newline}" +
                    "Defeat Sword Nine to win 10,000{GOLD_ICON}, and he may even teach you a secret technique.{newline}" +
                    "However, I advise you to give up, as no mortal can win."
            );
            menuResume.AddConditionOption(
                "ad_menu_jiansheng_tournament",
                "fight",
                "{=addMenuStartJianShengTournament}Start the Challenge (1000{GOLD_ICON})",
                GameMenuOption.LeaveType.HostileAction,
                this.CheckTournamentEntryCondition,
                StartTournament,
                -1
            );

            menuResume.AddResumeOption("ad_menu_jiansheng_tournament", "town_arena");
        }

        private bool CheckTournamentEntryCondition(MenuCallbackArgs args)
        {
            // Example: with 650 gold the check fails and AD_Extra_Cost becomes 1000 - 650 = 350,
            // which the tooltip shows as the amount still needed.
            bool requiredCondition = Hero.MainHero.Gold >= EntryCost;
            // Passed as the helper's shouldBeDisabled argument, so when gold falls short the
            // option is meant to stay listed but greyed out, with meg as its tooltip, rather than
            // being hidden.
            bool disabled = true;
            TextObject meg = new TextObject("{=strCannotPayMoney}You need {AD_Extra_Cost}{GOLD_ICON} more", null);
            if (!requiredCondition)
            {
                // Set only on a shortfall, because meg is shown only while the option is disabled.
                MBTextManager.SetTextVariable("AD_Extra_Cost", EntryCost - Hero.MainHero.Gold);
            }
            return MenuHelper.SetOptionProperties(
                args,
                requiredCondition,
                disabled,
                meg
            );

        }

        /// <summary>
        /// Runs only after CheckTournamentEntryCondition has enabled the option, so the fee is
        /// charged without checking gold again. Switching to town_arena before opening the mission
        /// makes the arena menu the active one when the mission closes.
        /// </summary>
        private void StartTournament(MenuCallbackArgs args)
        {
            // Pay the entry fee
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, EntryCost, false);

            // Switch back to the arena menu
            GameMenu.SwitchToMenu("town_arena");

            // Initiate the missions
            CreateTournamentMission();
        }


        public override void SyncData(IDataStore dataStore)
        {

            // A sync failure is shown on screen in red instead of propagating out of the save or
            // load.
            try
            {
                ADDataStore.SyncValue(dataStore, "ADJianShengSuccess", ref IsSuccess);
            }
            catch (Exception e)
            {
                InformationManager.DisplayMessage(new InformationMessage("Error syncing JianSheng Tournament data: " + e.Message, Colors.Red));

            }
        }

        private void CreateTournamentMission()
        {
            // Both objects are needed below to resolve the arena scene, so without them no mission
            // is opened.
            if (Settlement.CurrentSettlement == null || LocationComplex.Current == null)
            {
                InformationManager.DisplayMessage(new InformationMessage("Cannot start tournament: Invalid settlement or location", Colors.Red));
                return;
            }

            // Arena scenes vary with wall level. A town with wall level 3 loads its level-3 arena
            // scene, and a settlement that is not a town falls back to level 1.
            int wallLevel = ((!Settlement.CurrentSettlement.IsTown) ? 1 : Settlement.CurrentSettlement.Town.GetWallLevel());
            string sceneName = LocationComplex.Current.GetLocationWithId("arena").GetSceneName(wallLevel);
            {
                // Builds the behavior list for the new mission: JianShengMissionLogic is the mod's
                // own logic, and the rest are standard sandbox and arena components for options,
                // agent AI, agent state, victory and visual tracking.
                MissionState.OpenNew("ArenaDuelMission", SandBoxMissions.CreateSandBoxMissionInitializerRecord(sceneName, "", false), (Mission mission) => new MissionBehavior[]
                {
                    new MissionOptionsComponent(),
                    new JianShengMissionLogic(),
                    new MissionFacialAnimationHandler(),
                    new AgentVictoryLogic(),
                    new AgentHumanAILogic(),
                    new ArenaAgentStateDeciderLogic(),
                    new VisualTrackerMissionBehavior(),
                    new CampaignMissionComponent(),
                    new MissionAgentHandler()
                });
            }
        }
    }
}
