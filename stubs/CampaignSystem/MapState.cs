// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>The campaign map; it is in a menu state while a game menu is open on it.</summary>
    public class MapState : GameState
    {
        public override bool IsMenuState => Campaign.Current?.GameMenuManager.CurrentMenu != null;
    }
}
