/*
 * Adds a paid, cooldown-limited solo challenge to the town arena menu and opens an arena duel
 * mission when the player pays. At session launch it adds a visit option to the arena menu that
 * opens a separate challenge menu, whose fight option checks the player's gold before
 * StartTournament runs. StartTournament records the start time, takes the fee, switches back to
 * the arena menu and builds the mission. The start time is the only state kept between calls: it
 * gates the visit option for LogicArms.Instance.DuelCooldown hours and is saved through SyncData.
 */
using System;
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using Helpers;
using SandBox;
using SandBox.Missions.MissionLogics;
using SandBox.Missions.MissionLogics.Arena;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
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
    internal class UndergroundTournamentBehavior : CampaignBehaviorBase
    {
        #region Constants
        private const string TownArenaMenuId = "town_arena";
        private const string UndergroundTournamentMenuId = "ad_menu_underground_tournament";
        private const string UndergroundTournamentOptionId = "town_underground_tournament";
        private const string FightOptionId = "fight";

        private const string VisitTournamentTextKey = "{=addMenuGoToBlackFlagTournament}Visit the Underground Tournament";
        private const string UndergroundMenuTextKey =
            "{=adMenuTextBlackFlagTournament}The Warrior Challenge is hosted by the descendants of the Black Flag who abandoned their restoration efforts. Pay 500{GOLD_ICON} to participate. {newline}Ranged weapons are prohibited, and you must face three stages alone. " +
            "Completing all stages grants 10000{GOLD_ICON}. {newline}It is said that some Black Flag warriors, eager for glory, may choose to follow a successful challenger. {newline}However, this is merely a legend, as no one has completed the challenge in a long time.";
        private const string StartTournamentTextKey = "{=addMenuStartBlackFlagTournament}Start the Challenge (500{GOLD_ICON})";
        private const string CooldownTextKey = "{=strRemainHours}Available after approximately {AD_Remain_hours} hours";
        private const string InsufficientGoldTextKey = "{=strCannotPayMoney}You still need {AD_Extra_Cost}{GOLD_ICON}";

        private const string ArenaLocationId = "arena";
        private const int TournamentCost = 500;
        /// <summary>
        /// Passed as the third argument to YongShiMissionLogic when the mission's behaviors are
        /// built.
        /// </summary>
        private const float YongShiHealth = 150f;
        #endregion
        /// <summary>
        /// Time of the last paid start, set in StartTournament and persisted in SyncData; the
        /// cooldown check only applies once this time is in the past.
        /// </summary>
        private CampaignTime _duelTime;

        public override void RegisterEvents()
        {
            // The listener is not serialized, so it is registered again on every load, and the
            // menus are rebuilt each session.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        private void OnSessionLaunched(CampaignGameStarter starter)
        {
            ADMenu menu = new ADMenu(starter);
            // The visit option opens the challenge menu directly; whether it is enabled is decided
            // each time by TournamentCondition.
            menu.AddConditionOption(TownArenaMenuId, UndergroundTournamentOptionId,
                new TextObject(VisitTournamentTextKey).ToString(),
                GameMenuOption.LeaveType.Continue, TournamentCondition,
                _ => { GameMenu.SwitchToMenu(UndergroundTournamentMenuId); }, 0);

            menu.Add(UndergroundTournamentMenuId, UndergroundMenuTextKey);
            menu.AddConditionOption(UndergroundTournamentMenuId, FightOptionId, StartTournamentTextKey,
                GameMenuOption.LeaveType.HostileAction, CanStartTournament,
                StartTournament, -1);

            // Lets the player leave the challenge menu and return to the town arena menu.
            menu.AddResumeOption(UndergroundTournamentMenuId, TownArenaMenuId);
        }

        private bool TournamentCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            // Example: with a cooldown of 24 and 5.2 hours elapsed, 18.8 rounds up to 19, and the
            // option stays visible but disabled with that count in its tooltip.
            if (_duelTime.IsPast && _duelTime.ElapsedHoursUntilNow < LogicArms.Instance.DuelCooldown)
            {
                MBTextManager.SetTextVariable("AD_Remain_hours",
                    Math.Ceiling(LogicArms.Instance.DuelCooldown - _duelTime.ElapsedHoursUntilNow));
                return MenuHelper.SetOptionProperties(args, false, true, new TextObject(CooldownTextKey));
            }

            // Outside the cooldown the option is enabled, with an empty tooltip.
            return MenuHelper.SetOptionProperties(args, true, true, new TextObject(""));
        }

        private bool CanStartTournament(MenuCallbackArgs args)
        {
            // Example: with 320 gold the option is disabled and the tooltip asks for 180 more.
            if (Hero.MainHero.Gold < TournamentCost)
            {
                MBTextManager.SetTextVariable("AD_Extra_Cost",
                    TournamentCost - Hero.MainHero.Gold);
                return MenuHelper.SetOptionProperties(args, false, true, new TextObject(InsufficientGoldTextKey));
            }

            return MenuHelper.SetOptionProperties(args, true, true, new TextObject(""));
        }

        private void StartTournament(MenuCallbackArgs args)
        {
            // The cooldown is measured from the moment the challenge starts, not from when the
            // mission ends.
            _duelTime = CampaignTime.Now;
            // The fee moves from the player to the current settlement.
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, TournamentCost);
            // Leaves the arena menu active, instead of the challenge menu, when the mission opens.
            GameMenu.SwitchToMenu(TownArenaMenuId);
            CreateTournamentMission();
        }

        private void CreateTournamentMission()
        {
            Settlement currentSettlement = Settlement.CurrentSettlement;
            // The wall level selects the arena scene variant; settlements that are not towns fall
            // back to level 1.
            int wallLevel = !currentSettlement.IsTown ? 1 : currentSettlement.Town.GetWallLevel();
            // The mission calls this delegate to get its behaviors; YongShiMissionLogic receives
            // false, a callback that does nothing, and the health constant.
            var initCharacters = new InitializeMissionBehaviorsDelegate(
                _ => new MissionBehavior[]
                {
                    new MissionOptionsComponent(),
                    new YongShiMissionLogic(
                        false, character => { }, YongShiHealth),
                    new MissionFacialAnimationHandler(),
                    new MissionAgentPanicHandler(),
                    new AgentHumanAILogic(),
                    new ArenaAgentStateDeciderLogic(),
                    new VisualTrackerMissionBehavior(),
                    new CampaignMissionComponent(),
                    new EquipmentControllerLeaveLogic(),
                    new MissionAgentHandler()
                });

            // The scene name comes from the arena location of the current location complex, for
            // the wall level found above.
            MissionState.OpenNew("ArenaDuelMission",
                SandBoxMissions.CreateSandBoxMissionInitializerRecord(
                    LocationComplex.Current
                        .GetLocationWithId(ArenaLocationId).GetSceneName(wallLevel)), initCharacters);
        }

        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // The key must stay unchanged, or earlier saves will no longer load their stored
                // start time.
                ADDataStore.SyncValue(dataStore, "ArmsDealerDuelTime", ref _duelTime);
            }
            catch (Exception ex)
            {
                // The error is shown in red and not rethrown, so saving or loading goes on and
                // _duelTime keeps whatever value it already had.
                InformationManager.DisplayMessage(
                    new InformationMessage($"Failed to sync underground tournament data: {ex.Message}",
                        Colors.Red));
            }
        }
    }
}
