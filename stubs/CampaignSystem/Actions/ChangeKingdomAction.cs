// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Moves a clan from its kingdom (if any) into another and tells the campaign's listeners.</summary>
    public static class ChangeKingdomAction
    {
        public static void ApplyByJoinToKingdom(Clan clan, Kingdom newKingdom, bool showNotification = true)
        {
            Kingdom oldKingdom = clan.Kingdom;
            if (oldKingdom == newKingdom)
            {
                return;
            }
            clan.Kingdom = newKingdom;
            CampaignEvents.ClanChangedKingdom.Invoke(clan, oldKingdom, newKingdom, false, showNotification);
        }
    }
}
