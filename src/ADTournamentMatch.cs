using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;

namespace ArmsDealer
{
    /// <summary>
    /// One match of a round: its teams and participants, its state, and once it has ended the
    /// participants who go on to the next round.
    /// </summary>
    public class ADTournamentMatch
    {
        public enum MatchState
        {
            Ready,
            Started,
            Finished
        }

        private readonly List<ADTournamentTeam> _teams;
        private readonly int _numberOfWinnerParticipants;
        private readonly TournamentGame.QualificationMode _qualificationMode;
        private List<ADTournamentParticipant> _winners;

        public MatchState State
        {
            get;
            private set;
        }

        public IEnumerable<ADTournamentTeam> Teams => _teams;

        public IEnumerable<ADTournamentParticipant> Participants => _teams.SelectMany(t => t.Participants);

        /// <summary>
        /// Empty until End is called.
        /// </summary>
        public IEnumerable<ADTournamentParticipant> Winners => _winners;

        public ADTournamentMatch(int participantCount, int numberOfTeamsPerMatch, int numberOfWinnerParticipants, TournamentGame.QualificationMode qualificationMode)
        {
            _numberOfWinnerParticipants = numberOfWinnerParticipants;
            _qualificationMode = qualificationMode;
            _teams = new List<ADTournamentTeam>();
            _winners = new List<ADTournamentParticipant>();
            // Integer division, as in ADTournamentRound: 4 participants in 2 teams give teams of 2.
            int teamSize = participantCount / numberOfTeamsPerMatch;
            for (int i = 0; i < numberOfTeamsPerMatch; i++)
            {
                _teams.Add(new ADTournamentTeam(teamSize));
            }
            State = MatchState.Ready;
        }

        public bool IsParticipantRequired()
        {
            return _teams.Any(t => t.IsParticipantRequired());
        }

        /// <summary>
        /// Entrants of the first round fill the teams in order. Winners who come on from an earlier
        /// match go to the team with the fewest members, so former teammates are spread over the
        /// teams.
        /// </summary>
        public void AddParticipant(ADTournamentParticipant participant, bool firstTime)
        {
            List<ADTournamentTeam> openTeams = _teams.Where(t => t.IsParticipantRequired()).ToList();
            ADTournamentTeam team = firstTime ? openTeams.First() : openTeams.OrderBy(t => t.Participants.Count()).First();
            team.AddParticipant(participant);
        }

        /// <summary>
        /// Scores count per match, and no participant of a match that starts has a place in the
        /// next round yet.
        /// </summary>
        public void Start()
        {
            foreach (ADTournamentParticipant participant in Participants)
            {
                participant.ResetScore();
                participant.IsAssigned = false;
            }
            State = MatchState.Started;
        }

        /// <summary>
        /// By team score the best teams go on whole, otherwise the best participants; on equal
        /// scores the one added first goes on.
        /// </summary>
        public void End()
        {
            IEnumerable<ADTournamentParticipant> ranked = _qualificationMode == TournamentGame.QualificationMode.TeamScore
                ? _teams.OrderByDescending(t => t.Score).SelectMany(t => t.Participants)
                : Participants.OrderByDescending(p => p.Score);
            _winners = ranked.Take(_numberOfWinnerParticipants).ToList();
            State = MatchState.Finished;
        }

        /// <summary>
        /// True when the player paid the tea fee of one of the participants.
        /// </summary>
        public bool HasTeaParticipating()
        {
            return Participants.Any(p => p.IsTeaCost);
        }

        /// <summary>
        /// The participant whose descriptor has this seed (an agent's Origin.UniqueSeed), or null.
        /// </summary>
        public ADTournamentParticipant GetParticipant(int uniqueSeed)
        {
            return Participants.FirstOrDefault(p => p.Descriptor.UniqueSeed == uniqueSeed);
        }
    }
}
