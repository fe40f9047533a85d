// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public enum PlayerEncounterState
    {
        Begin,
        Wait,
        PrepareResults,
        ApplyResults,
        End
    }

    /// <summary>A visit to a settlement's locations (streets, keep, tavern).</summary>
    public class LocationEncounter
    {
    }

    /// <summary>The player's encounter with another party or a settlement; Campaign.Current holds the open one.</summary>
    public class PlayerEncounter
    {
        private PlayerEncounterState _mapEventState;
        private bool _stateHandled;
        private bool _meetingDone;
        private PartyBase _attackerParty;
        private PartyBase _defenderParty;

        public static PlayerEncounter Current => Campaign.Current?.PlayerEncounter;

        public static bool IsActive => Current != null;

        /// <summary>The player's visit to the streets and keep of the settlement being visited, if any.</summary>
        public static LocationEncounter LocationEncounter { get; internal set; }

        /// <summary>The battle the player's party is in, if any.</summary>
        public static MapEvent Battle => PartyBase.MainParty?.MapEventSide?.MapEvent;

        public BattleSideEnum PlayerSide => PartyBase.MainParty?.Side ?? BattleSideEnum.None;

        public static void Start()
        {
            Campaign.Current.PlayerEncounter = new PlayerEncounter();
        }

        public void SetupFields(PartyBase attackerParty, PartyBase defenderParty)
        {
            _attackerParty = attackerParty;
            _defenderParty = defenderParty;
        }

        /// <summary>The player's party enters the settlement and sees its menu.</summary>
        public static void EnterSettlement(Settlement settlement)
        {
            MobileParty.MainParty.CurrentSettlement = settlement;
            Settlement.CurrentSettlement = settlement;
            GameMenu.SwitchToMenu(SettlementMenus.MenuOf(settlement));
        }

        /// <summary>The player's party leaves the settlement it is in, back to the map: its menu closes.</summary>
        public static void LeaveSettlement()
        {
            Campaign.Current?.GameMenuManager.ExitMenu();
            if (MobileParty.MainParty != null)
            {
                MobileParty.MainParty.CurrentSettlement = null;
            }
            Settlement.CurrentSettlement = null;
        }

        /// <summary>Closes the encounter; forced out, the player's party also leaves its settlement.</summary>
        public static void Finish(bool forcePlayerOutFromSettlement = true)
        {
            Campaign.Current.PlayerEncounter = null;
            if (forcePlayerOutFromSettlement && MobileParty.MainParty != null)
            {
                MobileParty.MainParty.CurrentSettlement = null;
            }
        }
    }
}
