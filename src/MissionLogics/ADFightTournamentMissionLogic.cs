/*
 * Runs a sixteen-entrant betting tournament inside a mission, with the main hero acting as banker.
 * The constructor draws the entrants, and AfterStart builds a four-round bracket, seeds the first
 * round and sets odds and stakes. Matches end through OnMissionTick or SkipMatch; both go through
 * EndCurrentMatch, which moves winners into the next round and advances the round index. After the
 * final round the winner's stake times odds is settled against the whole pool. SpecialManList and
 * _totalBet are filled by CalculateBet and read again when the tournament is settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.MissionLogics
{
    /// <summary>
    /// Holds the bracket, the betting pool and the list of named backers, and settles gold when the
    /// last match ends.
    /// </summary>
    public class ADFightTournamentMissionLogic : MissionLogic, ICameraModeLogic
    {
        private readonly ADFightTournamentGame _tournamentGame;
        private readonly Settlement _settlement;
        /// <summary>
        /// Always RoundCount entries, filled by CreateTournamentTree; entry n holds 16 / 2^n
        /// entrants.
        /// </summary>
        private readonly ADTournamentRound[] _rounds;
        private ADTournamentParticipant[] _participants;
        /// <summary>
        /// Stays -1 until AfterStart sets it to 0, so CurrentRound and CurrentMatch are only usable
        /// after the mission starts.
        /// </summary>
        private int _currentRoundIndex;
        private ADTournamentMatch _lastMatch;
        /// <summary>
        /// Named backers: hot money, the bank and each notable, each tied to one participant
        /// number.
        /// </summary>
        public readonly List<SpecialMan> SpecialManList;

        private readonly Random _random;

        // New variables to save winner and bet info
        private ADTournamentParticipant _winner;
        /// <summary>
        /// The whole pool, including the extra stakes added by CalculateBet; the payout is measured
        /// against it.
        /// </summary>
        private int _totalBet;

        // Public properties for external access
        public ADTournamentParticipant[] Participants => _participants;
        public ADTournamentRound[] Rounds => _rounds;
        public int CurrentRoundIndex => _currentRoundIndex;
        public ADTournamentMatch LastMatch => _lastMatch;
        public ADTournamentRound CurrentRound => _rounds[_currentRoundIndex];
        /// <summary>
        /// Null once the index reaches 3, which marks the current round as the final.
        /// </summary>
        public ADTournamentRound NextRound => _currentRoundIndex < 3 ? _rounds[_currentRoundIndex + 1] : null;
        public ADTournamentMatch CurrentMatch => CurrentRound.CurrentMatch;
        public ADTournamentParticipant Winner => _winner;
        public int TotalBet => _totalBet;
        public Settlement Settlement => _settlement;
        /// <summary>
        /// -1 until PlaceTeaCost records the player's chosen participant.
        /// </summary>
        public int ParticipantNumber { get; private set; } = -1;
        // Event to notify when the tournament ends
        public event Action TournamentEnd;
        
        // Number of rounds and participants
        public const int RoundCount = 4;
        public const int ParticipantCount = 16;
        
        public int TeaCost { get; private set; }

        /// <summary>
        /// Only entrants are chosen here; the bracket and bets wait for AfterStart.
        /// </summary>
        public ADFightTournamentMissionLogic(ADFightTournamentGame tournamentGame, Settlement settlement)
        {
            _tournamentGame = tournamentGame;
            _settlement = settlement;
            _rounds = new ADTournamentRound[RoundCount];
            SpecialManList = new List<SpecialMan>();
            _random = new Random();
            _currentRoundIndex = -1;
            InitializeParticipants();
        }
        
        /// <summary>
        /// Returns Invalid whatever the argument, so no camera lock mode is supplied.
        /// </summary>
        public SpectatorCameraTypes GetMissionCameraLockMode(bool lockedToMainPlayer) =>
            SpectatorCameraTypes.Invalid;

        /// <summary>
        /// Base betting rate per level; any level other than LOW or MIDDLE gets 0.4.
        /// </summary>
        public float GetRateByGameLevel(TournamentGameLevel gameLevel)
        {
            switch (gameLevel)
            {
                case TournamentGameLevel.LOW:
                    return 0.05f;
                case TournamentGameLevel.MIDDLE:
                    return 0.1f;
                default:
                    return 0.4f;
            }
        }

        private void InitializeParticipants()
        {
            _participants = new ADTournamentParticipant[_tournamentGame.MaximumParticipantCount];
            var selectedParticipants = _tournamentGame.GetParticipantCharacters(_settlement, false).Shuffle().Take(_tournamentGame.MaximumParticipantCount).ToList();
            for (int i = 0; i < selectedParticipants.Count; i++)
            {
                // The second argument counts up from PlayerIndex, so the first drawn character
                // gets 1, the second 2, and so on.
                _participants[i] = new ADTournamentParticipant(selectedParticipants[i], i + PlayerIndex, default);
            }
        }

        /// <summary>
        /// Order matters: the index must be 0 and the tree built before FillParticipants seeds
        /// _rounds[0], and CalculateBet runs after the participants exist.
        /// </summary>
        public override void AfterStart()
        {
            _currentRoundIndex = 0;
            CreateTournamentTree();
            FillParticipants(_participants.ToList());
            MBTextManager.SetTextVariable("AD_MATCH_PLAYER", Hero.MainHero.Name);
            ADInfo.Display("{=addMsgTournamentStart}{AD_MATCH_PLAYER}: I declare the tournament officially started",
                Colors.Green, "");
            CalculateBet();
        }

        public override void OnMissionTick(float dt)
        {
            var missionController =
                Mission.Current.GetMissionBehaviour<ADTournamentFightMissionController>();

            var currentMatch = CurrentMatch;
            // A match is closed only when it is in the Started state and the controller reports it
            // over; isLeave is false here, so TournamentEnd can fire.
            if (currentMatch?.State == ADTournamentMatch.MatchState.Started && missionController.IsMatchEnded())
            {
                EndCurrentMatch(false);
            }
        }

        public void StartMatch(bool isPlayerJoining)
        {
            CurrentMatch.Start();
            Mission.SetMissionMode(MissionMode.Tournament, true);
            var missionBehavior =
                Mission.Current.GetMissionBehaviour<ADTournamentFightMissionController>();
            // The last argument tells the controller whether this is the final round.
            missionBehavior.StartMatch(CurrentMatch, isPlayerJoining, NextRound == null);
        }

        public void SkipMatch(bool isLeave = false)
        {
            // The match is started before being skipped so that it passes through Started, like a
            // fought match, before EndCurrentMatch closes it.
            CurrentMatch.Start();
            var missionBehavior = Mission.Current.GetMissionBehaviour<ADTournamentFightMissionController>();
            missionBehavior?.SkipMatch(CurrentMatch);
            EndCurrentMatch(isLeave);
        }

        private void EndCurrentMatch(bool isLeave)
        {
            // The match is kept before EndMatch so that its participants and winners can still be
            // read after the round moves on.
            _lastMatch = CurrentMatch;
            CurrentRound.EndMatch();

            var nonWinners = _lastMatch.Participants.Except(_lastMatch.Winners);
            foreach (var participant in nonWinners)
            {
                HandleNonWinnerParticipant(participant);
            }

            var missionBehavior = Mission.Current.GetMissionBehaviour<ADTournamentFightMissionController>();
            missionBehavior?.OnMatchEnded();

            if (NextRound != null)
            {
                // NextRound is read before the index changes, so it is the round after the one
                // just played; IsAssigned stops a winner from being added to it twice.
                var fixUnassigned = _lastMatch.Winners.Where(w => !w.IsAssigned);
                foreach (var winner in fixUnassigned)
                {
                    NextRound.AddParticipant(winner, false);
                    winner.IsAssigned = true;
                }
            }

            // A round is over when it has no current match; indices 0–2 advance, and finishing
            // round 3 settles the tournament.
            if (CurrentRound.CurrentMatch == null)
            {
                if (_currentRoundIndex < 3) { _currentRoundIndex++; }
                else
                {
                    HandleTournamentEnd(isLeave);
                }
            }
        }

        private void HandleNonWinnerParticipant(ADTournamentParticipant participant)
        {
            // Only losers that some backer had bet on produce a message; Next(1,12) picks a text
            // variant from 1 to 11.
            var specialMan = SpecialManList.FirstOrDefault(sm => sm.ParticipantNumber == participant.Number);
            if (specialMan != null)
            {
                MBTextManager.SetTextVariable("AD_SPECIAL_MAN", specialMan.Name);
                ADInfo.Display($"{{=adMsgCreateTournamentLeaveMan{_random.Next(1,12)}}}", "");
            }
        }

        private void HandleTournamentEnd(bool isLeave)
        {
            ADInfo.QuickDisplay("{=adMatchOver}The tournament has ended");
            // Settlement needs a winner; with none, no gold moves and TournamentEnd is not raised.
            _winner = _lastMatch.Winners.FirstOrDefault();
            if (_winner != null)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adMsgTournamentWinner}Congratulations to participant {WINNER_NUMBER} for winning the tournament!", 
                        new Dictionary<string, object> { { "WINNER_NUMBER", _winner.Number } }).ToString(), Colors.Green));
                
                // Find the SpecialMan associated with the winner
                var specialMan = SpecialManList.FirstOrDefault(sm => sm.ParticipantNumber == _winner.Number);
                if (specialMan != null)
                {
                    MBTextManager.SetTextVariable("AD_SPECIAL_MAN", specialMan.Name);
                    ADInfo.Display($"{{=adMsgCreateTournamentWinner{_random.Next(1,12)}}}", "");
                }

                // The winner's stake times odds, minus the pool. Example: stake 1000 at odds 6.25
                // against a 5000 pool gives 1250, which the banker pays. Against an 8000 pool it
                // gives -1750, which the banker keeps. Zero goes to the profit branch and adds
                // nothing.
                int totalWager = (int)(_winner.BetWager * _winner.BetOdds - _totalBet);
                if (totalWager > 0)
                {
                    ProcessWinnerGold(totalWager);
                }
                else
                {
                    Hero.MainHero.ChangeHeroGold(-totalWager);
                    MBTextManager.SetTextVariable("AD_FINISH_MONEY", -totalWager);
                    ADInfo.Display("{=adMsgCreateTournamentReceiveMoney}You acted as the banker for this tournament and earned a profit of {AD_FINISH_MONEY}{GOLD_ICON}",Colors.Green, "");
                }

                // The bank entry has no Hero, so only each hero-backed entry is paid its stake times
                // the odds.
                foreach (var backer in SpecialManList.Where(sm => sm.ParticipantNumber == _winner.Number))
                {
                    backer.Hero?.ChangeHeroGold((int)(backer.BetWager * _winner.BetOdds));
                }
                // Leaving through SkipMatch(true) settles gold but does not raise TournamentEnd.
                if (!isLeave)
                {
                    TournamentEnd?.Invoke();
                }
            }
        }

        /// <summary>
        /// Pays the banker's loss from the main hero's gold, and puts any shortfall on the bank
        /// loan.
        /// </summary>
        private void ProcessWinnerGold(int totalWager)
        {
            if (totalWager <= Hero.MainHero.Gold)
            {
                Hero.MainHero.ChangeHeroGold(-totalWager);
                MBTextManager.SetTextVariable("AD_FINISH_MONEY", totalWager);
                ADInfo.Display("{=adMsgCreateTournamentGiveMoney}You acted as the banker for this tournament and paid out {AD_FINISH_MONEY}{GOLD_ICON}",Colors.Red,"");
            }
            else
            {
                // Example: owing 1250 with 400 gold sets gold to 0 and adds a loan of 850.
                int loanAmount = totalWager - Hero.MainHero.Gold;
                Hero.MainHero.Gold = 0;
                Campaign.Current.GetCampaignBehavior<BankCampaignBehavior>().BankLoan += loanAmount;
                MBTextManager.SetTextVariable("AD_FINISH_MONEY", totalWager);
                MBTextManager.SetTextVariable("AD_FINISH_MORE_MONEY", loanAmount);
                ADInfo.Display("{=adMsgCreateTournamentGiveMoreMoney}You acted as the banker for this tournament and needed to pay out {AD_FINISH_MONEY}{GOLD_ICON}. Since your funds were depleted, a bank loan of {AD_FINISH_MORE_MONEY}{GOLD_ICON} was taken to cover the shortfall.",Colors.Red,"");
            }
        }

        private void CreateTournamentTree()
        {
            int participantCount = ParticipantCount;
            // Every value here is a base-2 exponent: splitNum, participantsPerMatch and
            // teamSizeExponent together add up to log2(participantCount). Example: 16 entrants give
            // countExponent = 4; with 1 and 1 drawn, splitNum = 2, and 4 * 2 * 2 = 16.
            int max = (int)Math.Log(_tournamentGame.MaxTeamSize, 2.0);
            for (int index = 0; index < RoundCount; ++index)
            {
                int countExponent = (int)Math.Log(participantCount, 2.0);
                int participantsPerMatch = MBRandom.RandomInt(1, Math.Min(Math.Min(3, countExponent), _tournamentGame.MaxTeamNumberPerMatch));
                // Because 1 + RandomInt(2^m) is at most 2^m, teamSizeExponent never exceeds m, which
                // keeps splitNum at zero or above.
                int teamSizeExponent = (int)Math.Ceiling(Math.Log(1.0 + MBRandom.RandomInt((int)Math.Pow(2.0, MathF.Min(countExponent - participantsPerMatch, max))), 2.0));
                int splitNum = countExponent - (participantsPerMatch + teamSizeExponent);
                // The fourth argument is half the entrants, the number that goes on to the next
                // round.
                _rounds[index] = new ADTournamentRound(participantCount, MathF.PowTwo32(splitNum), MathF.PowTwo32(participantsPerMatch), participantCount / 2, _tournamentGame.Mode);
                // Rounds hold 16, 8, 4 and 2 entrants.
                participantCount /= 2;
            }
        }

        /// <summary>
        /// Seeds the round at _currentRoundIndex, which AfterStart has set to 0.
        /// </summary>
        private void FillParticipants(List<ADTournamentParticipant> participants)
        {
            foreach (var participant in participants)
            {
                _rounds[_currentRoundIndex].AddParticipant(participant, true);
            }
        }

        public override InquiryData OnEndMissionRequest(out bool canPlayerLeave)
        {
            // The player cannot end the mission through the normal leave request, and no inquiry
            // is shown.
            canPlayerLeave = false;
            return null;
        }

        const int PlayerIndex = 1;
        /// <summary>
        /// Base stake is prosperity / 16 × rate plus each bound village's hearth × rate. Example:
        /// prosperity 4800 at MIDDLE (0.1) gives 30; villages with hearths 300 and 500 add 80, for
        /// 110.
        /// </summary>
        private int GetPersonBetBasicWager()
        {
            float basicRate = GetRateByGameLevel(_tournamentGame.TournamentGameLevel);
            float basicWager = _settlement.Town.Prosperity / 16.0f * basicRate;
            basicWager += _settlement.BoundVillages.Sum(v => v.Hearth * basicRate);
            return (int)basicWager;
        }

        /// <summary>
        /// The first matching flag wins, and a hero with none of these flags is treated as Money.
        /// </summary>
        public Role GetCharacterTypeName(Hero hero)
        {
            if (hero.IsArtisan)
                return Role.Artisan;
            if (hero.IsGangLeader)
                return Role.GangLeader;
            if (hero.IsMerchant)
                return Role.Merchant;
            return Role.Money;
        }

        public void CalculateBet()
        {
            // Integer division over the fixed count of 16. Example: levels summing to 330 give 20.
            var averageLevel = _participants.Sum(p => p.Character.Level) / ParticipantCount;
            var basicWager = GetPersonBetBasicWager();
            _totalBet = 0;
            foreach (var participant in _participants)
            {
                // Odds are (average / level, rounded to one decimal, + 2)². Example: average 20
                // and level 10 give (2.0 + 2)² = 16, while level 40 gives (0.5 + 2)² = 6.25, so
                // weaker entrants pay more.
                participant.BetOdds = (float)Math.Pow(float.Parse(((float)averageLevel / participant.Character.Level).ToString("0.#")) + 2, 2);
                // Stake is base × √(r1 × r2) × √level, with r1 and r2 from 1 to 9. Example: base
                // 110, rolls 4 and 9 (√36 = 6) and level 16 (√16 = 4) give 2640.
                participant.BetWager = (int)(basicWager * Math.Sqrt(_random.Next(1, 10) * _random.Next(1, 10)) * Math.Sqrt(participant.Character.Level));
                _totalBet += participant.BetWager;
            }

            // a is the hot-money stake (5 × base), b is the bank stake (half the pool so far) and
            // c is the cap on each notable's stake (10 × base).
            var a = basicWager * 5;
            var b = (int)(_totalBet * 0.5);
            var c = basicWager * 10;
            // The first party in the settlement led by a hero other than the player supplies the
            // hot money.
            var hotMoney = _settlement.Parties.FirstOrDefault(p => p.LeaderHero != null && !p.LeaderHero.CharacterObject.IsPlayerCharacter);
            if (hotMoney != null)
            {
                // Picks a participant number from 1 to 15.
                int hotMoneyParticipant = _random.Next(1, ParticipantCount);
                SpecialManList.Add(new SpecialMan { Hero = hotMoney.LeaderHero, Name = hotMoney.LeaderHero.Name.ToString(), Role = Role.HotMoney, BetWager = a, ParticipantNumber = hotMoneyParticipant });
                MBTextManager.SetTextVariable("AD_HOT_MONEY_HERO", hotMoney.LeaderHero.Name);
                MBTextManager.SetTextVariable("AD_HOT_MONEY_NUMBER", hotMoneyParticipant);
                ADInfo.Display("{=addMsgComeOn" + _random.Next(1, 3) + "}", "");

                // Find the participant corresponding to hotMoneyParticipant
                var targetParticipant = _participants.FirstOrDefault(p => p.Number == hotMoneyParticipant);
                
                // Iterate through each participant
                foreach (var participant in _participants)
                {
                    if (participant.Number == hotMoneyParticipant)
                    {
                        // Increase the investment value of the target participant by a
                        participant.BetWager += a;
                        // Only the hot-money stake grows the pool; the quarters moved below shift
                        // stakes between participants without changing the total.
                        _totalBet += a;
                    }
                    else
                    {
                        // Reduce the investment value of other participants by a quarter and add it to the target participant
                        int deduction = participant.BetWager / 4;
                        // Example: a stake of 2640 gives up 660 to the target.
                        participant.BetWager -= deduction;
                        targetParticipant.BetWager += deduction;
                    }
                }
            }

            List<ADTournamentParticipant> bankParticipant;
            // The bank backs one of the highest-odds entrants. The pool it picks from is 5 at LOW,
            // 3 at MIDDLE and 2 otherwise.
            switch (_tournamentGame.TournamentGameLevel)
            {
                case TournamentGameLevel.LOW:
                    bankParticipant = _participants.OrderByDescending(p => p.BetOdds).Take(5).ToList();
                    break;
                case TournamentGameLevel.MIDDLE:
                    bankParticipant = _participants.OrderByDescending(p => p.BetOdds).Take(3).ToList();
                    break;
                default:
                    bankParticipant = _participants.OrderByDescending(p => p.BetOdds).Take(2).ToList();
                    break;
            }
            // Picks one of that pool at random; Next's upper bound is exclusive, so every index in
            // the list can be chosen.
            var bankParticipantNum = bankParticipant[_random.Next(0, bankParticipant.Count)].Number;
            _participants.First(p => p.Number == bankParticipantNum).BetWager += b;
            SpecialManList.Add(new SpecialMan { Hero = null, Name = new TextObject("{=adBankManagerName}{SETTLEMENT_NAME} Bank Manager", new Dictionary<string, object> { { "SETTLEMENT_NAME", _settlement.Town.Name } }).ToString(), Role = Role.Bank, BetWager = b, ParticipantNumber = bankParticipantNum });
            _totalBet += b;
            var participants = _participants.OrderBy(p => p.BetOdds).ToList();
            foreach (var notable in _settlement.Notables)
            {
                // Each notable stakes the smaller of its gold and c on a randomly chosen
                // participant.
                var num = Math.Min(notable.Gold, c);
                var participantNum = participants[_random.Next(0, participants.Count)].Number;
                _participants.First(p => p.Number == participantNum).BetWager += num;
                SpecialManList.Add(new SpecialMan { Hero = notable, Name = notable.Name.ToString(), Role = GetCharacterTypeName(notable), BetWager = num, ParticipantNumber = participantNum });
                _totalBet += num;
            }
        }

        /// <summary>
        /// Records the player's pick and stake, flags that participant, and moves the stake out of
        /// the main hero's gold with no receiving hero. First throws if no participant has that
        /// number.
        /// </summary>
        public void PlaceTeaCost(int participantNumber, int bet)
        {
            TeaCost = bet;
            ParticipantNumber = participantNumber;
            _participants.First(p => p.Number == participantNumber).IsTeaCost = true;
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, bet, false);
        }
    }
}
