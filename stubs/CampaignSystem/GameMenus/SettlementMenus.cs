// Stand-in for the game's own settlement menus, not the game's code: the menus that the mod adds
// its options to, with the game's ways in and out.
using TaleWorlds.CampaignSystem.Overlay;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public static class SettlementMenus
    {
        public static void AddTo(CampaignGameStarter starter)
        {
            // The game's town menu has many more options, such as the tavern and the market; this
            // stub records only the keep, the arena and leaving.
            starter.AddGameMenu("town", "{=!}You are in {SETTLEMENT_NAME}.", SetName, GameOverlays.MenuOverlayType.SettlementWithBoth);
            AddSwitch(starter, "town", "town_keep", "Go to the keep", "town_keep");
            AddSwitch(starter, "town", "town_arena", "Go to the arena", "town_arena");
            AddLeave(starter, "town", "town_leave");
            starter.AddGameMenu("town_keep", "{=!}The keep of {SETTLEMENT_NAME}.", SetName);
            AddSwitch(starter, "town_keep", "town_keep_back", "Back to the town center", "town");
            starter.AddGameMenu("town_arena", "{=!}The arena of {SETTLEMENT_NAME}.", SetName);
            starter.AddGameMenuOption("town_arena", "join_tournament", "{=!}Join the tournament", args => true,
                args => global::SandBox.SandBoxMissions.OpenTournamentFightMission(LocationComplex.Current.GetLocationWithId("arena").GetSceneName(Settlement.CurrentSettlement.Town.GetWallLevel())));
            AddSwitch(starter, "town_arena", "town_arena_back", "Back to the town center", "town");
            starter.AddGameMenu("castle", "{=!}You are in {SETTLEMENT_NAME}.", SetName);
            AddLeave(starter, "castle", "castle_leave");
            starter.AddGameMenu("village", "{=!}You are in {SETTLEMENT_NAME}.", SetName);
            AddLeave(starter, "village", "village_leave");
            starter.AddGameMenu("village_looted", "{=!}{SETTLEMENT_NAME} has been looted.", SetName);
            AddLeave(starter, "village_looted", "village_looted_leave");
        }

        /// <summary>The menu that the player sees on entering the settlement.</summary>
        public static string MenuOf(Settlement settlement)
        {
            if (settlement.IsVillage)
            {
                return settlement.Village.VillageState == VillageStates.Looted ? "village_looted" : "village";
            }
            if (settlement.IsHideout)
            {
                return "hideout_place";
            }
            return settlement.IsCastle ? "castle" : "town";
        }

        private static void SetName(MenuCallbackArgs args)
        {
            Localization.MBTextManager.SetTextVariable("SETTLEMENT_NAME", Settlement.CurrentSettlement?.Name.ToString());
        }

        private static void AddSwitch(CampaignGameStarter starter, string menuId, string optionId, string text, string target)
        {
            starter.AddGameMenuOption(menuId, optionId, "{=!}" + text, args => true, args => GameMenu.SwitchToMenu(target));
        }

        internal static void AddLeave(CampaignGameStarter starter, string menuId, string optionId)
        {
            starter.AddGameMenuOption(menuId, optionId, "{=!}Leave", args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, args =>
            {
                PlayerEncounter.LeaveSettlement();
                Campaign.Current.GameMenuManager.ExitMenu();
            }, true);
        }
    }
}
