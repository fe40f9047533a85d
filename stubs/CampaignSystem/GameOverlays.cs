// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType
        {
            None,
            SettlementWithParties,
            SettlementWithCharacters,
            SettlementWithBoth,
            Encounter
        }
    }
}
