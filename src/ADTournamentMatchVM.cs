using System.Collections.Generic;
using TaleWorlds.Library;

namespace ArmsDealer
{
    /// <summary>
    /// One match on the tournament screen: its fighters and its state, which ADTournamentVM sets (1 is
    /// newly current, 2 is finished, 3 is being fought). Made with no match it is an empty slot.
    /// </summary>
    public class ADTournamentMatchVM : ViewModel
    {
        public ADTournamentMatch Match { get; }

        public ADTournamentMatchVM(ADTournamentMatch match = null)
        {
            this.Match = match;
            this.Participants = new MBBindingList<ADTournamentParticipantVM>();
            this.Refresh(true);
        }

        public IEnumerable<ADTournamentParticipantVM> GetParticipants()
        {
            return this.Participants;
        }

        /// <summary>
        /// With forceRefresh the fighter rows are made again from the match, whose line-up grows as
        /// earlier matches send on their winners; otherwise the rows only read their numbers and
        /// scores again.
        /// </summary>
        public void Refresh(bool forceRefresh)
        {
            if (forceRefresh)
            {
                this.Participants.Clear();
                if (this.Match != null)
                {
                    foreach (ADTournamentParticipant participant in this.Match.Participants)
                    {
                        this.Participants.Add(new ADTournamentParticipantVM(participant));
                    }
                }
                return;
            }
            this.Participants.ApplyActionOnAllItems(p => p.Refresh());
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            this.Participants.ApplyActionOnAllItems(p => p.RefreshValues());
        }

        [DataSourceProperty]
        public bool IsValid => this.Match != null;

        [DataSourceProperty]
        public MBBindingList<ADTournamentParticipantVM> Participants { get; }

        [DataSourceProperty]
        public int State
        {
            get
            {
                return this._state;
            }
            set
            {
                if (value != this._state)
                {
                    this._state = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        private int _state;
    }
}
