/*
 * Splits a tournament round into a fixed array of matches and walks through them in order by
 * CurrentMatchIndex. Participants go into the first match that still needs one. EndMatch closes
 * the current match and moves on, and once the index passes the last match, CurrentMatch returns
 * null.
 */
using TaleWorlds.CampaignSystem;

namespace ArmsDealer
{
    public class ADTournamentRound
    {
        public ADTournamentMatch[] Matches
        {
            get;
            private set;
        }

        public int CurrentMatchIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// 対象試合
        /// </summary>
        public ADTournamentMatch CurrentMatch
        {
            get
            {
                if (CurrentMatchIndex >= Matches.Length)
                {
                    return null;
                }
                return Matches[CurrentMatchIndex];
            }
        }

        public ADTournamentRound(int participantCount, int numberOfMatches, int numberOfTeamsPerMatch, int numberOfWinnerParticipants, TournamentGame.QualificationMode qualificationMode)
        {
            //　試合の配列を作成
            Matches = new ADTournamentMatch[numberOfMatches];
            CurrentMatchIndex = 0;
            // Integer division drops any remainder: 17 participants over 4 matches gives 4 per
            // match, and 8 winners over 4 matches gives 2 advancing from each.
            int participantsPerMatch = participantCount / numberOfMatches;
            for (int i = 0; i < numberOfMatches; i++)
            {
                Matches[i] = new ADTournamentMatch(participantsPerMatch, numberOfTeamsPerMatch, numberOfWinnerParticipants / numberOfMatches, qualificationMode);
            }
        }

        /// <summary>
        /// 試合終了
        /// </summary>
        public void EndMatch()
        {
            // Needs a current match, so it must not be called again after the last match has
            // ended.
            CurrentMatch.End();
            CurrentMatchIndex++;
        }

        /// <summary>
        /// Scans from the first match, so earlier matches fill completely before later ones; if no
        /// match needs anyone, the participant is not placed anywhere.
        /// </summary>
        public void AddParticipant(ADTournamentParticipant participant, bool firstTime = false)
        {
            ADTournamentMatch[] matches = Matches;
            foreach (ADTournamentMatch tournamentMatch in matches)
            {
                if (tournamentMatch.IsParticipantRequired())
                {
                    tournamentMatch.AddParticipant(participant, firstTime);
                    return;
                }
            }
        }
    }
}
