/*
 * Holds one tournament entrant's state: the character and troop descriptor fixed at construction,
 * a bib number, the match agent and equipment, the betting wager and odds, a running score and the
 * team it is placed in. Team starts null until SetTeam is called. The score only changes through
 * AddScore, until ResetScore sets it back to zero.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer
{
    public class ADTournamentParticipant
    {
        public Agent Agent
        {
            get;
            set;
        }

        public bool IsTeaCost
        {
            get;
            set;
        }

        /// <summary>
        /// 201号などのゼッケンの番号
        /// </summary>
        public int Number
        {
            get;
            private set;
        }

        public int BetWager
        {
            get;
            set;
        }

        /// <summary>
        /// オッズ
        /// </summary>
        public float BetOdds
        {
            get;
            set;
        }

        public int Score
        {
            get;
            private set;
        }


        /// <summary>
        /// キャラ情報
        /// </summary>
        public CharacterObject Character
        {
            get;
            private set;
        }

        /// <summary>
        /// 名前、 年齢、 性別
        /// </summary>
        public UniqueTroopDescriptor Descriptor
        {
            get;
            private set;
        }

        public ADTournamentTeam Team
        {
            get;
            private set;
        }

        public Equipment MatchEquipment
        {
            get;
            set;
        }

        /// <summary>
        /// ゼッケンアサイン済みか = 201号など
        /// </summary>
        public bool IsAssigned
        {
            get;
            set;
        }

        public ADTournamentParticipant(CharacterObject character, int number, UniqueTroopDescriptor descriptor = default(UniqueTroopDescriptor))
        {
            Number = number;
            Character = character;
            // A default descriptor is not valid, so leaving out the argument draws a fresh one
            // from the game's next unique troop seed; a valid descriptor passed in is kept as is.
            Descriptor = (descriptor.IsValid ? descriptor : new UniqueTroopDescriptor(Game.Current.NextUniqueTroopSeed));
            Team = null;
            IsAssigned = false;
        }

        public void SetTeam(ADTournamentTeam team)
        {
            Team = team;
        }

        /// <summary>
        /// Returns the running total after adding, e.g. 3 then 2 on a fresh participant yields 3
        /// and then 5; a negative value lowers it.
        /// </summary>
        public int AddScore(int score)
        {
            Score += score;
            return Score;
        }

        public void ResetScore()
        {
            Score = 0;
        }
    }
}
