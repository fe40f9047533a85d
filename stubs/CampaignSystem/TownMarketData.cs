// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// A town's market: the goods in its settlement's item roster, and a demand for each category
    /// (1 unless raised); the item's value, the demand and the stock make its price.
    /// </summary>
    public class TownMarketData : IMarketData
    {
        private readonly Town _town;
        private readonly Dictionary<ItemCategory, float> _demands = new Dictionary<ItemCategory, float>();

        public TownMarketData(Town town)
        {
            _town = town;
        }

        /// <summary>How many items of the category the town has in store.</summary>
        public int GetItemCountOfCategory(ItemCategory category)
        {
            if (_town.Settlement == null)
            {
                return 0;
            }
            return _town.Settlement.ItemRoster.Where(e => e.EquipmentElement.Item != null && e.EquipmentElement.Item.ItemCategory == category).Sum(e => e.Amount);
        }

        public float GetDemand(ItemCategory category)
        {
            return category != null && _demands.TryGetValue(category, out float demand) ? demand : 1f;
        }

        public void AddDemand(ItemCategory category, float demandAmount)
        {
            if (category != null)
            {
                _demands[category] = GetDemand(category) + demandAmount;
            }
        }

        /// <summary>
        /// The price of one item here: its value times its category's demand times how scarce it is
        /// in the town's store (1.5 with none in store, 1.125 with 10, 0.9375 with 30, towards 0.75
        /// with plenty). Selling to the town gets 90% of that. At least 1.
        /// </summary>
        public int GetPrice(ItemObject item, MobileParty tradingParty = null, bool isSelling = false, PartyBase merchantParty = null)
        {
            int supply = _town.Settlement?.ItemRoster.GetItemNumber(item) ?? 0;
            float scarcity = 0.75f + 0.75f * 10f / (10f + supply);
            float price = item.Value * GetDemand(item.ItemCategory) * scarcity * (isSelling ? 0.9f : 1f);
            return System.Math.Max(1, (int)System.Math.Round(price));
        }

        public int GetPrice(EquipmentElement itemRosterElement, MobileParty tradingParty = null, bool isSelling = false, PartyBase merchantParty = null)
        {
            return GetPrice(itemRosterElement.Item, tradingParty, isSelling, merchantParty);
        }
    }
}
