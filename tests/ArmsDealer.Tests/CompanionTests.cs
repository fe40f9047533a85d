/*
 * Drives the two story companions through a fresh campaign for each test, using only the game's
 * own conversation, inquiry and time APIs, and asserts on what comes out. The helpers share one
 * chain of calls: Start opens a campaign, Talk opens a conversation with a hero, Say picks player
 * lines by id, and PassDay answers any open inquiry and then lets a day pass. Zhang San's story
 * must be played in order. Each stage is read back through StoryStageZhangSan on the behaviour,
 * from the first meeting, to walking out at stage 2, to joining for good at stage 6. Messages and
 * Options turn the global message log and the offered lines into plain strings that the assertions
 * compare.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    /// <summary>The story companions Zhang San and Yuenv and Zhang San's wish to talk after a raid.</summary>
    public class CompanionTests
    {
        /// <summary>
        /// String ids of the two story heroes, passed to HeroOf to look up the Hero objects.
        /// </summary>
        private const string ZhangSan = "lord_ad_npc_zhangsan";
        private const string Yuenv = "lord_ad_npc_yuenv";

        private static ConversationManager Conversation => Campaign.Current.ConversationManager;

        /// <summary>
        /// Fetched again from Campaign.Current on each use, so it always reads the behaviour of the
        /// campaign that the latest Start created.
        /// </summary>
        private static ADWandererBehavior Story => Campaign.Current.CampaignBehaviorManager.GetBehavior<ADWandererBehavior>();

        private static Hero HeroOf(string id) => MBObjectManager.Instance.GetObject<Hero>(id);

        /// <summary>
        /// Every test calls this first. It closes any inquiry left open by the new campaign's start
        /// and records the message count, so that later message checks ignore what came before.
        /// </summary>
        private static void Start()
        {
            TestGame.StartNewCampaign();
            InformationManager.CloseInquiry();
            _firstMessage = InformationManager.Messages.Count;
        }

        /// <summary>
        /// Offset into the global message list, set by Start. Messages skips this many entries.
        /// </summary>
        private static int _firstMessage;

        /// <summary>The messages shown in this test's campaign.</summary>
        private static string[] Messages() => InformationManager.Messages.Skip(_firstMessage).Select(m => m.Information).ToArray();

        /// <summary>
        /// Ids of the player lines offered at the current point of the open conversation.
        /// </summary>
        private static string[] Options() => Conversation.GetPlayerOptions().Select(s => s.Id).ToArray();

        private static void Talk(string heroId) => Conversation.StartConversation(HeroOf(heroId).CharacterObject);

        /// <summary>Says the player's lines one after the other, each picked by its id.</summary>
        private static void Say(params string[] lineIds)
        {
            foreach (string id in lineIds)
            {
                // First throws when no offered line has the id. A line that is hidden at the
                // current story stage therefore fails the test right here.
                Conversation.ChooseOption(Conversation.GetPlayerOptions().First(s => s.Id == id));
            }
        }

        /// <summary>The player dismisses an inquiry that is still open (time stands still while it is), then a day passes.</summary>
        private static void PassDay()
        {
            // The type test also rules out null, so nothing is answered when no inquiry is open.
            if (InformationManager.OpenInquiry is InquiryData)
            {
                InformationManager.AnswerInquiry(true);
            }
            TestGame.Module.PassHours(24);
        }

        private static void MeetAndRecruitZhangSan()
        {
            Talk(ZhangSan);
            // Options 1, 2 and 4 in this order make up the first-meeting path that adds Zhang San
            // to the party, as ZhangSanJoinsThroughHisFirstMeetingLines checks.
            Say("ad_zhangsan_story_recruit_1_option_1", "ad_zhangsan_story_recruit_1_option_2", "ad_zhangsan_story_recruit_1_option_4");
        }

        private static void RejoinZhangSan(bool pill)
        {
            Talk(ZhangSan);
            Say("ad_zhangsan_story_recruit_2", "ad_zhangsan_story_recruit_2_reply_option_1");
            // With the pill the branch ends at stage 3. Without it, the conversation continues
            // toward the theft that FinishZhangSansStory plays out next.
            if (pill)
            {
                Say("ad_zhangsan_story_recruit_2_reply_2_option_1", "ad_zhangsan_story_recruit_2_reply_3_option_2");
            }
            else
            {
                Say("ad_zhangsan_story_recruit_2_reply_2_option_2", "ad_zhangsan_story_recruit_2_reply_5_option_1");
            }
        }

        /// <summary>Plays the story to stage 6: Zhang San joins, walks out, rejoins, steals and runs, and joins for good.</summary>
        private static void RecruitZhangSanForGood()
        {
            MeetAndRecruitZhangSan();
            FinishZhangSansStory();
        }

        private static void FinishZhangSansStory()
        {
            // The steps must run in this order. The first day makes him walk out, he rejoins
            // without the pill, a second day makes him steal and run, and a third talk makes him
            // join for good. CloseInquiry then clears the dialog left open by the last step.
            PassDay();
            RejoinZhangSan(false);
            PassDay();
            Talk(ZhangSan);
            Say("ad_zhangsan_story_recruit_3", "ad_zhangsan_story_recruit_3_reply_option_1", "ad_zhangsan_story_recruit_3_reply_1_option_2");
            InformationManager.CloseInquiry();
        }

        private static void BuyYuenvWine()
        {
            Talk(Yuenv);
            // These five lines end at the wine offer. Each caller then picks either the agree line
            // or the full-party line.
            Say("ad_yuenv_story_recruit_start", "ad_yuenv_story_recruit_prev_option_1", "ad_yuenv_story_recruit_bg_option_1",
                "ad_yuenv_story_recruit_bg_1_option_1", "ad_yuenv_story_recruit_bg_5_option_1");
        }

        private static void HireWanderer(string heroId)
        {
            Talk(heroId);
            // This is the game's ordinary hire line for wanderers.
            Say("wanderer_meet_player_response1");
        }

        [Fact]
        public void BothStoryHeroesArePlacedInATownOfTheirCulture()
        {
            Start();
            foreach (Hero hero in new[] { HeroOf(ZhangSan), HeroOf(Yuenv) })
            {
                Assert.Equal(Hero.CharacterStates.Active, hero.HeroState);
                Assert.True(hero.CurrentSettlement.IsTown);
                Assert.Equal(hero.Culture, hero.CurrentSettlement.Culture);
                Assert.Equal(hero.CurrentSettlement, hero.BornSettlement);
                Assert.Equal(hero.CurrentSettlement, hero.LastSeenPlace);
            }
        }

        [Fact]
        public void TheGamesRecruitAndHireLinesAreHiddenForTheStoryHeroes()
        {
            Start();
            // An ordinary wanderer serves as the control case: it shows the hire line does exist,
            // so its absence for the story heroes below means something.
            Talk("wanderer_empire_1");
            Assert.Contains("wanderer_meet_player_response1", Options());
            Talk(Yuenv);
            Assert.DoesNotContain("wanderer_meet_player_response1", Options());
            Assert.DoesNotContain("wanderer_meet_player_response2", Options());
            // Ending the first talk with this line makes the next talk offer start_1 instead of
            // the first opening.
            Say("ad_yuenv_story_recruit_end");
            Talk(Yuenv);
            Assert.Contains("ad_yuenv_story_recruit_start_1", Options());
            Assert.DoesNotContain("main_option_faction_hire", Options());

            Talk(ZhangSan);
            Assert.DoesNotContain("wanderer_meet_player_response1", Options());
            Say("ad_zhangsan_story_recruit_1_option_1", "ad_zhangsan_story_recruit_1_option_2", "ad_zhangsan_story_recruit_1_option_4");
            PassDay();
            // "cheat_choice" is added after the wanderer behaviour; its wrap comes on a campaign frame about five seconds later.
            Stopwatch clock = Stopwatch.StartNew();
            // Polls every 250 ms, ticking one frame and reopening the conversation each time. It
            // stops once cheat_choice is gone or after 10 s, and the assertion after the loop
            // reports a timeout.
            do
            {
                Thread.Sleep(250);
                TestGame.Module.Tick();
                Talk(ZhangSan);
            } while (Options().Contains("cheat_choice") && clock.ElapsedMilliseconds < 10000);
            Assert.DoesNotContain("cheat_choice", Options());
            Assert.DoesNotContain("main_option_faction_hire", Options());
        }

        [Fact]
        public void ZhangSanJoinsThroughHisFirstMeetingLines()
        {
            Start();
            MeetAndRecruitZhangSan();

            Hero zhangsan = HeroOf(ZhangSan);
            Assert.Contains(zhangsan, Clan.PlayerClan.Companions);
            Assert.Equal(MobileParty.MainParty, zhangsan.PartyBelongedTo);
            Assert.Contains(Messages(), m => m == "Zhang San joined the party");
        }

        [Fact]
        public void ZhangSanWalksOutOnTheNextDay()
        {
            Start();
            MeetAndRecruitZhangSan();
            PassDay();

            Hero zhangsan = HeroOf(ZhangSan);
            Assert.DoesNotContain(zhangsan, Clan.PlayerClan.Companions);
            Assert.Null(zhangsan.PartyBelongedTo);
            Assert.True(zhangsan.CurrentSettlement.IsTown);
            // Stage 2 is the walked-out stage that the rejoin line looks for.
            Assert.Equal(2, Story.StoryStageZhangSan);
            Assert.Equal("Pay off gambling debts", ((InquiryData)InformationManager.OpenInquiry).TitleText);
        }

        [Fact]
        public void ZhangSanRejoinsAfterTakingThePill()
        {
            Start();
            MeetAndRecruitZhangSan();
            PassDay();
            RejoinZhangSan(true);

            Assert.Contains(HeroOf(ZhangSan), Clan.PlayerClan.Companions);
            Assert.Equal(3, Story.StoryStageZhangSan);
        }

        [Fact]
        public void ZhangSanStealsTenThousandAndRuns()
        {
            Start();
            MeetAndRecruitZhangSan();
            PassDay();
            RejoinZhangSan(false);
            // With 12000 gold, the theft takes 10000 and leaves exactly 2000.
            Hero.MainHero.Gold = 12000;
            PassDay();

            Assert.DoesNotContain(HeroOf(ZhangSan), Clan.PlayerClan.Companions);
            Assert.Equal(5, Story.StoryStageZhangSan);
            Assert.Equal(2000, Hero.MainHero.Gold);
            Assert.Equal("Vanished without a trace", ((InquiryData)InformationManager.OpenInquiry).TitleText);
        }

        [Fact]
        public void ZhangSanJoinsForGoodAndStays()
        {
            Start();
            RecruitZhangSanForGood();
            // A further day after stage 6 must neither remove him from the party nor open an
            // inquiry.
            PassDay();

            Assert.Contains(HeroOf(ZhangSan), Clan.PlayerClan.Companions);
            Assert.Equal(6, Story.StoryStageZhangSan);
            Assert.Null(InformationManager.OpenInquiry);
        }

        [Fact]
        public void ZhangSanRemarksOnAWomanJoining()
        {
            Start();
            MeetAndRecruitZhangSan();
            // Hiring this wanderer while Zhang San is in the party posts his remark as a message.
            HireWanderer("wanderer_vlandia_1");

            Assert.Contains(Messages(), m => m.StartsWith("Hulunbei'er · Zhang San: Boss, women are never reliable"));
        }

        [Fact]
        public void YuenvJoinsForAGlassOfWine()
        {
            Start();
            // Gold is read before the purchase, so the assertion below measures a wine price of
            // exactly 100.
            int gold = Hero.MainHero.Gold;
            BuyYuenvWine();
            Say("ad_yuenv_story_recruit_bg_6_option_agree");

            Assert.Equal(gold - 100, Hero.MainHero.Gold);
            Assert.Contains(HeroOf(Yuenv), Clan.PlayerClan.Companions);
            Assert.Contains(Messages(), m => m.Contains("to buy a glass of wine for Alianna"));
        }

        [Fact]
        public void YuenvJoiningStartsAFeudWithYanyang()
        {
            Start();
            BuyYuenvWine();
            Say("ad_yuenv_story_recruit_bg_6_option_agree");

            Clan yanyang = MBObjectManager.Instance.GetObject<Clan>("ad_minor_clan_yanyang");
            Assert.True(yanyang.IsAtWarWith(Clan.PlayerClan));
            // Agreeing sets the relation with the Yanyang leader all the way down to -100.
            Assert.Equal(-100, yanyang.Leader.GetRelationWithPlayer());
        }

        [Fact]
        public void AfterADeclinedTalkZhangSanOpensTheNextConversationWithHisRemark()
        {
            Start();
            RecruitZhangSanForGood();
            // Raiding villagers makes him ask to talk. CancelInquiry declines, so his remark is
            // kept for the next conversation instead.
            new MapEvent(PartyBase.MainParty, MBObjectManager.Instance.GetObject<MobileParty>("villagers_empire_1_1").Party).AutoResolve();
            InformationManager.CancelInquiry();

            Talk(ZhangSan);
            Assert.StartsWith("Zhang San: Boss, back when I was a steppe bandit", Conversation.SaidLines.Single());
            Say("ad_zhangsan_after_raided_peasant_option_1");
            // Picking the first reply clears the pending reason back to 0 and records that the
            // peasant talk has happened.
            Assert.Equal(0, Story.TalkReasonZhangSan);
            Assert.True(Story.HasConversationPeasant);
        }

        [Fact]
        public void AfterRobbingACaravanZhangSanAsksToTalk()
        {
            Start();
            RecruitZhangSanForGood();
            new MapEvent(PartyBase.MainParty, MBObjectManager.Instance.GetObject<MobileParty>("caravan_empire_1").Party).AutoResolve();

            // Reason 3 is the one set after robbing a caravan.
            Assert.Equal(3, Story.TalkReasonZhangSan);
            Assert.Equal("Companion's Opinion", ((InquiryData)InformationManager.OpenInquiry).TitleText);
            // Accepting the inquiry starts a one-to-one conversation with him at once, opening
            // with his caravan remark.
            InformationManager.AnswerInquiry(true);
            Assert.Equal(HeroOf(ZhangSan), Hero.OneToOneConversationHero);
            Assert.StartsWith("Zhang San: Boss, robbing caravans?", Conversation.SaidLines.Single());
        }

        [Fact]
        public void AFullCompanionListOffersOnlyTheFullLines()
        {
            Start();
            // In this setup, three hired wanderers fill the companion list, so each story hero
            // offers only its full-party line and the count stays at 3.
            HireWanderer("wanderer_empire_1");
            HireWanderer("wanderer_vlandia_1");
            HireWanderer("wanderer_sturgia_1");

            Talk(ZhangSan);
            Say("ad_zhangsan_story_recruit_1_option_1", "ad_zhangsan_story_recruit_1_option_2");
            Assert.Equal(new[] { "ad_zhangsan_story_recruit_1_option_6" }, Options());
            Say("ad_zhangsan_story_recruit_1_option_6");
            BuyYuenvWine();
            Assert.Equal(new[] { "ad_yuenv_story_recruit_bg_6_option_full" }, Options());
            Say("ad_yuenv_story_recruit_bg_6_option_full");

            Assert.Equal(3, Clan.PlayerClan.Companions.Count);
        }

        [Fact]
        public void WithOneHundredGoldOrLessTheWineCannotBeBought()
        {
            Start();
            // Exactly 100 gold is not enough. Only the line that declines the wine is offered.
            Hero.MainHero.Gold = 100;
            Talk(Yuenv);
            Say("ad_yuenv_story_recruit_start");

            Assert.Equal(new[] { "ad_yuenv_story_recruit_prev_option_2" }, Options());
        }

        [Fact]
        public void ZhangSansStoryLinesShowOnlyAtTheirStage()
        {
            Start();
            Talk(ZhangSan);
            // The -1 option leaves the first meeting without recruiting him.
            Say("ad_zhangsan_story_recruit_1_option_-1");
            Talk(ZhangSan);
            Assert.DoesNotContain("ad_zhangsan_story_recruit_2", Options());
            Assert.DoesNotContain("ad_zhangsan_story_recruit_3", Options());
            // With the story lines hidden, the faction hire line is taken instead. A day later,
            // only the stage-2 line appears.
            Say("main_option_faction_hire");
            PassDay();

            Talk(ZhangSan);
            Assert.Contains("ad_zhangsan_story_recruit_2", Options());
            Assert.DoesNotContain("ad_zhangsan_story_recruit_3", Options());
        }

        [Fact]
        public void TheRemarkComesOnlyAfterTheMatchingRaid()
        {
            Start();
            MeetAndRecruitZhangSan();
            // Before stage 6, a caravan raid opens no inquiry.
            new MapEvent(PartyBase.MainParty, MBObjectManager.Instance.GetObject<MobileParty>("caravan_empire_1").Party).AutoResolve();
            Assert.Null(InformationManager.OpenInquiry);

            FinishZhangSansStory();
            // After the story is finished, a battle won against a lord's party also opens no
            // inquiry, and his greeting stays plain.
            new MapEvent(PartyBase.MainParty, MBObjectManager.Instance.GetObject<MobileParty>("lord_vlandia_2_party").Party).FinishBattle(BattleSideEnum.Attacker);
            Assert.Null(InformationManager.OpenInquiry);
            Talk(ZhangSan);
            Assert.Equal("Zhang San: Greetings.", Conversation.SaidLines.Single());
        }
    }
}
