// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Sends a companion away: out of the clan and out of any party.</summary>
    public static class RemoveCompanionAction
    {
        public static void ApplyByFire(Clan clan, Hero companion)
        {
            if (companion.Clan != clan)
            {
                return;
            }
            companion.Clan = null;
            if (companion.PartyBelongedTo != null)
            {
                companion.PartyBelongedTo.MemberRoster.AddToCounts(companion.CharacterObject, -1);
                companion.PartyBelongedTo = null;
            }
        }
    }
}
