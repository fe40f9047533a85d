// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>An agent that stands for a character and no party.</summary>
    public class SimpleAgentOrigin : IAgentOriginBase
    {
        public BasicCharacterObject Troop { get; }

        public Banner Banner { get; }

        public int UniqueSeed { get; }

        /// <summary>The stand-in has no troop ranks, so the character, banner and troop's seed are kept.</summary>
        public SimpleAgentOrigin(BasicCharacterObject character, int rank = -1, Banner banner = null, UniqueTroopDescriptor uniqueNo = default(UniqueTroopDescriptor))
        {
            Troop = character;
            Banner = banner;
            UniqueSeed = uniqueNo.UniqueSeed;
        }
    }
}
