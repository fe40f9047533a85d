// Stand-in for the game's diplomatic barters, not the game's code: each day every clan of a kingdom,
// other than its ruling clan and the player's, considers going over to another kingdom, then leaving.
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.Actions;

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors.BarterBehaviors
{
    public class DiplomaticBartersBehavior : CampaignBehaviorBase
    {
        /// <summary>A clan whose leader's relation with his ruler is below this is unhappy.</summary>
        private const int UnhappyRelation = -10;

        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnDailyTick);
        }

        /// <summary>Nothing of its own to save: the clans' kingdoms are the world's.</summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        private void OnDailyTick()
        {
            foreach (Kingdom kingdom in Kingdom.All.ToList())
            {
                foreach (Clan clan in kingdom.Clans.Where(c => c != kingdom.RulingClan && c != Clan.PlayerClan).ToList())
                {
                    foreach (Kingdom other in Kingdom.All.Where(k => k != kingdom).ToList())
                    {
                        if (clan.Kingdom == kingdom)
                        {
                            ConsiderDefection(clan, other);
                        }
                    }
                    if (clan.Kingdom != kingdom)
                    {
                        continue;
                    }
                    if (clan.IsMinorFaction)
                    {
                        ConsiderClanLeaveAsMercenary(clan);
                    }
                    else
                    {
                        ConsiderClanLeaveKingdom(clan);
                    }
                }
            }
        }

        /// <summary>An unhappy mercenary clan ends its service.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConsiderClanLeaveAsMercenary(Clan clan)
        {
            if (IsUnhappy(clan))
            {
                ChangeKingdomAction.ApplyByLeaveKingdomAsMercenary(clan);
            }
        }

        /// <summary>An unhappy clan leaves its kingdom.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConsiderClanLeaveKingdom(Clan clan)
        {
            if (IsUnhappy(clan))
            {
                ChangeKingdomAction.ApplyByLeaveKingdom(clan);
            }
        }

        /// <summary>An unhappy clan goes over to a kingdom whose ruler its leader likes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConsiderDefection(Clan clan1, Kingdom kingdom)
        {
            if (IsUnhappy(clan1) && CharacterRelationManager.GetHeroRelation(clan1.Leader, kingdom.Leader) > 0)
            {
                ChangeKingdomAction.ApplyByJoinToKingdom(clan1, kingdom);
            }
        }

        private static bool IsUnhappy(Clan clan) => CharacterRelationManager.GetHeroRelation(clan.Leader, clan.Kingdom.Leader) < UnhappyRelation;
    }
}
