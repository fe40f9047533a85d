// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Linq;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>Finds the campaign's behaviours: those added to its starter.</summary>
    public class CampaignBehaviorManager
    {
        private readonly CampaignGameStarter _starter;

        public CampaignBehaviorManager(CampaignGameStarter starter)
        {
            _starter = starter;
        }

        public T GetBehavior<T>() where T : CampaignBehaviorBase => _starter.CampaignBehaviors.OfType<T>().FirstOrDefault();
    }
}
