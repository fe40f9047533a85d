/*
 * Adds an underground tournament option to the town arena menu: a duel mission that costs 500 gold
 * and has a cooldown. The arena option is disabled while fewer than
 * LogicArms.instance.duelCooldown hours have passed since duelTime, and it shows the hours left.
 * The fight option needs gold above 500, pays the fee to the settlement, records duelTime, and
 * opens an ArenaDuelMission. duelTime is saved under a fixed key so the cooldown lasts across
 * saves.
 */
using ArmsDealer.Utils;
using Helpers;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Source.Missions;
using TaleWorlds.MountAndBlade.Source.Missions.Handlers;

namespace ArmsDealer
{
    class UndergroundTournament : CampaignBehaviorBase
    {
        //鲜血决斗
        private CampaignTime duelTime;



        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, this.OnSessionLaunched);
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            ADMenu menu = new ADMenu(campaignGameStarter);

            // Adds an entry to the game's town_arena menu that leads to this mod's
            // ad_menu_underground_tournament menu, subject to the cooldown check.
            menu.AddConditionOption(
            "town_arena",
            "town_underground_tournament",
            "{=addMenuGoToBlackFlagTournament}Visit the Underground Tournament",
            GameMenuOption.LeaveType.Continue,
            TournamentCondition,
            args => {
                GameMenu.SwitchToMenu("ad_menu_underground_tournament");
            });

            menu.Add(
                "ad_menu_underground_tournament",
                "{=adMenuTextBlackFlagTournament}",
                null);

            // Starting a fight checks the fee through UndergroundConditon and then runs
            // UndergroundConsequence.
            menu.AddConditionOption(
                "ad_menu_underground_tournament",
                "fight",
                "{=addMenuStartBlackFlagTournament}",
                GameMenuOption.LeaveType.HostileAction,
                UndergroundConditon,
                UndergroundConsequence);

            menu.AddResumeOption("ad_menu_underground_tournament", "town_arena");
        }

        /// <summary>
        /// 鲜血决斗条件
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool TournamentCondition(MenuCallbackArgs args)
        {
            bool isVisible = true;
            TextObject disableText = new TextObject("");
            bool disable = true;
            // Cooldown applies only when the elapsed hours are between 0 (inclusive) and
            // duelCooldown (exclusive).
            if (duelTime.ElapsedHoursUntilNow < LogicArms.instance.duelCooldown && duelTime.ElapsedHoursUntilNow >= 0f)
            {
                // Hours left are rounded up. For example, a 24 hour cooldown with 10.3 hours
                // elapsed shows 14.
                MBTextManager.SetTextVariable("AD_Remain_hours", Math.Ceiling(LogicArms.instance.duelCooldown - duelTime.ElapsedHoursUntilNow));
                disableText = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down");
                disable = false;
            }

            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            return MenuHelper.SetOptionProperties(args, disable, isVisible, disableText);
        }
        private void UndergroundConsequence(MenuCallbackArgs args)
        {
            // The time is stamped before the mission opens, so the cooldown starts as soon as the
            // fight is chosen.
            duelTime = CampaignTime.Now;
            GameMenu.SwitchToMenu("town_arena");
            BeginTournament();
        }

        private void BeginTournament()
        {
            // Pays the 500 gold entry fee from the player to the settlement before the mission is
            // created.
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, 500);
            this.CreateNewMission();
        }

        private bool UndergroundConditon(MenuCallbackArgs args)
        {
            bool isVisible = true;
            // The shortfall shown is 500 minus current gold; for example, 320 gold shows 180.
            MBTextManager.SetTextVariable("AD_Extra_Cost", 500 - Hero.MainHero.Gold);
            TextObject disableText = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            // The flag is true only when gold is strictly above 500, so exactly 500 also gives
            // false.
            bool disable = 500 < Hero.MainHero.Gold ? true : false;
            return MenuHelper.SetOptionProperties(args, disable, isVisible, disableText);
        }

        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // Any exception is swallowed, leaving duelTime at its current value.
                ADDataStore.SyncValue(dataStore, "ArmsDealerDuelTime", ref duelTime);
            }
            catch (Exception)
            {
            }
        }

        private void CreateNewMission()
        {
            // The town's wall level picks the arena scene variant; a settlement that is not a town
            // uses level 1.
            int num = Settlement.CurrentSettlement.IsTown ? Settlement.CurrentSettlement.GetComponent<Town>().GetWallLevel() : 1;
            string upgradeLevels = string.Empty;
            // The mission uses the arena location's scene, with the behaviours listed below.
            MissionState.OpenNew("ArenaDuelMission", SandBox.SandBoxMissions.CreateSandBoxMissionInitializerRecord(LocationComplex.Current.GetLocationWithId("arena").GetSceneName(num), "", false), (Mission mission) => new MissionBehaviour[]{
                new MissionOptionsComponent(),
                new YongShiMissionLogic(false, delegate(CharacterObject a)
                {
                }, 150f),
                new MissionFacialAnimationHandler(),
                new SandBox.Source.Missions.Handlers.MissionDebugHandler(),
                new AgentBattleAILogic(),
                new SandBox.ArenaAgentStateDeciderLogic(),
                new SandBox.Source.Missions.VisualTrackerMissionBehavior(),
                new SandBox.CampaignMissionComponent(),
                new SandBox.MissionAgentHandler(LocationComplex.Current.GetLocationWithId("arena"), null)
            }, true, true);
        }
    }
}
