// Stand-in for the game's own encounter menu, not the game's code: the player meets another party
// and attacks it (a battle mission) or leaves.
using System.Linq;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public static class EncounterMenus
    {
        /// <summary>
        /// The game's encounter menu offers more choices than this one, such as surrendering or
        /// sending troops; this stub records only attacking and leaving.
        /// </summary>
        public static void AddTo(CampaignGameStarter starter)
        {
            starter.AddGameMenu("encounter", "{=!}You have met {ENCOUNTER_PARTY}.", args =>
            {
                MapEvent battle = PlayerEncounter.Battle;
                MapEventSide other = battle == null ? null : PartyBase.MainParty.Side == battle.AttackerSide.MissionSide ? battle.DefenderSide : battle.AttackerSide;
                MBTextManager.SetTextVariable("ENCOUNTER_PARTY", other?.LeaderParty?.MobileParty?.Name.ToString() ?? "");
            });
            starter.AddGameMenuOption("encounter", "attack", "{=!}Attack!", args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
                return PlayerEncounter.Battle != null;
            }, args => global::SandBox.SandBoxMissions.OpenBattleMission("battle_terrain"));
            starter.AddGameMenuOption("encounter", "leave", "{=!}Leave", args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, args =>
            {
                MapEvent battle = PlayerEncounter.Battle;
                foreach (PartyBase party in battle == null ? Enumerable.Empty<PartyBase>() : battle.AttackerSide.Parties.Concat(battle.DefenderSide.Parties).ToList())
                {
                    party.MapEventSide = null;
                }
                PlayerEncounter.Finish();
                Campaign.Current.GameMenuManager.ExitMenu();
            }, true);
        }
    }
}
