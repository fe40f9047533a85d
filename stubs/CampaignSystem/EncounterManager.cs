// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem.GameMenus;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>Starts the player's encounters on the map.</summary>
    public static class EncounterManager
    {
        /// <summary>
        /// The attacker meets the defender: the player's encounter opens with a battle between them,
        /// and the encounter menu shows.
        /// </summary>
        public static void StartPartyEncounter(PartyBase attackerParty, PartyBase defenderParty)
        {
            PlayerEncounter.Start();
            PlayerEncounter.Current.SetupFields(attackerParty, defenderParty);
            new MapEvent(attackerParty, defenderParty);
            GameMenu.ActivateGameMenu("encounter");
        }
    }
}
