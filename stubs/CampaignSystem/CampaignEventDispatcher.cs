// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>The game's own way into the campaign events: it raises them for the game's actions.</summary>
    public class CampaignEventDispatcher
    {
        public static CampaignEventDispatcher Instance { get; } = new CampaignEventDispatcher();

        internal void OnHeroRelationChanged(Hero effectiveHero, Hero effectiveHeroGainedRelationWith, int relationChange, bool showNotification)
        {
            CampaignEvents.HeroRelationChanged.Invoke(effectiveHero, effectiveHeroGainedRelationWith, relationChange, showNotification);
        }
    }
}
