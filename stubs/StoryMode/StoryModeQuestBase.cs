// Stand-in for the game's StoryMode, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem;

namespace StoryMode
{
    /// <summary>A quest of the story campaign.</summary>
    public abstract class StoryModeQuestBase : QuestBase
    {
        protected StoryModeQuestBase(string questId, Hero questGiver)
            : base(questId, questGiver)
        {
        }
    }
}
