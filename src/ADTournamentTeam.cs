using System.Collections.Generic;
using System.Linq;

namespace ArmsDealer
{
    /// <summary>
    /// One team of a match: up to TeamSize participants who fight on one side and, when a match is
    /// decided by team score, go on or go out together.
    /// </summary>
    public class ADTournamentTeam
    {
        private readonly List<ADTournamentParticipant> _participants;

        public int TeamSize
        {
            get;
            private set;
        }

        public IEnumerable<ADTournamentParticipant> Participants => _participants;

        /// <summary>
        /// The members' scores added together.
        /// </summary>
        public int Score => _participants.Sum(p => p.Score);

        public ADTournamentTeam(int teamSize)
        {
            TeamSize = teamSize;
            _participants = new List<ADTournamentParticipant>();
        }

        public bool IsParticipantRequired()
        {
            return _participants.Count < TeamSize;
        }

        public void AddParticipant(ADTournamentParticipant participant)
        {
            _participants.Add(participant);
            participant.SetTeam(this);
        }
    }
}
