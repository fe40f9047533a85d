/*
 * Runs a bank inside the campaign: the player can deposit and withdraw gold, take and repay one
 * loan, and join the bank as staff with a job level from 1 to 5 and a performance score. Game
 * menus built at session launch lead from the bank screen to the saving, lending, joining and work
 * screens. Text inquiries pass typed amounts through one shared parser into the deposit, withdraw,
 * loan and repay handlers. A weekly tick pays deposit interest and charges loan interest, and an
 * hourly tick drives the daily work routine that rewards or penalizes performance. Employment ends
 * on a war declared on or by the player's faction, a kingdom change of the player clan, a clan
 * change of the main hero, or performance falling to zero.
 */
using ArmsDealer.Utils;
using Helpers;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.Behaviors
{
    /// <summary>
    /// Holds all bank state for the player; the fields named in SyncData are saved with the
    /// campaign, and the others are not passed to it.
    /// </summary>
    public class BankCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Weekly rate on deposits, 0.625 percent; interest is truncated to whole gold, so a
        /// deposit under 160 earns nothing (159 × 0.00625 ≈ 0.99, truncated to 0).
        /// </summary>
        private const float InterestRateDeposit = 0.00625f;
        /// <summary>
        /// Weekly rate on the loan, 1 percent; after truncation a loan under 100 accrues nothing.
        /// </summary>
        private const float InterestRateLoan = 0.01f;
        /// <summary>
        /// Loan ceiling before clan tier; it is also the exclusive upper bound of the teller-task
        /// amount and the per-unit base of the level 4 task.
        /// </summary>
        private const int BaseLoanAmount = 5000;
        /// <summary>
        /// Added to the loan ceiling for each clan tier: tier 3 gives 5000 + 3 × 10000 = 35000.
        /// </summary>
        private const int LoanIncrementPerClanTier = 10000;
        /// <summary>
        /// Junior staff get the work reminder at this hour and cannot begin work before it.
        /// </summary>
        private const int WorkDayStartHour = 7;
        /// <summary>
        /// At this hour juniors who have not finished a shift are penalized and branch managers are
        /// paid.
        /// </summary>
        private const int WorkDayEndHour = 22;
        /// <summary>
        /// Last hour at which Begin Work stays enabled.
        /// </summary>
        private const int WorkDayLatestStartHour = 11;
        /// <summary>
        /// Length of the working wait menu; progress is elapsed hours divided by this value.
        /// </summary>
        private const float WorkDurationHours = 8f;
        /// <summary>
        /// Elapsed shift hours after which the single performance event of a shift fires.
        /// </summary>
        private const float PerformanceEventTriggerHours = 4f;

        /// <summary>
        /// Outstanding loan principal; zero means no loan, which shows Take Loan and hides Repay
        /// Loan.
        /// </summary>
        public int BankLoan;
        private int _bankDeposit;
        /// <summary>
        /// Loan ceiling, recomputed each time the lending menu opens and read by LoanMoney.
        /// </summary>
        private int _bankMaxLoan;
        /// <summary>
        /// True once today's shift is finished; juniors have it cleared at midnight, and the 22:00
        /// check reads it to decide the penalty.
        /// </summary>
        private bool _isEndWork;

        /// <summary>
        /// Performance score: raised by solved events, lowered by missed days, multiplied into
        /// every wage and compared with promotion requirements.
        /// </summary>
        private short _performance = 5;
        /// <summary>
        /// 0 means not employed, 1 to 4 are junior ranks that must work shifts, and 5 is branch
        /// manager.
        /// </summary>
        private short _bankJobLevel;
        /// <summary>
        /// Settlement where the player joined; the bank work options appear only there.
        /// </summary>
        private string _workSettlementId = string.Empty;

        /// <summary>
        /// Hours elapsed in the current shift, reset whenever the working menu opens.
        /// </summary>
        private float _waitTime;
        /// <summary>
        /// Set when the mid-shift event fires so that it fires once per shift; cleared in
        /// GetOffWork.
        /// </summary>
        private bool _isArisePerformanceEvent;

        /// <summary>
        /// Neither flag is passed to SyncData: _isRemind limits the hour-7 reminder to one per day
        /// and _isFinalWork limits the 22:00 check to one per day.
        /// </summary>
        private bool _isRemind;
        private bool _isFinalWork;
        /// <summary>
        /// Indexed by job level minus one: promotion from level 1 needs 10 performance, from level
        /// 4 it needs 100.
        /// </summary>
        private static readonly int[] PerformanceRequirements = new int[] { 10, 20, 50, 100 };
        /// <summary>
        /// Indexed the same way: the performance gained per solved event and lost per missed day,
        /// from 1 at level 1 up to 10 at level 4.
        /// </summary>
        private static readonly short[] PerformanceUnits = new short[] { 1, 2, 5, 10 };

        public override void RegisterEvents()
        {
            // The menus are built once the session launches; the other listeners drive interest,
            // the work day and dismissal.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, HandleBankWeeklyTick);
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, HandleWorkSchedule);
            CampaignEvents.WarDeclared.AddNonSerializedListener(this, HandleWarDeclared);
            CampaignEvents.OnClanChangedKingdomEvent.AddNonSerializedListener(this, HandleClanChangedKingdom);
            CampaignEvents.OnHeroChangedClanEvent.AddNonSerializedListener(this, HandleMercenaryClanChangedKingdom);
        }

        public override void SyncData(IDataStore dataStore)
        {
            // Each key pairs a field with its saved value; _bankMaxLoan, _waitTime, _isRemind and
            // _isFinalWork are not among them.
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankDepositMoney", ref _bankDeposit);
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankLoanMoney", ref BankLoan);
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankIsEndWork", ref _isEndWork);
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankJobLevel", ref _bankJobLevel);
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankPerformance", ref _performance);
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankWorkSettlementID", ref _workSettlementId);
            ADDataStore.SyncValue(dataStore, "ArmsDealerBankIsArisePerformanceEvent", ref _isArisePerformanceEvent);
        }

        private void HandleMercenaryClanChangedKingdom(Hero hero, Clan clan)
        {
            // Only a clan change of the player hero dismisses staff.
            if (hero == Hero.MainHero && IsBankStaff())
            {
                TerminateEmployment("{=adBankWorkWarFired}Your actions have violated the neutrality principles of the Calradia Bank, and as a result, you have been dismissed by the bank.");
            }
        }

        /// <summary>
        /// The event fires for any clan; comparing StringId narrows it to the player clan.
        /// </summary>
        private void HandleClanChangedKingdom(Clan clan, Kingdom oldKingdom, Kingdom newKingdom, ChangeKingdomAction.ChangeKingdomActionDetail detail, bool showNotification)
        {
            if (clan.StringId == Clan.PlayerClan.StringId && IsBankStaff())
            {
                TerminateEmployment("{=adBankWorkWarFired}Your actions have violated the neutrality principles of the Calradia Bank, and as a result, you have been dismissed by the bank.");
            }
        }

        private void HandleWarDeclared(IFaction faction1, IFaction faction2, DeclareWarAction.DeclareWarDetail detail)
        {
            // Faction ids are compared on both sides, so the player is dismissed whichever side of
            // the war their map faction is on.
            if (IsBankStaff() && (Hero.MainHero.MapFaction.StringId == faction1.StringId || Hero.MainHero.MapFaction.StringId == faction2.StringId))
            {
                TerminateEmployment("{=adBankWorkWarFired}Your actions have violated the neutrality principles of the Calradia Bank, and as a result, you have been dismissed by the bank.");
            }
        }

        /// <summary>
        /// Dismissal only zeroes rank and performance; deposit and loan are left as they are, and
        /// joining again resets rank, performance and work settlement.
        /// </summary>
        private void TerminateEmployment(string message)
        {
            ADInfo.Display(message, Colors.Red);
            _performance = 0;
            _bankJobLevel = 0;
        }

        public bool IsBankStaff()
        {
            // Job level is the only employment flag, so zeroing it stops the hourly work handling
            // and hides the work options.
            return _bankJobLevel != 0;
        }

        private void HandleWorkSchedule()
        {
            if (IsBankStaff())
            {
                var currentHour = CampaignTime.Now.GetHourOfDay;
                // Levels 1 to 4 follow the shift routine; level 5 is paid every evening without
                // working.
                if (_bankJobLevel < 5)
                {
                    HandleJuniorStaffSchedule(currentHour);
                }
                else
                {
                    HandleSeniorStaffSchedule(currentHour);
                }
            }
        }

        private void HandleJuniorStaffSchedule(int currentHour)
        {
            switch (currentHour)
            {
                // Midnight opens a new day: a shift may start again, and the reminder and the
                // evening check are re-armed.
                case 0:
                    _isEndWork = false;
                    _isRemind = false;
                    _isFinalWork = false;
                    break;
                // The reminder flag keeps a repeated hour-7 tick from showing the inquiry twice.
                case WorkDayStartHour:
                    if (!_isRemind)
                    {
                        _isRemind = true;
                        ShowWorkReminderInquiry();
                    }
                    break;
            }

            // At 22:00 a day without a finished shift costs one performance unit, for example 5 at
            // level 3, and then dismissal is checked; a player who joined today is spared because
            // joining sets _isEndWork.
            if (currentHour == WorkDayEndHour && !_isFinalWork)
            {
                _isFinalWork = true;
                if (!_isEndWork)
                {
                    _performance -= GetPerformanceUnit(_bankJobLevel);
                    ADInfo.Display("{=adBankWorkNoPerformance}Your work for today is incomplete. Performance has decreased.", Colors.Red);
                    FireMainHeroByPerformance();
                }
            }
        }

        private void HandleSeniorStaffSchedule(int currentHour)
        {
            switch (currentHour)
            {
                // Managers only need the payout flag re-armed; _isEndWork is not touched at their
                // rank.
                case 0:
                    _isFinalWork = false;
                    break;
                case WorkDayEndHour:
                    if (!_isFinalWork)
                    {
                        _isFinalWork = true;
                        // Managers earn double the shift wage: performance 40 gives 40 × 10 × 2 =
                        // 800 gold.
                        int payout = (_performance * 10) * 2;
                        Hero.MainHero.ChangeHeroGold(payout);
                        ADInfo.Display("{=adBankWorkGetOff}Thank you for your hard work today. Here is your salary for today: {AD_VALUE}{GOLD_ICON}.", Colors.Green, payout.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Asks the junior to start the shift; Begin Work opens the working menu only while the
        /// player stands in the hiring settlement, and otherwise either button just closes the
        /// inquiry.
        /// </summary>
        private void ShowWorkReminderInquiry()
        {
            InformationManager.ShowInquiry(new InquiryData(
                new TextObject("{=adInquiryTimeForGoToWork}Time to Go to Work").ToString(),
                new TextObject("{=adInquiryTextTimeForGoToWork}It is time to begin your workday at the bank.").ToString(),
                true, true,
                new TextObject("{=adInquiryGoToWork}Begin Work").ToString(),
                new TextObject("{=adInquiryWaitForWork}Wait for Work").ToString(),
                () =>
                {
                    if (Settlement.CurrentSettlement?.StringId == _workSettlementId)
                    {
                        GameMenu.SwitchToMenu("ad_menu_bank_working");
                    }
                },
                null), true, false);
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // All seven menu builders share this wrapper around the game starter.
            var menu = new ADMenu(campaignGameStarter);

            ConfigureBankMenu(menu);
            ConfigureBankSavingMenu(menu);
            ConfigureBankLendingMenu(menu);
            ConfigureJoinBankMenu(menu);
            ConfigureBankWorkMenu(menu);
            ConfigureBankWorkingMenu(menu);
            ConfigureBankManageMenu(menu);
        }

        /// <summary>
        /// Root bank menu: saving and lending are always listed, while joining and working are
        /// gated by their condition methods.
        /// </summary>
        private void ConfigureBankMenu(ADMenu menu)
        {
            menu.Add("ad_menu_bank", "{=adMenuTextBank}{AD_TOWN_NAME}Welcome to Business Street", HandleInitBankMenu);
            menu.AddContinueOption("ad_menu_bank", "saving_business", "{=adMenuSavingBusiness}Saving Business", "ad_menu_bank_saving", GameMenuOption.LeaveType.Continue);
            menu.AddContinueOption("ad_menu_bank", "lending_business", "{=adMenuLendingBusiness}Lending Business", "ad_menu_bank_lending", GameMenuOption.LeaveType.Continue);
            // Applying only opens the join screen; employment starts when that screen's option is
            // chosen.
            menu.AddConditionOption("ad_menu_bank", "join_bank", "{=adMenuJoinBank}Join Bank", GameMenuOption.LeaveType.Conversation,
                JoinBankCondition,
                (args) =>
                {
                    ADInfo.Display("{=adBankWorkJoinInfo}You have successfully applied to join the Calradia Bank.", Colors.Green);
                    GameMenu.SwitchToMenu("ad_menu_join_bank");
                }
            );
            menu.AddConditionOption("ad_menu_bank", "bank_work", "{=adMenuBankWork}Bank Work", GameMenuOption.LeaveType.Continue,
                BankWorkCondition,
                (args) =>
                {
                    GameMenu.SwitchToMenu("ad_menu_bank_work");
                }
            );
            menu.AddResumeOption("ad_menu_bank", "ad_menu_business_street");
        }

        private void ConfigureBankSavingMenu(ADMenu menu)
        {
            // AD_SAVING_VALUE is filled by HandleInitBankSavingMenu each time the menu opens.
            menu.Add("ad_menu_bank_saving", "{=adMenuTextBankSaving}{AD_SAVING_VALUE}Saving Business", HandleInitBankSavingMenu);
            menu.AddBasicOption("ad_menu_bank_saving", "deposit", "{=adMenuSavingBusinessDeposit}Deposit Money", GameMenuOption.LeaveType.Trade,
                (a) =>
                {
                    // The typed text reaches DepositMoney, which validates it through
                    // ProcessMoneyTransaction.
                    ShowBankWorkInquiry("{=adInquiryBankDepositMoneyNum}Enter Amount", "{=adInquiryTextBankInputMoney}Enter the amount to deposit", DepositMoney);
                }
            );
            menu.AddBasicOption("ad_menu_bank_saving", "draw", "{=adMenuSavingBusinessDraw}Withdraw Money", GameMenuOption.LeaveType.Trade,
                (a) =>
                {
                    ShowBankWorkInquiry("{=adInquiryBankDrawMoneyNum}Enter Amount", "{=adInquiryTextBankInputMoney}Enter the amount to withdraw", DrawMoney);
                }
            );
            menu.AddResumeOption("ad_menu_bank_saving", "ad_menu_bank");
        }

        private void ConfigureBankLendingMenu(ADMenu menu)
        {
            menu.Add("ad_menu_bank_lending", "{=adMenuTextBankLending}{AD_LENDING_VALUE}Lending Business", HandleInitBankLendingMenu);
            // Only one loan at a time: Take Loan appears while BankLoan is zero and Repay Loan
            // while it is not.
            menu.AddConditionOption("ad_menu_bank_lending", "loan", "{=adMenuLendingBusinessLoan}Take Loan", GameMenuOption.LeaveType.Trade,
                args => BankLoan == 0,
                (a) =>
                {
                    ShowBankWorkInquiry("{=adInquiryBankLoanMoneyNum}Enter Amount", "{=adInquiryTextBankInputMoney}Enter the loan amount", LoanMoney);
                }
            );
            menu.AddConditionOption("ad_menu_bank_lending", "pay", "{=adMenuLendingBusinessPay}Repay Loan", GameMenuOption.LeaveType.Trade,
                args => BankLoan != 0,
                (a) =>
                {
                    ShowBankWorkInquiry("{=adInquiryBankPayMoneyNum}Enter Amount", "{=adInquiryTextBankInputMoney}Enter the repayment amount", PayMoney);
                }
            );
            menu.AddResumeOption("ad_menu_bank_lending", "ad_menu_bank");
        }

        private void ConfigureJoinBankMenu(ADMenu menu)
        {
            // Confirming hires at level 1 with performance 5, ties the job to this settlement and
            // marks today's shift done, so the joining day carries no 22:00 penalty.
            menu.Add("ad_menu_join_bank", "{=adMenuTextJoinBank}Welcome to Join the Bank");
            menu.AddBasicOption("ad_menu_join_bank", "know_bank", "{=adMenuKnowBank}Understood", GameMenuOption.LeaveType.Conversation,
                (a) =>
                {
                    _bankJobLevel = 1;
                    _performance = 5;
                    _workSettlementId = Settlement.CurrentSettlement.StringId;
                    _isEndWork = true;
                    GameMenu.SwitchToMenu("ad_menu_bank");
                }
            );
        }

        private void ConfigureBankWorkMenu(ADMenu menu)
        {
            menu.Add("ad_menu_bank_work", "{=adMenuTextBankWork}Welcome to Bank Work", a =>
            {
                // The job title comes from a text id built from the level, for example level 3
                // resolves {=adBankWorkJob3}.
                MBTextManager.SetTextVariable("AD_JOB_LEVEL_NAME", new TextObject("{=adBankWorkJob" + _bankJobLevel.ToString() + "}").ToString());
                MBTextManager.SetTextVariable("AD_PERFORMANCE_VALUE", _performance);
            });
            // The options are gated by rank: managers see Manage Branch, while juniors see Begin
            // Work and Request Promotion.
            menu.AddConditionOption("ad_menu_bank_work", "start_work", "{=adMenuStartWork}Begin Work", GameMenuOption.LeaveType.Continue,
                StartWorkCondition,
                (a) =>
                {
                    GameMenu.SwitchToMenu("ad_menu_bank_working");
                }
            );
            menu.AddConditionOption("ad_menu_bank_work", "manage_bank", "{=adMenuManageBank}Manage Branch", GameMenuOption.LeaveType.Continue,
                ManageBankCondition,
                (a) =>
                {
                    GameMenu.SwitchToMenu("ad_menu_bank_manage");
                }
            );
            menu.AddConditionOption("ad_menu_bank_work", "promotion_rank", "{=adMenuPromotionRank}Request Promotion", GameMenuOption.LeaveType.Recruit, PromotionRankCondition, HandlePromotion);
            menu.AddBasicOption("ad_menu_bank_work", "resign", "{=adMenuResign}Resign", GameMenuOption.LeaveType.Conversation, HandleResignation);
            menu.AddResumeOption("ad_menu_bank_work", "ad_menu_bank");
        }

        private void ConfigureBankWorkingMenu(ADMenu menu)
        {
            // A shift is a wait menu: init resets elapsed hours, the condition sets an 8-hour
            // target, each tick advances progress and may raise the event, and reaching the target
            // calls CompleteBankWork.
            menu.campaignGameStarter.AddWaitGameMenu(
                "ad_menu_bank_working",
                "{=adMenuTextBankWorking}Bank Work in Progress",
                a => { _waitTime = 0.0f; },
                args =>
                {
                    args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(WorkDurationHours, 0.0f);
                    args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                    return true;
                },
                CompleteBankWork,
                (args, dt) =>
                {
                    // Each tick adds elapsed campaign time; once past 4 hours the level's event
                    // appears, only once because the saved flag is set first.
                    _waitTime += (float)dt.ToHours;
                    if (_waitTime > PerformanceEventTriggerHours && !_isArisePerformanceEvent)
                    {
                        _isArisePerformanceEvent = true;
                        HandleArisePerformanceEvent();
                    }
                    // Progress is a fraction of the shift: 6 elapsed hours show 6 / 8 = 0.75.
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_waitTime / WorkDurationHours);
                },
                GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption,
                GameMenu.MenuOverlayType.SettlementWithBoth,
                WorkDurationHours
            );
            // Leaving early skips GetOffWork, so _isEndWork stays false and the 22:00 check
            // applies the penalty.
            menu.AddBasicOption("ad_menu_bank_working", "stop", "{=adMenuBankWorkAbsenteeism}Leave Work Early", GameMenuOption.LeaveType.Leave,
                (a) =>
                {
                    GameMenu.SwitchToMenu("ad_menu_bank");
                }
            );
        }

        private void ConfigureBankManageMenu(ADMenu menu)
        {
            menu.Add("ad_menu_bank_manage", "{=adMenuTextBankManage}Manage Bank Branch");
            menu.AddResumeOption("ad_menu_bank_manage", "ad_menu_bank");
        }

        /// <summary>
        /// Shared single-button text prompt; the entered string goes to onConfirm, and there is no
        /// cancel button.
        /// </summary>
        private void ShowBankWorkInquiry(string title, string text, Action<string> onConfirm)
        {
            InformationManager.ShowTextInquiry(new TextInquiryData(
                new TextObject(title).ToString(),
                new TextObject(text).ToString(),
                true, false,
                new TextObject("{=adConfirm}Confirm").ToString(),
                string.Empty,
                onConfirm,
                null), true, false);
        }

        /// <summary>
        /// Picks a random notable of the current settlement as the client; level 5 has no case, so
        /// managers get no event.
        /// </summary>
        private void HandleArisePerformanceEvent()
        {
            var random = new Random();
            var notable = Settlement.CurrentSettlement.Notables.GetRandomElement();

            switch (_bankJobLevel)
            {
                case 1:
                    HandleLevel1Event(random, notable);
                    break;
                case 2:
                    HandleLevel2Event(random, notable);
                    break;
                case 3:
                    HandleLevel3Event(random, notable);
                    break;
                case 4:
                    HandleLevel4Event(random, notable);
                    break;
            }
        }

        private void HandleLevel1Event(Random random, Hero notable)
        {
            // Random.Next excludes its upper bound: amount is 1000 to 4999 and deduction 10 to
            // amount - 1, so the answer is at least 1. For 3000 and 250 the expected input is
            // 2750.
            int amount = random.Next(1000, BaseLoanAmount);
            int deduction = random.Next(10, amount);
            int answer = amount - deduction;

            MBTextManager.SetTextVariable("EVENT_MAN_NAME", notable.Name);
            MBTextManager.SetTextVariable("AD_VALUE", amount);
            MBTextManager.SetTextVariable("AD_VALUE1", deduction);

            ShowBankWorkInquiry(
                "{=adInquiryBankWorkEvent1}Teller Task",
                "{=adInquiryTextBankWorkEvent1}Process a client transaction for {EVENT_MAN_NAME} involving {AD_VALUE}{GOLD_ICON} with a deduction of {AD_VALUE1}{GOLD_ICON}. Enter the final amount.",
                numStr =>
                {
                    ProcessEventOutcome(numStr, answer, DefaultSkills.Trade, 50);
                });
        }

        private void HandleLevel2Event(Random random, Hero notable)
        {
            int amount = random.Next(1000, BaseLoanAmount);
            // time1 ranges from 1 to 6 and time2 from 3 to 4, so the exponent runs from 4 to 10.
            int time1 = random.Next(1, 7);
            int time2 = random.Next(3, 5);
            int sumTime = time1 + time2;

            // The expected answer compounds at 0.25% over time1 + time2, both shown in the prompt.
            // For example, an amount of 2000 with a sum of 4 gives 2000 × 1.0025⁴ ≈ 2020.08,
            // truncated to 2020.
            int answer = (int)(amount * Math.Pow(1.0025, sumTime));

            MBTextManager.SetTextVariable("EVENT_MAN_NAME", notable.Name);
            // AD_VALUE carries time1, AD_VALUE1 the principal and AD_VALUE2 time2, matching the
            // placeholders in the prompt.
            MBTextManager.SetTextVariable("AD_VALUE", time1);
            MBTextManager.SetTextVariable("AD_VALUE1", amount);
            MBTextManager.SetTextVariable("AD_VALUE2", time2);

            ShowBankWorkInquiry(
                "{=adInquiryBankWorkEvent2}Account Reconciliation",
                "{=adInquiryTextBankWorkEvent2}Reconcile {EVENT_MAN_NAME}'s account with a principal of {AD_VALUE1}{GOLD_ICON} invested for {AD_VALUE} years, extended by {AD_VALUE2} years. Calculate the total amount.",
                numStr =>
                {
                    ProcessEventOutcome(numStr, answer, DefaultSkills.Trade, 100);
                });
        }

        private void HandleLevel3Event(Random random, Hero notable)
        {
            // Amount is 10000 to 49999 and years 6 to 11, compounded at 0.4 percent a year: 10000
            // over 6 years gives 10000 × 1.004⁶ ≈ 10242.41, truncated to 10242.
            int amount = random.Next(10_000, 50_000);
            int year = random.Next(6, 12);
            int answer = (int)(amount * Math.Pow(1.004, year));

            MBTextManager.SetTextVariable("EVENT_MAN_NAME", notable.Name);
            MBTextManager.SetTextVariable("AD_VALUE", amount);
            MBTextManager.SetTextVariable("AD_VALUE1", year);

            ShowBankWorkInquiry(
                "{=adInquiryBankWorkEvent3}Loan Repayment Estimate",
                "{=adInquiryTextBankWorkEvent3}Estimate the repayment for {EVENT_MAN_NAME}'s loan of {AD_VALUE}{GOLD_ICON} over {AD_VALUE1} years.",
                numStr =>
                {
                    ProcessEventOutcome(numStr, answer, DefaultSkills.Trade, 150);
                });
        }

        private void HandleLevel4Event(Random random, Hero notable)
        {
            // unit ranges from 10 to 19, uneit from 1 to 6 and extra from 10000 to 49999.
            int unit = random.Next(10, 20);
            int uneit = random.Next(1, 7);
            int extra = random.Next(10_000, 50_000);
            int base_amount = BaseLoanAmount;

            // The loss is capped at unit × 5000: unit 12, uneit 3 and extra 20000 give min(35000,
            // 60000) = 35000, while unit 10, uneit 6 and extra 45000 give min(75000, 50000) =
            // 50000.
            int answer = Math.Min((uneit * base_amount) + extra, unit * base_amount);

            MBTextManager.SetTextVariable("AD_VALUE", unit);
            MBTextManager.SetTextVariable("AD_VALUE1", uneit);
            MBTextManager.SetTextVariable("AD_VALUE2", extra);
            // The prompt names the settlement party's owner as the branch manager.
            MBTextManager.SetTextVariable("HERO_NAME", Settlement.CurrentSettlement.Party.Owner.Name);
            MBTextManager.SetTextVariable("AD_Settlement_Name", Settlement.CurrentSettlement.Name);

            ShowBankWorkInquiry(
                "{=adInquiryBankWorkEvent4}Robbery Loss Assessment",
                "{=adInquiryTextBankWorkEvent4}Assess the loss from a robbery at {AD_Settlement_Name} branch, managed by {HERO_NAME}. Maximum units affected: {AD_VALUE}. Ordered units: {AD_VALUE1}. Base amount: {AD_VALUE2}{GOLD_ICON}. Calculate the total loss.",
                numStr =>
                {
                    ProcessEventOutcome(numStr, answer, DefaultSkills.Trade, 200);
                });
        }

        /// <summary>
        /// The input must equal the decimal string of the answer exactly, so spaces, separators or
        /// a decimal point count as wrong; a wrong answer costs no performance.
        /// </summary>
        private void ProcessEventOutcome(string input, int expectedResult, SkillObject skill, int skillThreshold)
        {
            if (input == expectedResult.ToString())
            {
                _performance += GetPerformanceUnit(_bankJobLevel);
                ADInfo.Display("{=adBankWorkEventSuccessInfo}You performed well in this event, and your performance has increased.", Colors.Green);
                // XP worth one skill level is granted only while the skill is below the threshold,
                // which is 50 at level 1 and rises to 200 at level 4.
                if (Hero.MainHero.GetSkillValue(skill) < skillThreshold)
                {
                    Hero.MainHero.AddSkillXp(skill, Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(Hero.MainHero, skill, 1));
                }
            }
            else
            {
                ADInfo.Display("{=adBankWorkEventFailInfo}You performed poorly in this event.", Colors.Red);
            }
        }

        private void FireMainHeroByPerformance()
        {
            // Dismissal covers zero and below; since a whole unit is subtracted at once,
            // performance 5 at level 4 drops to -5.
            if (_performance <= 0)
            {
                TerminateEmployment("{=adBankWorkNoPerformanceFired}Due to your performance reaching zero, you have been dismissed from the Calradia Bank.");
            }
        }

        private void HandleInitBankMenu(MenuCallbackArgs args)
        {
            MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
        }

        private void HandleInitBankSavingMenu(MenuCallbackArgs args)
        {
            MBTextManager.SetTextVariable("AD_SAVING_VALUE", _bankDeposit);
        }

        private void HandleInitBankLendingMenu(MenuCallbackArgs args)
        {
            // The ceiling is recomputed on every visit so it follows clan tier, for example 25000
            // at tier 2; LoanMoney reads this value, so it relies on this menu having opened
            // first.
            _bankMaxLoan = BaseLoanAmount + LoanIncrementPerClanTier * Hero.MainHero.Clan.Tier;
            MBTextManager.SetTextVariable("AD_LENDING_VALUE", BankLoan);
            MBTextManager.SetTextVariable("AD_LENDING_MAX_VALUE", _bankMaxLoan);
        }

        private void DepositMoney(string inputText)
        {
            ProcessMoneyTransaction(inputText, amount =>
            {
                // Deposits cannot exceed the gold on hand; the bank balance and the hero's gold
                // change by the same amount.
                if (amount > Hero.MainHero.Gold)
                {
                    ADInfo.Display("{=adBankNotEnoughMoney}Your balance is insufficient.", Colors.Red);
                    return false;
                }

                _bankDeposit += amount;
                Hero.MainHero.ChangeHeroGold(-amount);
                ADInfo.Display("{=adBankDepositMoney}You have deposited {AD_VALUE}{GOLD_ICON} into the Calradia Bank.", Colors.Green, amount.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_saving");
                return true;
            });
        }

        private void DrawMoney(string inputText)
        {
            ProcessMoneyTransaction(inputText, amount =>
            {
                // Withdrawals are limited by the deposit balance, not by gold on hand.
                if (amount > _bankDeposit)
                {
                    ADInfo.Display("{=adBankNotEnoughMoney}Your balance is insufficient.", Colors.Red);
                    return false;
                }

                _bankDeposit -= amount;
                Hero.MainHero.ChangeHeroGold(amount);
                ADInfo.Display("{=adBankDrawMoney}You have withdrawn {AD_VALUE}{GOLD_ICON} from the Calradia Bank.", Colors.Green, amount.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_saving");
                return true;
            });
        }

        private void LoanMoney(string inputText)
        {
            ProcessMoneyTransaction(inputText, amount =>
            {
                // Only the ceiling is checked; the amount replaces BankLoan, which is zero here
                // because Take Loan is shown only then.
                if (amount > _bankMaxLoan)
                {
                    ADInfo.Display("{=adBankMoreLoanThanLimit}The loan amount exceeds the maximum limit. Please enter a valid amount.", Colors.Red);
                    return false;
                }

                BankLoan = amount;
                Hero.MainHero.ChangeHeroGold(amount);
                ADInfo.Display("{=adBankLoanMoney}You have taken a loan of {AD_VALUE}{GOLD_ICON} from the Calradia Bank.", Colors.Green, amount.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_lending");
                return true;
            });
        }

        private void PayMoney(string inputText)
        {
            ProcessMoneyTransaction(inputText, amount =>
            {
                // Repayment needs enough gold and an amount no larger than the balance; paying the
                // balance down to zero brings Take Loan back.
                if (amount > Hero.MainHero.Gold)
                {
                    ADInfo.Display("{=adBankNotEnoughMoney}Your balance is insufficient.", Colors.Red);
                    return false;
                }

                if (amount > BankLoan)
                {
                    ADInfo.Display("{=adBankMorePayThanLoan}The repayment amount exceeds the loan balance. Please enter a valid amount.", Colors.Red);
                    return false;
                }

                BankLoan -= amount;
                Hero.MainHero.ChangeHeroGold(-amount);
                ADInfo.Display("{=adBankPayMoney}You have repaid {AD_VALUE}{GOLD_ICON} to the Calradia Bank.", Colors.Green, amount.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_lending");
                return true;
            });
        }

        private void ProcessMoneyTransaction(string inputText, Func<int, bool> processAction)
        {
            // The text must pass ADUtils.IsInteger and then parse into an int; a value beyond int
            // range fails the parse and gets the same message.
            if (!ADUtils.IsInteger(inputText) || !int.TryParse(inputText, out int amount))
            {
                ADInfo.Display("{=adBankEroorNumber}Invalid amount entered.", Colors.Red);
                return;
            }

            // Zero and negative amounts are refused, so no handler can move gold the other way.
            if (amount <= 0)
            {
                ADInfo.Display("{=adBankEroorNumber}Invalid amount entered.", Colors.Red);
                return;
            }

            processAction(amount);
        }

        private void HandleBankWeeklyTick()
        {
            // Interest is added to the deposit and compounds week to week: 10000 earns 62, then
            // 10062 earns 62 again.
            if (_bankDeposit != 0)
            {
                int interestOnDeposit = (int)(_bankDeposit * InterestRateDeposit);
                if (interestOnDeposit > 0)
                {
                    _bankDeposit += interestOnDeposit;
                    ADInfo.Display("{=adBankAddSavingRateMoney}This week, your deposit at the Calradia Bank earned interest of {AD_VALUE}{GOLD_ICON}.", Colors.Green, interestOnDeposit.ToString());
                }
            }

            if (BankLoan == 0)
            {
                return;
            }

            // Loan interest is truncated the same way: a 25000 loan owes 250 a week.
            int interestOnLoan = (int)(BankLoan * InterestRateLoan);
            if (interestOnLoan <= 0)
            {
                return;
            }

            // Interest is paid from gold when the player has enough; otherwise it is added to the
            // principal, so next week's interest is charged on the larger loan.
            if (Hero.MainHero.Gold >= interestOnLoan)
            {
                Hero.MainHero.ChangeHeroGold(-interestOnLoan);
                ADInfo.Display("{=adBankReduceLendingRateMoney}This week, interest of {AD_VALUE}{GOLD_ICON} was deducted for your loan at the Calradia Bank.", Colors.Red, interestOnLoan.ToString());
            }
            else
            {
                BankLoan += interestOnLoan;
                ADInfo.Display("{=adBankReduceLendingRateMoneyNotEnough}Due to insufficient funds to cover the loan interest of {AD_VALUE}{GOLD_ICON}, the interest has been added to your loan principal at the Calradia Bank.", Colors.Green, interestOnLoan.ToString());
            }
        }

        private void CompleteBankWork(MenuCallbackArgs args)
        {
            // Reached when the wait target is met; the wage is paid only after the player
            // confirms.
            InformationManager.ShowInquiry(new InquiryData(
                new TextObject("{=adInquiryFinishWork}Complete Work").ToString(),
                new TextObject("{=adInquiryTextFinishWork}You have completed your workday.").ToString(),
                true, false,
                new TextObject("{=adInquiryGetOffWork}End Workday").ToString(),
                string.Empty,
                GetOffWork,
                null), false, false);
        }

        private void GetOffWork()
        {
            // The junior wage is ten gold per performance point: performance 12 pays 120.
            int payout = _performance * 10;
            // Marking the shift done disables Begin Work for the rest of the day and spares the
            // 22:00 penalty.
            _isEndWork = true;
            Hero.MainHero.ChangeHeroGold(payout);
            ADInfo.Display("{=adBankWorkGetOff}Thank you for your diligent work today. Here is your salary: {AD_VALUE}{GOLD_ICON}.", Colors.Green, payout.ToString());
            // Re-arms the mid-shift event for the next shift.
            _isArisePerformanceEvent = false;
            GameMenu.SwitchToMenu("ad_menu_business_street");
        }

        private bool StartWorkCondition(MenuCallbackArgs args)
        {
            // Managers have no shifts, so the option is hidden rather than shown disabled.
            if (_bankJobLevel == 5)
            {
                return false;
            }

            if (_isEndWork)
            {
                return args.SetOptionProperties(false, true, new TextObject("{=adMenuTipsStartBankWork1}Today's work has already been completed."));
            }

            // Begin Work is enabled from hour 7 through hour 11; outside that window, or after a
            // finished shift, it is shown disabled with a reason.
            var timeOfDay = CampaignTime.Now.CurrentHourInDay;
            if (timeOfDay < WorkDayStartHour)
            {
                return args.SetOptionProperties(false, true, new TextObject("{=adMenuTipsStartBankWork2}Work hours have not yet started."));
            }

            if (timeOfDay > WorkDayLatestStartHour)
            {
                return args.SetOptionProperties(false, true, new TextObject("{=adMenuTipsStartBankWork3}You have missed the start of the workday."));
            }

            return true;
        }

        private bool ManageBankCondition(MenuCallbackArgs args)
        {
            // Only the branch manager sees the manage option.
            return _bankJobLevel == 5;
        }

        private int GetNeedPerformance(int bankLevel)
        {
            // Expects a level of 1 or more; level 5 needs nothing because there is no higher rank.
            return bankLevel <= 4 ? PerformanceRequirements[bankLevel - 1] : 0;
        }

        private short GetPerformanceUnit(int bankLevel)
        {
            // Uses the same indexing, and level 5 yields 0.
            return (short)(bankLevel <= 4 ? PerformanceUnits[bankLevel - 1] : 0);
        }

        private bool PromotionRankCondition(MenuCallbackArgs args)
        {
            if (_bankJobLevel == 5)
            {
                return false;
            }

            // For example, at level 2 the option stays disabled until performance reaches 20.
            int needPerformance = GetNeedPerformance(_bankJobLevel);
            if (_performance < needPerformance)
            {
                MBTextManager.SetTextVariable("AD_NEED_PERFORMANCE_VALUE", needPerformance);
                return args.SetOptionProperties(false, true, new TextObject("{=adMenuTipsNeedMorePerformance}Promotion to the next rank requires {AD_NEED_PERFORMANCE_VALUE} performance points."));
            }

            return true;
        }

        /// <summary>
        /// Raises the level by one and keeps performance, so promotion from level 1 at 10 points
        /// starts level 2 needing 20.
        /// </summary>
        private void HandlePromotion(MenuCallbackArgs args)
        {
            _bankJobLevel += 1;
            string description = _bankJobLevel == 5
                ? "{=adInquiryTextBankPromotionRank2}The High Council of the Calradia Bank has approved your promotion. Congratulations on becoming the Branch Manager of the {AD_Settlement_Name} branch. You are no longer bound by regular work hours. We trust you will dedicate your efforts to improving branch performance and upholding the Council's expectations."
                : "{=adInquiryTextBankPromotionRank}Thank you for your diligent work. The Branch Manager has approved your promotion request. We hope you will continue to contribute to the financial order of Calradia.";

            // The settlement name variable is set here so the placeholder in the manager text has
            // a value when the description is resolved below.
            if (_bankJobLevel == 5)
            {
                MBTextManager.SetTextVariable("AD_Settlement_Name", Settlement.CurrentSettlement.Name);
            }

            InformationManager.ShowInquiry(new InquiryData(
                new TextObject("{=adInquiryBankPromotionRank}Promotion Approved").ToString(),
                new TextObject(description).ToString(),
                true, false,
                new TextObject("{=adConfirm}Confirm").ToString(),
                string.Empty,
                () =>
                {
                    GameMenu.SwitchToMenu("ad_menu_bank_work");
                },
                null), true, false);
        }

        private void HandleResignation(MenuCallbackArgs args)
        {
            // Only Confirm ends employment; Cancel passes null and changes nothing.
            InformationManager.ShowInquiry(new InquiryData(
                new TextObject("{=adInquiryBankLeave}Resignation Request").ToString(),
                new TextObject("{=adInquiryBankLeaveInfo}Are you sure you wish to submit your resignation?").ToString(),
                true, true,
                new TextObject("{=adConfirm}Confirm").ToString(),
                new TextObject("{=adCancel}Cancel").ToString(),
                () =>
                {
                    _performance = 0;
                    _bankJobLevel = 0;
                    ADInfo.Display("{=adBankWorkResignInfo}You have resigned from the Calradia Bank.", Colors.Red);
                },
                null), true, false);
        }

        private bool BankWorkCondition(MenuCallbackArgs args)
        {
            // The work options appear only in the settlement recorded at hiring.
            return IsBankStaff() && Settlement.CurrentSettlement.StringId == _workSettlementId;
        }

        private bool JoinBankCondition(MenuCallbackArgs args)
        {
            if (IsBankStaff())
            {
                return false;
            }
            // A hero without a map faction may apply; otherwise the faction must be the player's
            // own, hold no settlements and be at peace with every kingdom.
            if (Hero.MainHero.MapFaction == null)
            {
                return true;
            }
            if (Hero.MainHero.MapFaction.StringId != "player_faction")
            {
                return false;
            }
            if (!Hero.MainHero.MapFaction.Settlements.IsEmpty())
            {
                return false;
            }

            // A war leaves the option visible but disabled with a reason, unlike the earlier
            // checks, which hide it.
            var hasWarKingdom = Kingdom.All.Any(kingdom => kingdom.IsAtWarWith(Hero.MainHero.MapFaction));
            return hasWarKingdom ? args.SetOptionProperties(false, true, new TextObject("{=adMenuTipsJoinBank}We only hire law-abiding free citizens.")) : true;
        }
    }
}
