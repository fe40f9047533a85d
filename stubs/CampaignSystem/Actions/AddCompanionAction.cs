// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>A wanderer joins the clan as its companion; the campaign's listeners are told.</summary>
    public static class AddCompanionAction
    {
        public static void Apply(Clan clan, Hero companion)
        {
            companion.Clan = clan;
            CampaignEvents.NewCompanionAdded.Invoke(companion);
        }
    }
}
