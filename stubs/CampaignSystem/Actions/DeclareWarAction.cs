// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Puts two factions at war and tells the campaign's listeners.</summary>
    public static class DeclareWarAction
    {
        public static void Apply(IFaction faction1, IFaction faction2)
        {
            FactionManager.DeclareWar(faction1, faction2);
            CampaignEvents.WarDeclared.Invoke(faction1, faction2);
        }
    }
}
