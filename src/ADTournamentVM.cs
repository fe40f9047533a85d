/*
 * Backs a tournament screen by mirroring the state of an ADFightTournamentMissionLogic into
 * bindable properties. The constructor wraps the logic's first four rounds in round view models,
 * subscribes to the logic's TournamentEnd event and builds a 16-entry participant selector;
 * picking an entry sets the wager from that participant's level. The Execute methods forward each
 * button press to the logic and then re-read its state, mostly through Refresh, which finds the
 * view model of the logic's current match. Starting or skipping any match clears canPlaceTeaCost,
 * and nothing sets it back, so betting is only possible before the first match is played. While a
 * match runs, OnAgentRemoved marks the matching participant view models as dead.
 */
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using SandBox.View.Missions;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer
{
    public class ADTournamentVM : ViewModel
    {
        /// <summary>
        /// Invoked right after a match is started from this screen, in both ExecuteJoinTournament
        /// and ExecuteWatchRound.
        /// </summary>
        public Action DisableUI { get; }
        public ADFightTournamentMissionLogic TournamentBehavior { get; }

        /// <summary>
        /// Holds Round1 to Round4 in order, so an index here lines up with the logic's
        /// CurrentRoundIndex and with TournamentBehavior.Rounds.
        /// </summary>
        private readonly List<ADTournamentRoundVM> _rounds;

        /// <summary>
        /// Starts at -1 so that the first Refresh always differs from it, runs the ActiveRoundIndex
        /// setter and triggers RefreshBetProperties, even when the logic is at round 0.
        /// </summary>
        private int _activeRoundIndex = -1;
        /// <summary>
        /// -1 until a participant is chosen in the selector, which then sets it to that
        /// participant's level times 2000.
        /// </summary>
        private int _wageredDenars = -1;
        /// <summary>
        /// One-based participant number taken from the selector; it stays -1 until the selector's
        /// change callback has run, and ExecuteBet passes whatever value it holds.
        /// </summary>
        private int ParticipantNumber = -1;
        /// <summary>
        /// Cleared by join, watch and skip, and never set back, so IsBetButtonEnabled stays false
        /// after the first match action.
        /// </summary>
        private bool canPlaceTeaCost = true;
        public ADTournamentVM(Action disableUI, ADFightTournamentMissionLogic tournamentBehavior)
        {
            DisableUI = disableUI;
            CurrentMatch = new ADTournamentMatchVM();
            this.Round1 = new ADTournamentRoundVM();
            this.Round2 = new ADTournamentRoundVM();
            this.Round3 = new ADTournamentRoundVM();
            this.Round4 = new ADTournamentRoundVM();
            // The list must be built before the initialization loop and before Refresh, because
            // both index into it.
            this._rounds = new List<ADTournamentRoundVM> { this.Round1, this.Round2, this.Round3, this.Round4 };
            this._tournamentWinner = new ADTournamentParticipantVM();
            this.TournamentBehavior = tournamentBehavior;
            // Each round view model is bound to the logic round with the same index, so the logic
            // must expose at least four rounds.
            for (int i = 0; i < this._rounds.Count; i++)
            {
                // The round caption is looked up with the zero-based index as the text variation,
                // for example variation "0" for the first round.
                this._rounds[i].Initialize(this.TournamentBehavior.Rounds[i], GameTexts.FindText("str_tournament_round", i.ToString()));
            }
            // Refresh runs only after TournamentBehavior and the rounds are set, because it reads
            // CurrentRoundIndex and searches _rounds.
            this.Refresh();
            this.TournamentBehavior.TournamentEnd += this.OnTournamentEnd;
            List<string> roundNameList = new List<string> {};
            // Builds 16 labels for participant numbers 1 to 16, so selector index i stands for
            // participant Number i + 1.
            for (int i = 1; i <= 16; i++)
            {
                roundNameList.Add(i.ToString()+"号参赛者");
            }
            // The selector starts on index 0, the first participant, and reports later changes to
            // OnSelectionOptionValueChanged.
            SelectionSelector = new SelectorVM<SelectorItemVM>(roundNameList, 0, OnSelectionOptionValueChanged);
            this.RefreshValues();
        }
        public void OnSelectionOptionValueChanged(SelectorVM<SelectorItemVM> selector)
        {
            // The selector is zero-based and participant numbers start at 1, so index 3 selects
            // participant 4.
            ParticipantNumber = selector.SelectedIndex+1;
            var participant = TournamentBehavior.Participants.ToList().Find(l => l.Number == ParticipantNumber);
            // The wager is the character's level times 2000, so a level 12 participant gives 12 ×
            // 2000 = 24000; the cast to int drops any fraction.
            WageredDenars = (int)(participant.Character.Level *2000f);
        }

        /// <summary>
        /// Reloads every caption and the total stake, then passes the refresh down to the four
        /// rounds, the current match and the winner, skipping any that are null.
        /// </summary>
        public override void RefreshValues()
        {
            base.RefreshValues();
            this.LeaveText = GameTexts.FindText("str_tournament_leave", null).ToString();
            this.SkipRoundText = GameTexts.FindText("str_tournament_skip_round", null).ToString();
            this.WatchRoundText = GameTexts.FindText("str_tournament_watch_round", null).ToString();
            this.JoinTournamentText = "指挥战斗";
            this.ExchangeText = "赛前交流";
            this.AcceptText = GameTexts.FindText("str_accept").ToString();
            this.CancelText = GameTexts.FindText("str_cancel").ToString();
            this.BetDescriptionText = "您可以在赛前请一名指定参赛者喝茶，并进行充分的交流。在您支付茶水费之后，他将在比赛中听从您的指挥。"; 
            this.BetOddsText = "该选手的茶水费";
            // Sets a global text variable so localized strings that use SETTLEMENT_NAME show this
            // tournament's settlement.
            MBTextManager.SetTextVariable("SETTLEMENT_NAME", this.TournamentBehavior.Settlement.Name, false);
            this.TournamentTitle = this.TournamentBehavior.Settlement.Name + "比武大会";
            // The total stake is read from the logic's TotalBet each time this runs, so it is only
            // as current as the last RefreshValues call.
            TextObject textObject = new TextObject("{=adMatchTotalStake}Total Stake: {AD_MATCH_TOTAL_STAKE}", null);
            textObject.SetTextVariable("AD_MATCH_TOTAL_STAKE", this.TournamentBehavior.TotalBet);
            this.TotalBetText = textObject.ToString();
            ADTournamentRoundVM round = this.Round1;
            if (round != null)
            {
                round.RefreshValues();
            }
            round = this.Round2;
            if (round != null)
            {
                round.RefreshValues();
            }
            round = this.Round3;
            if (round != null)
            {
                round.RefreshValues();
            }
            round = this.Round4;
            if (round != null)
            {
                round.RefreshValues();
            }
            // Reads the backing field directly rather than the CurrentMatch property.
            ADTournamentMatchVM currentMatch = this._currentMatch;
            if (currentMatch != null)
            {
                currentMatch.RefreshValues();
            }
            ADTournamentParticipantVM tournamentWinner = this._tournamentWinner;
            // The winner comes last, so returning here on null only skips the winner's refresh.
            if (tournamentWinner == null)
            {
                return;
            }
            tournamentWinner.RefreshValues();
        }


        /// <summary>
        /// Places the bet with the selected participant number and wager, then shows the
        /// participant number and tea cost recorded by the logic, not the values held here.
        /// </summary>
        public void ExecuteBet()
        {
            TournamentBehavior.PlaceTeaCost(ParticipantNumber, WageredDenars);
            TextObject textObject = new TextObject("{=adMatchTeaCost}", null);
            textObject.SetTextVariable("AD_MY_TEA_NUMBER", TournamentBehavior.ParticipantNumber);
            textObject.SetTextVariable("AD_MATCH_TEA_COST", this.TournamentBehavior.TeaCost);
            TeaCostText = textObject.ToString();
            // IsShowTeaCost has no backing field and is computed from the logic's
            // ParticipantNumber, so it must be re-raised once PlaceTeaCost has run.
            OnPropertyChanged("IsShowTeaCost");
            // Re-evaluating the bet properties updates the gold total and lets IsBetButtonEnabled
            // turn false once the logic holds a participant number other than -1.
            RefreshBetProperties();
            Refresh();
        }
        /// <summary>
        /// Starts the current match with true passed to StartMatch, while ExecuteWatchRound passes
        /// false; apart from that the two methods follow the same steps.
        /// </summary>
        public void ExecuteJoinTournament()
        {
            this.canPlaceTeaCost = false;
            this.TournamentBehavior.StartMatch(true);
            // Setting this to true makes OnAgentRemoved start marking participants as dead for
            // this match.
            this.IsCurrentMatchActive = true;
            this.CurrentMatch.Refresh(true);
            // The CurrentMatch setter uses state 2 for the outgoing match and 1 for the incoming
            // one; a started match is given 3 here.
            this.CurrentMatch.State = 3;
            this.DisableUI();
            this.IsCurrentMatchActive = true;
        }
        public void ExecuteWatchRound()
        {
            this.canPlaceTeaCost = false;
            this.TournamentBehavior.StartMatch(false);
            this.IsCurrentMatchActive = true;
            this.CurrentMatch.Refresh(true);
            this.CurrentMatch.State = 3;
            this.DisableUI();
            this.IsCurrentMatchActive = true;
        }
        /// <summary>
        /// Asks the logic to skip only while a current match exists, but refreshes in every case,
        /// so pressing it after the tournament still refreshes the view.
        /// </summary>
        public void ExecuteSkipRound()
        {
            this.canPlaceTeaCost = false;
            if (this.IsTournamentIncomplete)
            {
                this.TournamentBehavior.SkipMatch(false);
            }
            this.Refresh();
        }
        public void ExecuteLeave()
        {
            Mission.Current.EndMission();
        }

        /// <summary>
        /// Shows the main hero's gold and re-raises IsBetButtonEnabled, which depends on that gold
        /// being above zero.
        /// </summary>
        private void RefreshBetProperties()
        {
            TextObject textObject = new TextObject("{=adMatchTotal}Total: {AD_MATCH_TOTAL}", null);
            textObject.SetTextVariable("AD_MATCH_TOTAL", Hero.MainHero.Gold);
            TotalDenarsText = textObject.ToString();
            OnPropertyChanged("IsBetButtonEnabled");
        }
        /// <summary>
        /// Called from the ActiveRoundIndex setter with the old index and then the new one, before
        /// the new index is stored.
        /// </summary>
        private void OnNewRoundStarted(int prevRoundIndex, int currentRoundIndex)
        {
        }
        /// <summary>
        /// Re-syncs the view with the logic after any change: the current match view model, the
        /// active round, and the computed properties that have no setters of their own.
        /// </summary>
        public void Refresh()
        {
            // Resets the running flag, so agent removals are ignored until a match is started
            // again.
            this.IsCurrentMatchActive = false;
            // Finds the valid match view model in the logic's current round that wraps the logic's
            // CurrentMatch; Find gives null when no valid view model wraps it.
            ADTournamentMatchVM match = _rounds[TournamentBehavior.CurrentRoundIndex].Matches.Find((ADTournamentMatchVM m) => m.IsValid && m.Match == TournamentBehavior.CurrentMatch);
            // Assigning CurrentMatch retires the previous match and may initialize the next round,
            // so it happens before ActiveRoundIndex changes.
            CurrentMatch = match;
            ActiveRoundIndex = TournamentBehavior.CurrentRoundIndex;
            // These four properties are computed on read, so listeners only see new values when
            // they are raised explicitly here.
            OnPropertyChanged("IsTournamentIncomplete");
            OnPropertyChanged("IsJoinTournament");
            OnPropertyChanged("InitializationOver");
            OnPropertyChanged("IsBetButtonEnabled");
        }
        /// <summary>
        /// Handles the logic's TournamentEnd event by choosing the winner's view model from the
        /// last valid match of Round4, then showing the winner text and marking the tournament as
        /// over.
        /// </summary>
        private void OnTournamentEnd()
        {
            ADTournamentParticipantVM[] customRankingVMs = (from p in Round4.Matches.Last((ADTournamentMatchVM m) => m.IsValid).GetParticipants() select p).ToArray<ADTournamentParticipantVM>();
            // First throws InvalidOperationException if no participant in that match is the
            // logic's Winner.
            TournamentWinner = customRankingVMs.First((ADTournamentParticipantVM p) => p.Participant == TournamentBehavior.Winner);
            TournamentWinner.Refresh();
            TextObject textObject = new TextObject("{=adMatchWinText}", null);
            // The winner's participant number fills the AD_CHAMPION_NUMBER variable of the
            // localized winner text.
            textObject.SetTextVariable("AD_CHAMPION_NUMBER", TournamentBehavior.Winner.Number);
            
            WinnerText = textObject.ToString();
            IsOver = true;
            // The gold total is refreshed here because it can change by the end of the tournament.
            RefreshBetProperties();

        }
        /// <summary>
        /// Only human agents that leave while a match is running are counted; the agent's
        /// Origin.UniqueSeed is used to find its participant in the current match.
        /// </summary>
        public void OnAgentRemoved(Agent agent)
        {
            if (IsCurrentMatchActive && agent.IsHuman)
            {
                ADTournamentParticipant participant = CurrentMatch.Match.GetParticipant(agent.Origin.UniqueSeed);
                // First throws if the current match view model has no entry for that participant.
                CurrentMatch.GetParticipants().First((ADTournamentParticipantVM p) => p.Participant == participant).IsDead = true;
            }
        }
        [DataSourceProperty]
        public SelectorVM<SelectorItemVM> SelectionSelector
        {
            get
            {
                return _selectionSelector;
            }
            set
            {
                if (value != _selectionSelector)
                {
                    _selectionSelector = value;
                    OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public ADTournamentParticipantVM TournamentWinner
        {
            get
            {
                return this._tournamentWinner;
            }
            set
            {
                if (value != this._tournamentWinner)
                {
                    this._tournamentWinner = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        /// <summary>
        /// True only when no match action has happened yet, the logic has no participant number
        /// recorded (-1), and the main hero has gold; for example, 0 gold disables the button.
        /// </summary>
        [DataSourceProperty]
        public bool IsBetButtonEnabled
        {
            get
            {
                return canPlaceTeaCost && this.TournamentBehavior.ParticipantNumber == -1 && Hero.MainHero.Gold > 0;
            }
        }
        /// <summary>
        /// Shows the tea cost text once the logic holds a participant number other than -1.
        /// </summary>
        [DataSourceProperty]
        public bool IsShowTeaCost
        {
            get
            {
                return this.TournamentBehavior.ParticipantNumber != -1;
            }
        }
        [DataSourceProperty]
        public string ExchangeText
        {
            get
            {
                return this._exchangeText;
            }
            set
            {
                if (value != this._exchangeText)
                {
                    this._exchangeText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string BetDescriptionText
        {
            get
            {
                return this._betDescriptionText;
            }
            set
            {
                if (value != this._betDescriptionText)
                {
                    this._betDescriptionText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public int WageredDenars
        {
            get
            {
                return this._wageredDenars;
            }
            set
            {
                if (value != this._wageredDenars)
                {
                    this._wageredDenars = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string BetOddsText
        {
            get
            {
                return this._betOddsText;
            }
            set
            {
                if (value != this._betOddsText)
                {
                    this._betOddsText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string TeaCostText
        {
            get
            {
                return this._teaCostText;
            }
            set
            {
                if (value != this._teaCostText)
                {
                    this._teaCostText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string CurrentExpectedDenarsText
        {
            get
            {
                return this._currentExpectedDenarsText;
            }
            set
            {
                if (value != this._currentExpectedDenarsText)
                {
                    this._currentExpectedDenarsText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string TotalDenarsText
        {
            get
            {
                return this._totalDenarsText;
            }
            set
            {
                if (value != this._totalDenarsText)
                {
                    this._totalDenarsText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string AcceptText
        {
            get
            {
                return this._acceptText;
            }
            set
            {
                if (value != this._acceptText)
                {
                    this._acceptText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string CancelText
        {
            get
            {
                return this._cancelText;
            }
            set
            {
                if (value != this._cancelText)
                {
                    this._cancelText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises a notification on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        [DataSourceProperty]
        public bool IsCurrentMatchActive
        {
            get
            {
                return this._isCurrentMatchActive;
            }
            set
            {
                this._isCurrentMatchActive = value;
                base.OnPropertyChangedWithValue(value);
            }
        }

        /// <summary>
        /// Replacing the current match moves the old match to state 2, refreshes it, and
        /// initializes the round after the one that holds the logic's LastMatch; the new match is
        /// then put in state 1.
        /// </summary>
        [DataSourceProperty]
        public ADTournamentMatchVM CurrentMatch
        {
            get
            {
                return this._currentMatch;
            }
            set
            {
                if (value != this._currentMatch)
                {
                    ADTournamentMatchVM currentMatch = this._currentMatch;
                    // The old match is retired only if it exists and is valid, so the first
                    // assignment and a change away from an invalid match skip the round
                    // initialization.
                    if (currentMatch != null && currentMatch.IsValid)
                    {
                        this._currentMatch.State = 2;
                        this._currentMatch.Refresh(false);
                        // Finds which round view model contains the logic's last played match.
                        int roundIndex = this._rounds.FindIndex((ADTournamentRoundVM r) => r.Matches.Any((ADTournamentMatchVM m) => m.Match == TournamentBehavior.LastMatch));
                        // With four logic rounds, a last match in round index 3 gives 3 < 3, which
                        // is false, so nothing is initialized; if no round contains it, FindIndex
                        // returns -1 and _rounds[0] is initialized.
                        if (roundIndex < TournamentBehavior.Rounds.Length - 1)
                        {
                            this._rounds[roundIndex + 1].Initialize();
                        }
                    }
                    this._currentMatch = value;
                    base.OnPropertyChangedWithValue(value);
                    if (_currentMatch != null)
                    {
                        // Marks the newly selected match with state 1; a null value leaves no
                        // match in that state.
                        this._currentMatch.State = 1;
                    }
                }
            }
        }
        /// <summary>
        /// True while the logic reports a current match, or when there is no logic; the empty
        /// setter only satisfies the binding.
        /// </summary>
        [DataSourceProperty]
        public bool IsTournamentIncomplete
        {
            get
            {
                return TournamentBehavior == null || TournamentBehavior.CurrentMatch != null;
            }
            set { }
        }
        /// <summary>
        /// False when there is no current match; otherwise it reports the match's
        /// HasTeaParticipating result.
        /// </summary>
        [DataSourceProperty]
        public bool IsJoinTournament
        {
            get
            {
                if (TournamentBehavior.CurrentMatch == null) return false;
                return TournamentBehavior.CurrentMatch.HasTeaParticipating();
            }
            set { }
        }
        /// <summary>
        /// A change of round first calls OnNewRoundStarted with the old and new index, then stores
        /// and announces the new value and refreshes the bet properties.
        /// </summary>
        [DataSourceProperty]
        public int ActiveRoundIndex
        {
            get
            {
                return this._activeRoundIndex;
            }
            set
            {
                if (value != this._activeRoundIndex)
                {
                    this.OnNewRoundStarted(this._activeRoundIndex, value);
                    this._activeRoundIndex = value;
                    base.OnPropertyChangedWithValue(value);
                    this.RefreshBetProperties();
                }
            }
        }
        [DataSourceProperty]
        public string JoinTournamentText
        {
            get
            {
                return this._joinTournamentText;
            }
            set
            {
                if (value != this._joinTournamentText)
                {
                    this._joinTournamentText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string SkipRoundText
        {
            get
            {
                return this._skipRoundText;
            }
            set
            {
                if (value != this._skipRoundText)
                {
                    this._skipRoundText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string WatchRoundText
        {
            get
            {
                return this._watchRoundText;
            }
            set
            {
                if (value != this._watchRoundText)
                {
                    this._watchRoundText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string LeaveText
        {
            get
            {
                return this._leaveText;
            }
            set
            {
                if (value != this._leaveText)
                {
                    this._leaveText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        /// <summary>
        /// Round1 to Round4 are the same objects as the entries of _rounds, so replacing one
        /// through its setter would leave _rounds pointing at the old object.
        /// </summary>
        [DataSourceProperty]
        public ADTournamentRoundVM Round1
        {
            get
            {
                return this._round1;
            }
            set
            {
                if (value != this._round1)
                {
                    this._round1 = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public ADTournamentRoundVM Round2
        {
            get
            {
                return this._round2;
            }
            set
            {
                if (value != this._round2)
                {
                    this._round2 = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public ADTournamentRoundVM Round3
        {
            get
            {
                return this._round3;
            }
            set
            {
                if (value != this._round3)
                {
                    this._round3 = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public ADTournamentRoundVM Round4
        {
            get
            {
                return this._round4;
            }
            set
            {
                if (value != this._round4)
                {
                    this._round4 = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        /// <summary>
        /// Always true; Refresh raises it so that bindings read it once the view model has been set
        /// up.
        /// </summary>
        [DataSourceProperty]
        public bool InitializationOver
        {
            get { return true; }
        }
        [DataSourceProperty]
        public string TotalBetText
        {
            get
            {
                return this._totalBetText;
            }
            set
            {
                if (value != this._totalBetText)
                {
                    this._totalBetText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string WinnerText
        {
            get
            {
                return this._winnerText;
            }
            set
            {
                if (value != this._winnerText)
                {
                    this._winnerText = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        [DataSourceProperty]
        public string TournamentTitle
        {
            get
            {
                return this._tournamentTitle;
            }
            set
            {
                if (value != this._tournamentTitle)
                {
                    this._tournamentTitle = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        /// <summary>
        /// Set to true only by OnTournamentEnd.
        /// </summary>
        [DataSourceProperty]
        public bool IsOver
        {
            get
            {
                return this._isOver;
            }
            set
            {
                if (this._isOver != value)
                {
                    this._isOver = value;
                    base.OnPropertyChangedWithValue(value);
                }
            }
        }
        private string _joinTournamentText;

        private string _skipRoundText;

        private string _watchRoundText;

        private string _leaveText;


        /// <summary>
        /// Read directly by RefreshValues, and changed only through the CurrentMatch setter so that
        /// the previous match is retired first.
        /// </summary>
        private ADTournamentMatchVM _currentMatch;

        private bool _isCurrentMatchActive;

        private string _betDescriptionText;

        private string _betOddsText;

        private string _teaCostText;

        private string _currentExpectedDenarsText;

        private string _totalDenarsText;

        private string _acceptText;

        private string _cancelText;

        private string _exchangeText;


        private ADTournamentRoundVM _round1;

        private ADTournamentRoundVM _round2;

        private ADTournamentRoundVM _round3;

        private ADTournamentRoundVM _round4;

        /// <summary>
        /// Given an empty participant view model in the constructor, and replaced by the real
        /// winner when the tournament ends.
        /// </summary>
        private ADTournamentParticipantVM _tournamentWinner;

        private string _tournamentTitle;
        private string _totalBetText;
        private string _winnerText;
        private bool _isOver;
        private SelectorVM<SelectorItemVM> _selectionSelector;
    }
}
