// Stand-in for the game's StoryMode, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem;

namespace StoryMode
{
    /// <summary>The story campaign's events; the stand-in game fires them as the story goes.</summary>
    public static class StoryModeEvents
    {
        public static MbEvent OnStoryModeTutorialEndedEvent { get; private set; } = new MbEvent();

        /// <summary>A new campaign starts with no listeners.</summary>
        public static void Reset()
        {
            OnStoryModeTutorialEndedEvent = new MbEvent();
        }
    }
}
