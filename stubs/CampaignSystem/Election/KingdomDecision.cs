// Stand-in for the game's TaleWorlds.CampaignSystem.Election, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Election
{
    /// <summary>A matter a kingdom's clans vote on. When it is settled the chosen outcome is applied
    /// and CampaignEvents.KingdomDecisionConcluded is fired.</summary>
    public abstract class KingdomDecision
    {
        public Kingdom Kingdom { get; }

        protected KingdomDecision(Clan proposerClan)
        {
            Kingdom = proposerClan.Kingdom;
        }

        /// <summary>Carries out the outcome the vote chose.</summary>
        public abstract void ApplyChosenOutcome(DecisionOutcome chosenOutcome);

        /// <summary>The vote is settled: the outcome is applied, then the campaign's listeners are told.</summary>
        public void Conclude(DecisionOutcome chosenOutcome, bool isPlayerInvolved)
        {
            ApplyChosenOutcome(chosenOutcome);
            CampaignEvents.KingdomDecisionConcluded.Invoke(this, chosenOutcome, isPlayerInvolved);
        }
    }

    public abstract class DecisionOutcome
    {
    }

    /// <summary>A vote to expel a clan from the kingdom.</summary>
    public class ExpelClanFromKingdomDecision : KingdomDecision
    {
        public class ExpelClanDecisionOutcome : DecisionOutcome
        {
            public bool ShouldBeExpelled { get; }

            public ExpelClanDecisionOutcome(bool shouldBeExpelled)
            {
                ShouldBeExpelled = shouldBeExpelled;
            }
        }

        public Clan ClanToExpel { get; }

        public ExpelClanFromKingdomDecision(Clan proposerClan, Clan clan) : base(proposerClan)
        {
            ClanToExpel = clan;
        }

        /// <summary>An expelled clan leaves the kingdom.</summary>
        public override void ApplyChosenOutcome(DecisionOutcome chosenOutcome)
        {
            if (((ExpelClanDecisionOutcome)chosenOutcome).ShouldBeExpelled && ClanToExpel.Kingdom == Kingdom)
            {
                ClanToExpel.Kingdom = null;
            }
        }
    }
}
