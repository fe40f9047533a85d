// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>
    /// The seller party hands the items to the buyer party, which pays their price at the town's
    /// market. A settlement's party trades with its settlement's gold, another party with its leader's.
    /// </summary>
    public static class SellItemsAction
    {
        public static void Apply(PartyBase receiverParty, PartyBase payerParty, TaleWorlds.Core.ItemRosterElement subject, int number, Settlement currentSettlement = null)
        {
            TaleWorlds.Core.ItemObject item = subject.EquipmentElement.Item;
            Town town = (currentSettlement ?? receiverParty.Settlement ?? payerParty.Settlement)?.Town;
            int price = town != null ? town.MarketData.GetPrice(item, (receiverParty.MobileParty ?? payerParty.MobileParty), receiverParty.MobileParty != null, null) : item.Value;
            int total = price * number;
            receiverParty.ItemRoster.AddToCounts(item, -number);
            payerParty.ItemRoster.AddToCounts(item, number);
            ChangeGold(payerParty, -total);
            ChangeGold(receiverParty, total);
        }

        private static void ChangeGold(PartyBase party, int amount)
        {
            if (party.Settlement != null)
            {
                ((SettlementComponent)party.Settlement.Town ?? party.Settlement.Village)?.ChangeGold(amount);
            }
            else
            {
                party.LeaderHero?.ChangeHeroGold(amount);
            }
        }
    }
}
