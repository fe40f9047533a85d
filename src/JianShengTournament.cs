/*
 * Adds a paid arena fight in one town. On session launch it adds an option to the "town_arena"
 * menu that is shown only in settlement "town_ES3" and opens a custom menu. That menu has a fight
 * option costing 1000 gold and a way back to the arena. Paying opens an arena duel mission driven
 * by JianShengMissionLogic. The static IsSuccess flag is saved under "ADJianShengSuccess".
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using ArmsDealer.Utils;
using TaleWorlds.MountAndBlade.Source.Missions.Handlers;
using SandBox;
using SandBox.Source.Missions;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Source.Missions;
using TaleWorlds.Localization;
using System;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using System.Linq;

namespace ArmsDealer
{
    class JianShengTournament : CampaignBehaviorBase
    {
        /// <summary>
        /// Static, so it is shared by all instances. The constructor resets it to false and
        /// SyncData restores the saved value on load.
        /// </summary>
        public static bool IsSuccess = false;

        public JianShengTournament()
        {
            IsSuccess = false;
        }

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(OnSessionLaunched));
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            ADMenu ADMenu = new ADMenu(campaignGameStarter);

            ADMenu.AddConditionOption("town_arena", "town_jiansheng_tournament", "{=addMenuGoToJianShengTournament}Visit the JianSheng Tournament", GameMenuOption.LeaveType.TakeHostage, delegate (MenuCallbackArgs args)
            {
                // The condition returns false in every other settlement, so the option is hidden
                // there.
                return Settlement.CurrentSettlement.StringId == "town_ES3";
            }, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("ad_menu_jiansheng_tournament");
            }, 0);

            ADMenu.Add("ad_menu_jiansheng_tournament", "{=adMenuTextJianShengTournament}", null);

            ADMenu.AddConditionOption("ad_menu_jiansheng_tournament",
                "fight",
                "{=addMenuStartJianShengTournament}",
                GameMenuOption.LeaveType.HostileAction,
                UndergroundConditon,
                UndergroundConsequence);

            ADMenu.AddResumeOption("ad_menu_jiansheng_tournament", "town_arena");
        }

        void UndergroundConsequence(MenuCallbackArgs args)
        {
            // The menu is switched back to "town_arena" before the mission opens, so the player
            // returns to the arena menu when the mission ends.
            GameMenu.SwitchToMenu("town_arena");
            // The 1000 gold goes from the main hero to the current settlement.
            GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, 1000);
            CreateNewMission();
        }

        bool UndergroundConditon(MenuCallbackArgs args)
        {
            bool showOption = true;
            // The tooltip shows the shortfall. With 600 gold it reads 400; once the option is
            // enabled the value is zero or negative and the tooltip is not needed.
            MBTextManager.SetTextVariable("AD_Extra_Cost", 1000 - Hero.MainHero.Gold);
            TextObject tooltip = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            // The comparison is strict, so a hero with exactly 1000 gold cannot start the fight.
            bool enableOption = 1000 < Hero.MainHero.Gold;

            return Helpers.MenuHelper.SetOptionProperties(args, enableOption, showOption, tooltip);
        }

        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // Uses the same key on save and load, so IsSuccess survives between sessions.
                ADDataStore.SyncValue(dataStore, "ADJianShengSuccess", ref IsSuccess);
            }
            catch (Exception)
            {
                // Any exception during sync is swallowed, so loading continues.
                return;
            }
        }

        private void CreateNewMission()
        {
            // Towns use their wall level to choose the arena scene variant; other settlements use
            // level 1.
            int wallLevel = Settlement.CurrentSettlement.IsTown ? Settlement.CurrentSettlement.Town.GetWallLevel() : 1;

            MissionState.OpenNew("ArenaDuelMission", SandBoxMissions.CreateSandBoxMissionInitializerRecord(LocationComplex.Current.GetLocationWithId("arena").GetSceneName(wallLevel), "", false), delegate (Mission mission)
            {
                // The behavior list matches the arena duel setup, with JianShengMissionLogic
                // supplying the fight rules.
                return new MissionBehaviour[]
                {
                    new MissionOptionsComponent(),
                    new JianShengMissionLogic(),
                    new MissionFacialAnimationHandler(),
                    new AgentVictoryLogic(),
                    new AgentHumanAILogic(),
                    new ArenaAgentStateDeciderLogic(),
                    new VisualTrackerMissionBehavior(),
                    new CampaignMissionComponent(),
                    new MissionAgentHandler(LocationComplex.Current.GetLocationWithId("arena"), null),
                };
            }, true, true);
        }
    }
}
