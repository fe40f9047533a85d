// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>An agent that stands for a character and no party.</summary>
    public class SimpleAgentOrigin : IAgentOriginBase
    {
        public BasicCharacterObject Troop { get; }

        public SimpleAgentOrigin(BasicCharacterObject character)
        {
            Troop = character;
        }
    }
}
