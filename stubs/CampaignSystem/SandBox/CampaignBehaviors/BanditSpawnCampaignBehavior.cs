// Stand-in for the game's bandit spawning, not the game's code: each day a bandit clan takes a free
// hideout of its culture while the infested hideouts it counts are below the limit.
using System.Linq;
using System.Runtime.CompilerServices;

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class BanditSpawnCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>The most infested hideouts that one bandit clan counts before it stops spreading.</summary>
        private const int InfestedHideoutLimit = 1;

        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnDailyTick);
        }

        /// <summary>Nothing of its own to save: the hideouts are the world's.</summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        private void OnDailyTick()
        {
            foreach (Clan clan in Clan.BanditFactions.ToList())
            {
                if (GetInfestedHideoutCount(clan) >= InfestedHideoutLimit)
                {
                    continue;
                }
                Hideout free = Hideout.All.FirstOrDefault(h => !h.IsInfested && h.Settlement.Culture == clan.Culture);
                if (free != null)
                {
                    free.Settlement.OwnerClan = clan;
                    clan.Settlements.Add(free.Settlement);
                }
            }
        }

        /// <summary>The infested hideouts of the clan's culture, whoever holds them.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetInfestedHideoutCount(Clan banditFaction) => Hideout.All.Count(h => h.IsInfested && h.Settlement.Culture == banditFaction.Culture);
    }
}
