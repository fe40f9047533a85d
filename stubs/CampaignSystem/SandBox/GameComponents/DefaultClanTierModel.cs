// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    /// <summary>A clan's party limit: one party at tier 0 and one more for each tier above it.</summary>
    public class DefaultClanTierModel : GameModel
    {
        public virtual int GetPartyLimitForTier(Clan clan, int clanTierToCheck)
        {
            return 1 + clanTierToCheck;
        }
    }
}
