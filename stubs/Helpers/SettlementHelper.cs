// Stand-in for the game's Helpers (TaleWorlds.CampaignSystem), not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace Helpers
{
    public static class SettlementHelper
    {
        /// <summary>A random settlement that passes the condition, or null when none does.</summary>
        public static Settlement FindRandomSettlement(Func<Settlement, bool> condition = null)
        {
            List<Settlement> settlements = Settlement.All.Where(s => condition == null || condition(s)).ToList();
            return settlements.GetRandomElement();
        }
    }
}
