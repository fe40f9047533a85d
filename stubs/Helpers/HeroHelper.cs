// Stand-in for the game's Helpers (TaleWorlds.CampaignSystem), not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem;

namespace Helpers
{
    public static class HeroHelper
    {
        /// <summary>Records where the hero is now (the settlement, or that of the hero's party) as last seen.</summary>
        public static void SetLastSeenLocation(Hero hero, bool willUpdateImmediately)
        {
            if (hero.CurrentSettlement != null)
            {
                hero.LastSeenPlace = hero.CurrentSettlement;
            }
        }
    }
}
