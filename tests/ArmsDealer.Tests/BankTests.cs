/*
 * Drives the bank mod through the game's menus and inquiries the way a player would, then checks
 * gold, deposit, loan, job level and performance. Each test starts a new campaign, usually through
 * OpenBank, and moves on by option ids with Choose. It answers whatever text or yes/no inquiry is
 * open and lets hours pass with Wait or PassHours so timed bank events fire. The helpers read
 * state back from the menu manager, the single BankCampaignBehavior and the last information
 * message, so each assertion sees what the step before it left behind. The amounts assume that a
 * new campaign gives the hero 10000 gold.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ArmsDealer.GUI;
using StoryMode;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    /// <summary>The business street and the bank, played as the host does.</summary>
    public class BankTests
    {
        private static GameMenuManager Menus => Campaign.Current.GameMenuManager;

        /// <summary>
        /// Single throws unless exactly one BankCampaignBehavior is registered, so a behaviour
        /// added twice makes every read of the bank fail.
        /// </summary>
        private static BankCampaignBehavior Bank => Campaign.Current.CampaignGameStarter.CampaignBehaviors.OfType<BankCampaignBehavior>().Single();

        /// <summary>
        /// Last throws while no message has been logged yet.
        /// </summary>
        private static string LastMessage => InformationManager.Messages.Last().Information;

        /// <summary>
        /// Ids come in the order GetShownOptions gives them, and the array comparisons check that
        /// order too.
        /// </summary>
        private static string[] Shown => Menus.GetShownOptions().Select(o => o.Key.IdString).ToArray();

        /// <summary>
        /// The tooltip is read as the reason an option is disabled, and it is null when the option
        /// has no tooltip; Single throws if the option is not shown at all.
        /// </summary>
        private static string Disabled(string option) => Menus.GetShownOptions().Single(o => o.Key.IdString == option).Value.Tooltip?.ToString();

        /// <summary>
        /// Options are picked in turn, so each later id must be on the menu that the earlier one
        /// opened.
        /// </summary>
        private static void Choose(params string[] options)
        {
            foreach (string option in options)
            {
                Menus.ChooseOption(option);
            }
        }

        private static void Type(string text) => InformationManager.AnswerTextInquiry(text);

        private static void OpenBank()
        {
            TestGame.StartNewCampaign();
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            // go_bank is an option of the business street menu that go_business_street opens, so
            // the two must come in this order.
            Choose("go_business_street", "go_bank");
        }

        /// <summary>Time passes; the 7:00 reminder is waved away ("Wait For Work") when it stops time.</summary>
        private static void Wait(int hours)
        {
            for (int i = 0; i < hours; i++)
            {
                // The check runs before each hour passes, so a reminder that opens during the last
                // hour is still open when Wait returns; WorkAShift and the reminder test rely on
                // that.
                if (InformationManager.OpenInquiry is InquiryData reminder && reminder.TitleText == "Time For Go To Work")
                {
                    // Answering false closes the reminder without going to work; answering true,
                    // as the reminder test does, opens the working menu.
                    InformationManager.AnswerInquiry(false);
                }
                TestGame.Module.PassHours(1);
            }
        }

        /// <summary>Joins the bank at 0:00 and waits until the next working day starts.</summary>
        private static void JoinAndWaitForTheNextDay()
        {
            OpenBank();
            Choose("join_bank", "konw_bank");
            // A full day passes so that the day of joining, on which start_work is refused as
            // already completed, is over.
            Wait(24);
        }

        /// <summary>One shift from 0:00 in the work menu: start at 7:00, answer the quiz, finish, and back at 0:00.</summary>
        private static void WorkAShift(bool rightAnswer = true)
        {
            Wait(7);
            // Wait(7) ends with the reminder that its last hour opened still up, so it is closed
            // here before start_work is chosen.
            InformationManager.AnswerInquiry(false);
            Choose("start_work");
            TestGame.Module.PassHours(8);
            // Eight hours into the shift the quiz is open as a text inquiry; the cast throws if
            // any other kind of inquiry is open.
            string quiz = ((TextInquiryData)InformationManager.OpenInquiry).Text;
            Type(rightAnswer ? Answer(quiz) : "-1");
            TestGame.Module.PassHours(3);
            // Three more hours bring the inquiry that ends the shift, and it is accepted.
            InformationManager.AnswerInquiry(true);
            Wait(9);
            // The shift leaves the work menu, so the bank and work menus are opened again; the
            // next WorkAShift begins with start_work and needs that menu.
            Choose("go_bank", "bank_work");
        }

        /// <summary>What a teller works out from the numbers in the question of the current level.</summary>
        private static string Answer(string quiz)
        {
            // Every run of digits becomes a number in the order it appears in the question; signs
            // and decimal points are not matched, so "1.5" gives 1 and 5.
            int[] n = Regex.Matches(quiz, @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            // The formula follows the level held now, so after a promotion the next quiz is
            // answered by the next case.
            switch (Bank.BankJobLevel)
            {
                // Level 1 subtracts the second number from the first: 120 and 45 give 75.
                case 1: return (n[0] - n[1]).ToString();
                // Level 2 grows the first number by 0.25% per step over the second plus the third
                // number and truncates: 1000, 2 and 2 give 1000 × 1.0025^4 ≈ 1010.04, so 1010.
                case 2: return ((int)(n[0] * Math.Pow(1.0025, n[1] + n[2]))).ToString();
                // Level 3 grows the first number by 0.4% per step over the second number: 1000 and
                // 10 give 1000 × 1.004^10 ≈ 1040.7, so 1040.
                case 3: return ((int)(n[0] * Math.Pow(1.004, n[1]))).ToString();
                // Level 4 and above take the smaller of 5000 times the second number plus the
                // third and 5000 times the first: 3, 2 and 700 give min(10700, 15000) = 10700.
                default: return Math.Min(n[1] * 5000 + n[2], n[0] * 5000).ToString();
            }
        }

        private static void SetLegacyToggle(bool on)
        {
            // The flag is set to false before the Ctrl+U chord, which is held down over one module
            // tick and released over the next.
            SubModule._configurationSettingsIsOpen = false;
            Input.PressKey(InputKey.LeftControl);
            Input.PressKey(InputKey.U);
            TestGame.Module.Tick();
            Input.ReleaseKey(InputKey.LeftControl);
            Input.ReleaseKey(InputKey.U);
            TestGame.Module.Tick();
            // The config view model is taken from the top screen; each Single throws unless there
            // is exactly one Gauntlet layer, one movie and, below, one toggle with that name.
            ConfigMenuVM screen = (ConfigMenuVM)ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().Single().Movies.Single().DataSource;
            screen.LogicalOptions.Options.OfType<ToggleOptionDataVM>().Single(o => o.Name == "Toggle Legacy Task").OptionValueAsBoolean = on;
            screen.ExecuteCommand("ExecuteDone");
            // One more tick follows ExecuteDone before the caller looks at the quest.
            TestGame.Module.Tick();
        }

        /// <summary>
        /// SingleOrDefault gives null when no legacy quest is active and throws if there are two,
        /// which is how the toggle test catches a second start.
        /// </summary>
        private static QuestBase LegacyQuest => Campaign.Current.QuestManager.Quests.SingleOrDefault(q => q.StringId == "ad_issue_legacy");

        [Fact]
        public void TheBusinessStreetLeadsFromTheTownToTheShopsAndBack()
        {
            OpenBank();
            // The first resume leaves the bank for the business street, and the second goes back
            // to the town menu.
            Choose("resume");

            Assert.Equal("ad_menu_business_street", Menus.CurrentMenu.StringId);
            Assert.Equal(new[] { "go_granary", "go_pigeon_company", "go_arms_dealer", "go_bank", "go_clinic", "resume" }, Shown);
            Choose("resume");
            Assert.Equal("town", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void DepositMovesGoldIntoTheDeposit()
        {
            OpenBank();
            Choose("saving_business", "deposit");
            Type("1000");

            // 10000 − 1000 = 9000 left in hand.
            Assert.Equal(9000, Hero.MainHero.Gold);
            Assert.Equal(1000, Bank.BankDeposit);
            Assert.Equal("You have deposited 1000 gold into the Calradia Bank.", LastMessage);
            // The saving menu title opens with the deposit amount.
            Assert.StartsWith("1000", Menus.CurrentMenu.MenuTitle.ToString());
        }

        [Fact]
        public void DrawMovesGoldOutOfTheDeposit()
        {
            OpenBank();
            Choose("saving_business", "deposit");
            Type("1000");
            Choose("draw");
            Type("400");

            // 10000 − 1000 + 400 = 9400 in hand, and 1000 − 400 = 600 still deposited.
            Assert.Equal(9400, Hero.MainHero.Gold);
            Assert.Equal(600, Bank.BankDeposit);
        }

        [Fact]
        public void ALoanGivesGoldOnceUntilItIsRepaid()
        {
            OpenBank();
            Choose("lending_business", "loan");
            Type("15000");

            // 15000 is the largest loan accepted, since 15001 is refused in a later test: 10000 +
            // 15000 = 25000.
            Assert.Equal(25000, Hero.MainHero.Gold);
            Assert.Equal(15000, Bank.BankLoan);
            // While a loan is open the menu offers only repayment, so a second loan cannot be
            // taken.
            Assert.Equal(new[] { "pay", "resume" }, Shown);
        }

        [Fact]
        public void RepayingLowersTheLoan()
        {
            OpenBank();
            Choose("lending_business", "loan");
            Type("5000");
            Choose("pay");
            Type("2000");

            // 10000 + 5000 − 2000 = 13000 in hand, and 5000 − 2000 leaves 3000 owed.
            Assert.Equal(13000, Hero.MainHero.Gold);
            Assert.Equal(3000, Bank.BankLoan);
        }

        [Fact]
        public void AWeekAddsInterestToTheDepositAndTakesTheLoansFromGold()
        {
            OpenBank();
            Choose("saving_business", "deposit");
            Type("10000");
            Choose("resume", "lending_business", "loan");
            Type("15000");
            Wait(24 * 7);

            // After the deposit and the loan the hero holds 10000 − 10000 + 15000 = 15000, so the
            // week adds 6 to the 10000 deposit and takes 15 from gold.
            Assert.Equal(10006, Bank.BankDeposit);
            Assert.Equal(14985, Hero.MainHero.Gold);
        }

        [Fact]
        public void AmountsThatAreNotNumbersOrAboveTheGoldOrTheDepositAreRefused()
        {
            OpenBank();
            Choose("saving_business", "deposit");
            Type("a lot");
            Assert.Equal("Invalid amount entered.", LastMessage);
            Choose("deposit");
            // 10001 is one more than the 10000 in hand.
            Type("10001");
            Assert.Equal("Your balance is insufficient.", LastMessage);
            Choose("draw");
            // Nothing has been deposited yet, so even 1 cannot be drawn.
            Type("1");
            Assert.Equal("Your balance is insufficient.", LastMessage);
            // A negative amount would move gold the other way past these checks.
            Choose("deposit");
            Type("-1000");
            Assert.Equal("Invalid amount entered.", LastMessage);
            Choose("draw");
            Type("-1000");
            Assert.Equal("Invalid amount entered.", LastMessage);

            // Gold and deposit are unchanged after every refused entry.
            Assert.Equal(10000, Hero.MainHero.Gold);
            Assert.Equal(0, Bank.BankDeposit);
        }

        [Fact]
        public void ALoanOverTheCapAndARepaymentOverTheLoanAreRefused()
        {
            OpenBank();
            Choose("lending_business", "loan");
            // 15001 is one over the largest loan accepted.
            Type("15001");
            Assert.Equal("The loan amount exceeds the maximum limit. Please enter a valid amount.", LastMessage);
            Choose("loan");
            Type("1000");
            Choose("pay");
            // 1001 is one more than the 1000 owed.
            Type("1001");
            Assert.Equal("The repayment amount exceeds the loan balance. Please enter a valid amount.", LastMessage);
            Choose("pay");
            Type("-5000");
            Assert.Equal("Invalid amount entered.", LastMessage);

            Assert.Equal(1000, Bank.BankLoan);
            // Only the 1000 loan went through: 10000 + 1000 = 11000.
            Assert.Equal(11000, Hero.MainHero.Gold);
        }

        [Fact]
        public void JoiningTheBankMakesThePlayerStaffOfThisTown()
        {
            OpenBank();
            Choose("join_bank", "konw_bank");

            Assert.Equal("You have successfully applied to join the Calradia Bank.", LastMessage);
            Assert.Equal(1, Bank.BankJobLevel);
            // After joining, bank_work takes the place of join_bank.
            Assert.Equal(new[] { "saving_business", "lending_business", "bank_work", "resume" }, Shown);
        }

        [Fact]
        public void AShiftWithTheRightAnswerRaisesPerformanceTradeAndPay()
        {
            JoinAndWaitForTheNextDay();
            Choose("bank_work");
            // Trade is read before the shift so the check does not depend on the starting skill.
            int trade = Hero.MainHero.GetSkillValue(DefaultSkills.Trade);
            WorkAShift();

            // Joining sets performance to 5 and a right answer adds 1; a level 1 shift pays 60, as
            // 10000 + 60 = 10060 shows.
            Assert.Equal(6, Bank.performance);
            Assert.Equal(10060, Hero.MainHero.Gold);
            Assert.Equal(trade + 1, Hero.MainHero.GetSkillValue(DefaultSkills.Trade));
            WorkAShift(rightAnswer: false);
            // A wrong answer leaves performance at 6 and adds nothing.
            Assert.Equal(6, Bank.performance);
            Assert.Contains(InformationManager.Messages, m => m.Information == "You performed poorly in this event.");
        }

        [Fact]
        public void FivePerformancePointsMoreGetATellerPromoted()
        {
            JoinAndWaitForTheNextDay();
            Choose("bank_work");
            // Five right answers take performance from 5 to 10.
            for (int i = 0; i < 5; i++)
            {
                WorkAShift();
            }
            // The work menu tells the rank and the performance that promotion needs.
            Assert.Contains("Your rank is Teller.", Menus.CurrentMenu.MenuTitle.ToString());
            Assert.Contains("Your performance is 10.", Menus.CurrentMenu.MenuTitle.ToString());
            Choose("promotion_rank");

            // The level is already 2 while the approval inquiry is still open.
            Assert.Equal(2, Bank.BankJobLevel);
            Assert.Equal("Promotion Approved", ((InquiryData)InformationManager.OpenInquiry).TitleText);
        }

        [Fact]
        public void AShiftOutsideTheHoursAndAPromotionWithoutThePerformanceAreRefused()
        {
            OpenBank();
            Choose("join_bank", "konw_bank", "bank_work");
            // On the day of joining start_work is refused as already done, and promotion is
            // refused below 10 points.
            Assert.Equal("Today's work has already been completed.", Disabled("start_work"));
            Assert.Equal("Promotion to the next rank requires 10 performance points.", Disabled("promotion_rank"));
            Wait(24);
            // A day later it is 0:00, before work starts.
            Assert.Equal("Work hours have not yet started.", Disabled("start_work"));
            Wait(12);
            // Twelve hours later the start has passed, so the day's work is missed.
            Assert.Equal("You have missed the start of the workday.", Disabled("start_work"));
        }

        [Fact]
        public void ResigningEndsTheJob()
        {
            OpenBank();
            Choose("join_bank", "konw_bank", "bank_work", "resign");

            // Resigning sets the level back to 0 and brings join_bank back.
            Assert.Equal(0, Bank.BankJobLevel);
            Assert.Equal("You have resigned from the Calradia Bank.", LastMessage);
            Assert.Contains("join_bank", Shown);
            // Joining again starts from the starting performance, not from the 0 left at resigning.
            Choose("join_bank", "konw_bank");
            Assert.Equal(5, Bank.performance);
        }

        [Fact]
        public void ABranchManagerManagesTheBankAndIsPaidAtTenInTheEvening()
        {
            JoinAndWaitForTheNextDay();
            Choose("bank_work");
            // Each round works one shift and takes the promotion as soon as it is enabled; Single
            // throws if promotion_rank is not shown, so the work menu must offer it at every level
            // below 5.
            while (Bank.BankJobLevel < 5)
            {
                WorkAShift();
                if (Menus.GetShownOptions().Single(o => o.Key.IdString == "promotion_rank").Value.IsEnabled)
                {
                    Choose("promotion_rank");
                    // The approval inquiry that the promotion opens is accepted before the next
                    // shift.
                    InformationManager.AnswerInquiry(true);
                }
            }

            // At level 5 the work menu offers management instead of shifts and promotion.
            Assert.Equal(new[] { "manage_bank", "resign", "resume" }, Shown);
            int gold = Hero.MainHero.Gold;
            Wait(22);
            // The pay is 20 per performance point, so 30 points would add 600.
            Assert.Equal(gold + Bank.performance * 20, Hero.MainHero.Gold);
            Choose("manage_bank");
            Assert.Equal("ad_menu_bank_manage", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void TheSevenOClockReminderLeadsToWorkAndMissedDaysEndInDismissal()
        {
            JoinAndWaitForTheNextDay();
            Wait(7);
            // Wait(7) leaves the reminder open, and accepting it goes straight to the working
            // menu.
            InformationManager.AnswerInquiry(true);
            Assert.Equal("ad_menu_bank_working", Menus.CurrentMenu.StringId);
            Choose("stop");

            Wait(15);
            // The unfinished shift costs one point by the end of the day: 5 becomes 4.
            Assert.Equal(4, Bank.performance);
            Assert.Equal("Your work for today is incomplete. Performance has decreased.", LastMessage);
            // Four more days, with each reminder waved away, take the remaining 4 points to 0, and
            // that ends the job.
            Wait(4 * 24);
            Assert.Equal(0, Bank.BankJobLevel);
            Assert.Equal("Due to your performance reaching zero, you have been dismissed from the Calradia Bank.", LastMessage);
        }

        [Fact]
        public void AWarOfThePlayersFactionGetsTheStaffDismissed()
        {
            OpenBank();
            Choose("join_bank", "konw_bank");
            Kingdom empire = MBObjectManager.Instance.GetObject<Kingdom>("empire");
            DeclareWarAction.Apply(empire, MBObjectManager.Instance.GetObject<Kingdom>("vlandia"));
            // A war the empire declares on vlandia leaves the job at level 1.
            Assert.Equal(1, Bank.BankJobLevel);

            DeclareWarAction.Apply(Clan.PlayerClan.MapFaction, empire);
            // Once the player's own faction is at war with the empire, the player is dismissed and
            // join_bank shows the refusal.
            Assert.Equal(0, Bank.BankJobLevel);
            Assert.StartsWith("Your actions have violated the neutrality", LastMessage);
            Assert.Equal("We only hire law-abiding free citizens.", Disabled("join_bank"));
        }

        [Fact]
        public void TheLegacyToggleStartsTheQuestOnceAndCancelsIt()
        {
            TestGame.StartNewCampaign();
            // The toggle starts the quest at once, before any bank is visited.
            SetLegacyToggle(true);
            QuestBase quest = LegacyQuest;
            Assert.Equal("Word has it that a legacy is waiting for you at the Calradia Bank. Visit a bank and claim it with the fortune code.",
                quest.JournalEntries.Single().LogText.ToString());
            // The tutorial-ended event must not start a second quest: LegacyQuest would throw on
            // two, and Assert.Same checks that the first is still the one.
            StoryModeEvents.OnStoryModeTutorialEndedEvent.Invoke();
            Assert.Same(quest, LegacyQuest);

            SetLegacyToggle(false);
            // Turning the toggle off ends the quest as not successful and takes it off the quest
            // list.
            Assert.True(quest.IsFinalized);
            Assert.False(quest.IsSuccessful);
            Assert.Null(LegacyQuest);
        }

        [Fact]
        public void ClaimingTheLegacyPutsTenMillionInTheDepositAndEndsTheQuest()
        {
            TestGame.StartNewCampaign();
            SetLegacyToggle(true);
            QuestBase quest = LegacyQuest;
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            Choose("go_business_street", "go_bank", "get_legacy");
            InformationManager.AnswerInquiry(true);

            // The legacy goes into the deposit, not into gold.
            Assert.Equal(10000000, Bank.BankDeposit);
            Assert.Contains(InformationManager.Messages, m => m.SoundEventPath == "event:/ui/notification/coins_positive");
            Assert.True(quest.IsSuccessful);
            Choose("resume");
            Assert.DoesNotContain("get_legacy", Shown);
        }
    }
}
