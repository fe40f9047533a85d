/*
 * View model for a four-round tournament screen backed by ADFightTournamentMissionLogic. The
 * constructor binds four round view models to the logic's first four rounds and fills a selector
 * with sixteen participant numbers. Choosing a number prices that participant's tea fee, and
 * ExecuteBet hands the fee to the logic. The join, watch and skip actions drive the logic and then
 * call Refresh. Refresh finds the match view model for the logic's current match, and the
 * CurrentMatch setter closes the previous match and prepares the next round. The logic's
 * TournamentEnd event fills in the champion, and any start or skip action permanently disables the
 * tea bet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.MissionLogics;
using SandBox.ViewModelCollection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ScreenSystem;

namespace ArmsDealer.ViewModels
{
	public class ADTournamentVM : ViewModel
	{
		/// <summary>
		/// The logic must expose at least four rounds, because Rounds[0] through Rounds[3] are
		/// indexed here. Refresh runs before RefreshValues, so the current match exists before the
		/// texts and child view models are refreshed.
		/// </summary>
		public ADTournamentVM(Action disableUI, ADFightTournamentMissionLogic tournamentMissionLogic)
		{
			this.DisableUI = disableUI;
			this.TournamentMissionLogic = tournamentMissionLogic;
			this._currentMatch = new ADTournamentMatchVM();
			this._round1 = new ADTournamentRoundVM();
			this._round2 = new ADTournamentRoundVM();
			this._round3 = new ADTournamentRoundVM();
			this._round4 = new ADTournamentRoundVM();
			this._rounds = new List<ADTournamentRoundVM>
			{
				this._round1,
				this._round2,
				this._round3,
				this._round4
			};
			this._tournamentWinner = new ADTournamentParticipantVM();
			for (int i = 0; i < this._rounds.Count; i++)
			{
				// The round label text is looked up with the zero-based index as its variant, from
				// "0" to "3".
				this._rounds[i].Initialize(this.TournamentMissionLogic.Rounds[i], GameTexts.FindText("str_tournament_round", i.ToString()));
			}
			// The labels are numbered 1 to 16, so selector index 0 stands for participant 1.
			List<string> list = (from n in Enumerable.Range(1, 16)
			select string.Format("{0}号参赛者", n)).ToList<string>();
			this.SelectionSelector = new SelectorVM<SelectorItemVM>(list, 0, new Action<SelectorVM<SelectorItemVM>>(this.OnSelectionOptionValueChanged));
			this.TournamentMissionLogic.TournamentEnd += new Action(this.OnTournamentEnd);
			this.Refresh();
			this.RefreshValues();
		}

		/// <summary>
		/// The participant number is the selected index plus one. The fee is the character's level
		/// times 2000, truncated to an int; for example, level 12 gives 24000. If no participant
		/// carries that number, WageredDenars keeps its previous value, which starts at -1.
		/// </summary>
		public void OnSelectionOptionValueChanged(SelectorVM<SelectorItemVM> selector)
		{
			this.ParticipantNumber = selector.SelectedIndex + 1;
			ADTournamentParticipant adtournamentParticipant = this.TournamentMissionLogic.Participants.FirstOrDefault((ADTournamentParticipant p) => p.Number == this.ParticipantNumber);
			bool flag = adtournamentParticipant != null;
			if (flag)
			{
				this.WageredDenars = (int)((float)adtournamentParticipant.Character.Level * 2000f);
			}
		}

		/// <summary>
		/// Rebuilds every localized string. SETTLEMENT_NAME is set both as a global text variable
		/// and on the title's own text object. The round, match and winner children are then
		/// refreshed, each after a null check.
		/// </summary>
		public override void RefreshValues()
		{
			base.RefreshValues();
			this.LeaveText = new TextObject("{=adTournamentLeave}Leave Tournament", null).ToString();
			this.SkipRoundText = new TextObject("{=adTournamentSkipRound}Skip Round", null).ToString();
			this.WatchRoundText = new TextObject("{=adTournamentWatchRound}Watch Round", null).ToString();
			this.JoinTournamentText = new TextObject("{=adTournamentJoin}Command Battle", null).ToString();
			this.ExchangeText = new TextObject("{=adTournamentExchange}Pre-Match Exchange", null).ToString();
			this.AcceptText = new TextObject("{=adTournamentAccept}Accept", null).ToString();
			this.CancelText = new TextObject("{=adTournamentCancel}Cancel", null).ToString();
			this.BetDescriptionText = new TextObject("{=adTournamentBetDescription}You can invite a specific participant for tea before the match and have a thorough exchange. After paying the tea fee, they will follow your commands in the match.", null).ToString();
			this.BetOddsText = new TextObject("{=adTournamentBetOdds}This participant's tea fee", null).ToString();
			MBTextManager.SetTextVariable("SETTLEMENT_NAME", this.TournamentMissionLogic.Settlement.Name, false);
			this.TournamentTitle = new TextObject("{=adTournamentTitle}{SETTLEMENT_NAME} Tournament", null).SetTextVariable("SETTLEMENT_NAME", this.TournamentMissionLogic.Settlement.Name).ToString();
			this.TotalBetText = new TextObject("{=adMatchTotalStake}Total Stake: {AD_MATCH_TOTAL_STAKE}", null).SetTextVariable("AD_MATCH_TOTAL_STAKE", this.TournamentMissionLogic.TotalBet).ToString();
			ADTournamentRoundVM round = this._round1;
			if (round != null)
			{
				round.RefreshValues();
			}
			ADTournamentRoundVM round2 = this._round2;
			if (round2 != null)
			{
				round2.RefreshValues();
			}
			ADTournamentRoundVM round3 = this._round3;
			if (round3 != null)
			{
				round3.RefreshValues();
			}
			ADTournamentRoundVM round4 = this._round4;
			if (round4 != null)
			{
				round4.RefreshValues();
			}
			ADTournamentMatchVM currentMatch = this._currentMatch;
			if (currentMatch != null)
			{
				currentMatch.RefreshValues();
			}
			ADTournamentParticipantVM tournamentWinner = this._tournamentWinner;
			if (tournamentWinner != null)
			{
				tournamentWinner.RefreshValues();
			}
		}

		/// <summary>
		/// The tea text reads ParticipantNumber and TeaCost back from the logic rather than from
		/// the local fields, so it shows what the logic actually recorded. IsShowTeaCost is raised
		/// by hand because its value depends on the logic and not on a field of this view model.
		/// </summary>
		public void ExecuteBet()
		{
			this.TournamentMissionLogic.PlaceTeaCost(this.ParticipantNumber, this.WageredDenars);
			this.TeaCostText = new TextObject("{=adMatchTeaCost}", null).SetTextVariable("AD_MY_TEA_NUMBER", this.TournamentMissionLogic.ParticipantNumber).SetTextVariable("AD_MATCH_TEA_COST", this.TournamentMissionLogic.TeaCost).ToString();
			base.OnPropertyChanged("IsShowTeaCost");
			this.RefreshBetProperties();
			this.Refresh();
		}

		/// <summary>
		/// Same steps as ExecuteWatchRound, except that StartMatch receives true. The match state
		/// is set to MissionRunning after the match refresh, and DisableUI is called last, once the
		/// view model is already in its running state.
		/// </summary>
		public void ExecuteJoinTournament()
		{
			this.canPlaceTeaCost = false;
			this.TournamentMissionLogic.StartMatch(true);
			this.IsCurrentMatchActive = true;
			this.CurrentMatch.Refresh(true);
			this.CurrentMatch.State = ADMatchState.MissionRunning;
			Action disableUI = this.DisableUI;
			if (disableUI != null)
			{
				disableUI();
			}
		}

		public void ExecuteWatchRound()
		{
			this.canPlaceTeaCost = false;
			this.TournamentMissionLogic.StartMatch(false);
			this.IsCurrentMatchActive = true;
			this.CurrentMatch.Refresh(true);
			this.CurrentMatch.State = ADMatchState.MissionRunning;
			Action disableUI = this.DisableUI;
			if (disableUI != null)
			{
				disableUI();
			}
		}

		/// <summary>
		/// Skips only while the logic still has a current match. Refresh runs either way so the
		/// bindings catch up, and the bet stays disabled afterwards.
		/// </summary>
		public void ExecuteSkipRound()
		{
			this.canPlaceTeaCost = false;
			bool isTournamentIncomplete = this.IsTournamentIncomplete;
			if (isTournamentIncomplete)
			{
				this.TournamentMissionLogic.SkipMatch(false);
			}
			this.Refresh();
		}

		/// <summary>
		/// Does nothing when no mission is current.
		/// </summary>
		public void ExecuteLeave()
		{
			Mission current = Mission.Current;
			if (current != null)
			{
				current.EndMission();
			}
		}

		/// <summary>
		/// Shows the main hero's current gold and makes the bet button re-evaluate, since its
		/// enabled state depends on that gold.
		/// </summary>
		private void RefreshBetProperties()
		{
			this.TotalDenarsText = new TextObject("{=adMatchTotal}Total: {AD_MATCH_TOTAL}", null).SetTextVariable("AD_MATCH_TOTAL", Hero.MainHero.Gold).ToString();
			base.OnPropertyChanged("IsBetButtonEnabled");
		}

		private void OnNewRoundStarted(int prevRoundIndex, int currentRoundIndex)
		{
		}

		/// <summary>
		/// IsCurrentMatchActive is cleared first so OnAgentRemoved ignores removals between
		/// matches. The current round must be 0 to 3. Find returns null when no valid match view
		/// model wraps the logic's current match. Assigning CurrentMatch can close the previous
		/// match and initialize the next round, and it happens before ActiveRoundIndex, whose
		/// setter refreshes the bet texts.
		/// </summary>
		public void Refresh()
		{
			this.IsCurrentMatchActive = false;
			this.CurrentMatch = this._rounds[this.TournamentMissionLogic.CurrentRoundIndex].Matches.Find((ADTournamentMatchVM m) => m.IsValid && m.Match == this.TournamentMissionLogic.CurrentMatch);
			this.ActiveRoundIndex = this.TournamentMissionLogic.CurrentRoundIndex;
			base.OnPropertyChanged("IsTournamentIncomplete");
			base.OnPropertyChanged("IsJoinTournament");
			base.OnPropertyChanged("InitializationOver");
			base.OnPropertyChanged("IsBetButtonEnabled");
		}

		/// <summary>
		/// The champion view model comes from the last valid match of round four, matched against
		/// the logic's Winner. If round four has no valid match, TournamentWinner stays the
		/// placeholder built in the constructor. The champion number shows as 0 when Winner is
		/// null.
		/// </summary>
		private void OnTournamentEnd()
		{
			ADTournamentMatchVM lastOrDefault = this.Round4.Matches.LastOrDefault((ADTournamentMatchVM m) => m.IsValid);
			bool flag = lastOrDefault != null;
			if (flag)
			{
				ADTournamentParticipantVM[] source = lastOrDefault.GetParticipants().ToArray<ADTournamentParticipantVM>();
				this.TournamentWinner = source.FirstOrDefault((ADTournamentParticipantVM p) => p.Participant == this.TournamentMissionLogic.Winner);
				ADTournamentParticipantVM tournamentWinner = this.TournamentWinner;
				if (tournamentWinner != null)
				{
					tournamentWinner.Refresh();
				}
			}
			this.WinnerText = new TextObject("{=adMatchWinText}Champion: Participant {AD_CHAMPION_NUMBER}", null).SetTextVariable("AD_CHAMPION_NUMBER", ((this.TournamentMissionLogic.Winner != null) ? this.TournamentMissionLogic.Winner.Number : 0)).ToString();
			this.IsOver = true;
			this.RefreshBetProperties();
		}

		/// <summary>
		/// Acts only on human agents during a running match. The participant is found through the
		/// agent origin's UniqueSeed, and the matching view model entry is marked dead; agents with
		/// no matching participant are ignored.
		/// </summary>
		public void OnAgentRemoved(Agent agent)
		{
			bool flag = !this.IsCurrentMatchActive || !agent.IsHuman;
			if (!flag)
			{
				ADTournamentParticipant participant = this.CurrentMatch.Match.GetParticipant(agent.Origin.UniqueSeed);
				bool flag2 = participant != null;
				if (flag2)
				{
					this.CurrentMatch.GetParticipants().First((ADTournamentParticipantVM p) => p.Participant == participant).IsDead = true;
				}
			}
		}

		public Action DisableUI { get; }

		public ADFightTournamentMissionLogic TournamentMissionLogic { get; }

		[DataSourceProperty]
		public SelectorVM<SelectorItemVM> SelectionSelector
		{
			get
			{
				return this._selectionSelector;
			}
			set
			{
				bool flag = this._selectionSelector == value;
				if (!flag)
				{
					this._selectionSelector = value;
					base.OnPropertyChangedWithValue<SelectorVM<SelectorItemVM>>(value, "SelectionSelector");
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
				bool flag = this._tournamentWinner == value;
				if (!flag)
				{
					this._tournamentWinner = value;
					base.OnPropertyChangedWithValue<ADTournamentParticipantVM>(value, "TournamentWinner");
				}
			}
		}

		[DataSourceProperty]
		public bool IsBetButtonEnabled
		{
			get
			{
				// All three conditions must hold: no start or skip action has happened yet, the
				// logic has no chosen participant (-1), and the hero has more gold than zero.
				// After a bet the logic holds a number, for example 5, so the button turns off.
				return this.canPlaceTeaCost && this.TournamentMissionLogic.ParticipantNumber == -1 && Hero.MainHero.Gold > 0;
			}
		}

		[DataSourceProperty]
		public bool IsShowTeaCost
		{
			get
			{
				return this.TournamentMissionLogic.ParticipantNumber != -1;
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
				bool flag = this._exchangeText == value;
				if (!flag)
				{
					this._exchangeText = value;
					base.OnPropertyChangedWithValue<string>(value, "ExchangeText");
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
				bool flag = this._betDescriptionText == value;
				if (!flag)
				{
					this._betDescriptionText = value;
					base.OnPropertyChangedWithValue<string>(value, "BetDescriptionText");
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
				bool flag = this._wageredDenars == value;
				if (!flag)
				{
					this._wageredDenars = value;
					base.OnPropertyChangedWithValue(value, "WageredDenars");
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
				bool flag = this._betOddsText == value;
				if (!flag)
				{
					this._betOddsText = value;
					base.OnPropertyChangedWithValue<string>(value, "BetOddsText");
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
				bool flag = this._teaCostText == value;
				if (!flag)
				{
					this._teaCostText = value;
					base.OnPropertyChangedWithValue<string>(value, "TeaCostText");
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
				bool flag = this._currentExpectedDenarsText == value;
				if (!flag)
				{
					this._currentExpectedDenarsText = value;
					base.OnPropertyChangedWithValue<string>(value, "CurrentExpectedDenarsText");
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
				bool flag = this._totalDenarsText == value;
				if (!flag)
				{
					this._totalDenarsText = value;
					base.OnPropertyChangedWithValue<string>(value, "TotalDenarsText");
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
				bool flag = this._acceptText == value;
				if (!flag)
				{
					this._acceptText = value;
					base.OnPropertyChangedWithValue<string>(value, "AcceptText");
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
				bool flag = this._cancelText == value;
				if (!flag)
				{
					this._cancelText = value;
					base.OnPropertyChangedWithValue<string>(value, "CancelText");
				}
			}
		}

		[DataSourceProperty]
		public bool IsCurrentMatchActive
		{
			get
			{
				return this._isCurrentMatchActive;
			}
			// Unlike the other setters, this one raises the change notice even when the value is
			// the same.
			set
			{
				this._isCurrentMatchActive = value;
				base.OnPropertyChangedWithValue(value, "IsCurrentMatchActive");
			}
		}

		[DataSourceProperty]
		public ADTournamentMatchVM CurrentMatch
		{
			get
			{
				return this._currentMatch;
			}
			// When a valid match is replaced, the old one is marked MissionOver and refreshed. The
			// round holding the logic's LastMatch is then located. If that is not the final round
			// (index below Rounds.Length - 1, so 0 to 2 with four rounds), the next round view
			// model is reinitialized to pick up the winners. The new match, if any, starts in
			// BeforeMatch.
			set
			{
				bool flag = this._currentMatch == value;
				if (!flag)
				{
					ADTournamentMatchVM currentMatch = this._currentMatch;
					bool flag2 = currentMatch != null && currentMatch.IsValid;
					if (flag2)
					{
						this._currentMatch.State = ADMatchState.MissionOver;
						this._currentMatch.Refresh(false);
						int num = this._rounds.FindIndex((ADTournamentRoundVM r) => r.Matches.Any((ADTournamentMatchVM m) => m.Match == this.TournamentMissionLogic.LastMatch));
						bool flag3 = num >= 0 && num < this.TournamentMissionLogic.Rounds.Length - 1;
						if (flag3)
						{
							this._rounds[num + 1].Initialize();
						}
					}
					this._currentMatch = value;
					base.OnPropertyChangedWithValue<ADTournamentMatchVM>(value, "CurrentMatch");
					bool flag4 = this._currentMatch != null;
					if (flag4)
					{
						this._currentMatch.State = ADMatchState.BeforeMatch;
					}
				}
			}
		}

		[DataSourceProperty]
		public bool IsTournamentIncomplete
		{
			get
			{
				// True while the logic still has a match to play; the null-conditional makes it
				// false if the logic is absent.
				return this.TournamentMissionLogic?.CurrentMatch != null;
			}
		}

		[DataSourceProperty]
		public bool IsJoinTournament
		{
			get
			{
				ADFightTournamentMissionLogic tournamentMissionLogic = this.TournamentMissionLogic;
				// Offers the command option only when a current match exists and that match
				// reports a tea participant in it.
				return tournamentMissionLogic != null && ((tournamentMissionLogic != null) ? tournamentMissionLogic.CurrentMatch : null) != null && this.TournamentMissionLogic.CurrentMatch.HasTeaParticipating();
			}
		}

		[DataSourceProperty]
		public int ActiveRoundIndex
		{
			get
			{
				return this._activeRoundIndex;
			}
			// The round hook receives the old and new index before the field changes. Bet texts
			// are then refreshed for the new round.
			set
			{
				bool flag = this._activeRoundIndex == value;
				if (!flag)
				{
					this.OnNewRoundStarted(this._activeRoundIndex, value);
					this._activeRoundIndex = value;
					base.OnPropertyChangedWithValue(value, "ActiveRoundIndex");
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
				bool flag = this._joinTournamentText == value;
				if (!flag)
				{
					this._joinTournamentText = value;
					base.OnPropertyChangedWithValue<string>(value, "JoinTournamentText");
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
				bool flag = this._skipRoundText == value;
				if (!flag)
				{
					this._skipRoundText = value;
					base.OnPropertyChangedWithValue<string>(value, "SkipRoundText");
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
				bool flag = this._watchRoundText == value;
				if (!flag)
				{
					this._watchRoundText = value;
					base.OnPropertyChangedWithValue<string>(value, "WatchRoundText");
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
				bool flag = this._leaveText == value;
				if (!flag)
				{
					this._leaveText = value;
					base.OnPropertyChangedWithValue<string>(value, "LeaveText");
				}
			}
		}

		[DataSourceProperty]
		public ADTournamentRoundVM Round1
		{
			get
			{
				return this._round1;
			}
			set
			{
				bool flag = this._round1 == value;
				if (!flag)
				{
					this._round1 = value;
					base.OnPropertyChangedWithValue<ADTournamentRoundVM>(value, "Round1");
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
				bool flag = this._round2 == value;
				if (!flag)
				{
					this._round2 = value;
					base.OnPropertyChangedWithValue<ADTournamentRoundVM>(value, "Round2");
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
				bool flag = this._round3 == value;
				if (!flag)
				{
					this._round3 = value;
					base.OnPropertyChangedWithValue<ADTournamentRoundVM>(value, "Round3");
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
				bool flag = this._round4 == value;
				if (!flag)
				{
					this._round4 = value;
					base.OnPropertyChangedWithValue<ADTournamentRoundVM>(value, "Round4");
				}
			}
		}

		[DataSourceProperty]
		public bool InitializationOver
		{
			get
			{
				// Always true; Refresh raises its change notice so bindings re-read it.
				return true;
			}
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
				bool flag = this._totalBetText == value;
				if (!flag)
				{
					this._totalBetText = value;
					base.OnPropertyChangedWithValue<string>(value, "TotalBetText");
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
				bool flag = this._winnerText == value;
				if (!flag)
				{
					this._winnerText = value;
					base.OnPropertyChangedWithValue<string>(value, "WinnerText");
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
				bool flag = this._tournamentTitle == value;
				if (!flag)
				{
					this._tournamentTitle = value;
					base.OnPropertyChangedWithValue<string>(value, "TournamentTitle");
				}
			}
		}

		[DataSourceProperty]
		public bool IsOver
		{
			get
			{
				return this._isOver;
			}
			set
			{
				bool flag = this._isOver == value;
				if (!flag)
				{
					this._isOver = value;
					base.OnPropertyChangedWithValue(value, "IsOver");
				}
			}
		}

		/// <summary>
		/// Starts at -1 so the first Refresh, which assigns round 0, counts as a change and fires
		/// its notifications.
		/// </summary>
		private int _activeRoundIndex = -1;

		/// <summary>
		/// Stays -1 until a selected number matches a participant.
		/// </summary>
		private int _wageredDenars = -1;

		/// <summary>
		/// Built in the constructor from the four round fields; its index matches the logic's
		/// Rounds index, which Refresh and the CurrentMatch setter rely on.
		/// </summary>
		private readonly List<ADTournamentRoundVM> _rounds;

		private ADTournamentRoundVM _round1;

		private ADTournamentRoundVM _round2;

		private ADTournamentRoundVM _round3;

		private ADTournamentRoundVM _round4;

		private string _joinTournamentText;

		private string _skipRoundText;

		private string _watchRoundText;

		private string _leaveText;

		private ADTournamentMatchVM _currentMatch;

		/// <summary>
		/// The selected number, counted from 1, or -1 before any selection. The logic's own
		/// ParticipantNumber records the choice it accepted.
		/// </summary>
		private int ParticipantNumber = -1;

		/// <summary>
		/// Cleared by join, watch and skip, and never set back to true in this class.
		/// </summary>
		private bool canPlaceTeaCost = true;

		private bool _isCurrentMatchActive;

		private string _betDescriptionText;

		private string _betOddsText;

		private string _teaCostText;

		private string _currentExpectedDenarsText;

		private string _totalDenarsText;

		private string _acceptText;

		private string _cancelText;

		private string _exchangeText;

		private ADTournamentParticipantVM _tournamentWinner;

		private string _tournamentTitle;

		private string _totalBetText;

		private string _winnerText;

		private bool _isOver;

		private SelectorVM<SelectorItemVM> _selectionSelector;
	}
}
