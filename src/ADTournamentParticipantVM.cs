/*
 * Wraps one tournament participant for the screen. The constructor stores the participant and
 * calls Refresh, which first calls RefreshValues for the name and then copies the number and
 * score, so all three are filled before any view binds. With no participant the slot shows an
 * empty name, number -1 and score 0. Each setter raises a change notification only when the value
 * really differs. Nothing in this class ever sets IsDead, so its owner has to set it.
 */
using TaleWorlds.Library;

namespace ArmsDealer
{
    /// <summary>
    /// One fighter on the tournament screen: number, name and score, and whether the fighter is out
    /// of the current match. Made with no participant it is an empty slot.
    /// </summary>
    public class ADTournamentParticipantVM : ViewModel
    {
        /// <summary>
        /// Fixed at construction and may be null; every read below checks for that before touching
        /// the character.
        /// </summary>
        public ADTournamentParticipant Participant { get; }

        public ADTournamentParticipantVM(ADTournamentParticipant participant = null)
        {
            this.Participant = participant;
            // Calls Refresh rather than RefreshValues, so the number and score are filled as well
            // as the name.
            this.Refresh();
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            // Reads the character's name text again on each call; an empty slot gets an empty
            // string rather than null.
            this.Name = this.Participant != null ? this.Participant.Character.Name.ToString() : "";
        }

        /// <summary>
        /// Reads the participant's number and score again.
        /// </summary>
        public void Refresh()
        {
            this.RefreshValues();
            // -1 marks an empty slot, while a real participant's Number is copied unchanged.
            this.Number = this.Participant != null ? this.Participant.Number : -1;
            this.Score = this.Participant != null ? this.Participant.Score : 0;
        }

        [DataSourceProperty]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (value != this._name)
                {
                    this._name = value;
                    // Because of the inequality check above, calling Refresh again with unchanged
                    // data raises no events.
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public int Number
        {
            get
            {
                return this._number;
            }
            set
            {
                if (value != this._number)
                {
                    this._number = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public int Score
        {
            get
            {
                return this._score;
            }
            set
            {
                if (value != this._score)
                {
                    this._score = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public bool IsDead
        {
            get
            {
                return this._isDead;
            }
            set
            {
                if (value != this._isDead)
                {
                    this._isDead = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        private string _name;
        private int _number;
        private int _score;
        /// <summary>
        /// Starts false and stays false until the owner sets IsDead.
        /// </summary>
        private bool _isDead;
    }
}
