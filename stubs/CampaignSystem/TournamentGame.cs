// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A tournament held in a town: its teams, who may take part, its prize and the mission it opens.</summary>
    public abstract class TournamentGame
    {
        public enum QualificationMode
        {
            IndividualScore,
            TeamScore
        }

        public Town Town { get; }

        public ItemObject Prize { get; }

        /// <summary>Whether fighters go on by their own score or by their team's.</summary>
        public QualificationMode Mode { get; protected set; }

        public abstract int MaxTeamSize { get; }

        public abstract int MaxTeamNumberPerMatch { get; }

        public abstract int RemoveTournamentAfterDays { get; }

        public abstract int MaximumParticipantCount { get; }

        protected TournamentGame(Town town, ItemObject prize = null)
        {
            Town = town;
            Prize = prize;
        }

        public abstract bool CanBeAParticipant(CharacterObject character, bool considerSkills);

        public abstract TextObject GetMenuText();

        public abstract void OpenMission(Settlement settlement, bool isPlayerParticipating);

        public abstract List<CharacterObject> GetParticipantCharacters(Settlement settlement, bool includePlayer = false);

        protected abstract ItemObject GetTournamentPrize(bool includePlayer, int lastRecordedNobleCountForTournamentPrize);
    }
}
