using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    /// <summary>
    /// One round on the tournament screen: its name and a row for each of its matches. It is empty
    /// until initialized with its round.
    /// </summary>
    public class ADTournamentRoundVM : ViewModel
    {
        private TextObject _roundName;

        public ADTournamentRoundVM()
        {
            this.Matches = new List<ADTournamentMatchVM>();
        }

        public void Initialize(ADTournamentRound round, TextObject name)
        {
            this._roundName = name;
            this.Matches = round.Matches.Select(m => new ADTournamentMatchVM(m)).ToList();
            this.RefreshValues();
        }

        /// <summary>
        /// Makes the match rows' fighters again, once winners of the round before have come on.
        /// </summary>
        public void Initialize()
        {
            this.Matches.ForEach(m => m.Refresh(true));
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            this.Name = this._roundName != null ? this._roundName.ToString() : "";
            this.Matches.ForEach(m => m.RefreshValues());
        }

        [DataSourceProperty]
        public List<ADTournamentMatchVM> Matches
        {
            get
            {
                return this._matches;
            }
            private set
            {
                if (value != this._matches)
                {
                    this._matches = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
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
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        private List<ADTournamentMatchVM> _matches;
        private string _name;
    }
}
