// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Moves a clan from its kingdom (if any) into another, or out of it, and tells the campaign's listeners.</summary>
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

        /// <summary>The clan leaves its kingdom and stands alone; the notification is a message.</summary>
        public static void ApplyByLeaveKingdom(Clan clan, bool showNotification = true)
        {
            Kingdom oldKingdom = Leave(clan, showNotification);
            CampaignEvents.ClanChangedKingdom.Invoke(clan, oldKingdom, null, false, showNotification);
        }

        /// <summary>A mercenary clan ends its service to its kingdom.</summary>
        public static void ApplyByLeaveKingdomAsMercenary(Clan clan, bool showNotification = true)
        {
            Kingdom oldKingdom = Leave(clan, showNotification);
            CampaignEvents.MercenaryClanChangedKingdom.Invoke(clan, oldKingdom, null);
        }

        private static Kingdom Leave(Clan clan, bool showNotification)
        {
            Kingdom oldKingdom = clan.Kingdom;
            clan.Kingdom = null;
            if (showNotification)
            {
                InformationManager.DisplayMessage(new InformationMessage($"{clan.Name} has left {oldKingdom.Name}."));
            }
            return oldKingdom;
        }
    }
}
