/*
 * Tests the pigeon company and the arms dealer in Marmora's business street. GoTo starts a fresh
 * campaign, enters the town and opens a shop menu by option id. SendLetter picks send_message and
 * answers the text inquiry it opens. The tests check that the 100-gold fee moves from the player
 * to the town, that PassHours leads to the wait-and-talk menu, and that the talk happens where the
 * hero is and then returns the player to Marmora. They also check the trade tip against every
 * other town, and that the arms dealer's trade screen restores the market afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    /// <summary>The pigeon company (a letter to any hero, a paid trade tip) and the arms dealer.</summary>
    public class PigeonArmsDealerTests
    {
        /// <summary>
        /// Read again on every access, so each fresh campaign's menu manager is used.
        /// </summary>
        private static GameMenuManager Menus => Campaign.Current.GameMenuManager;

        private static Settlement Marmora => MBObjectManager.Instance.GetObject<Settlement>("town_empire_1");

        /// <summary>A new campaign, the player in Marmora's business street, then in the given shop.</summary>
        private static void GoTo(string shopOption)
        {
            TestGame.StartNewCampaign();
            PlayerEncounter.EnterSettlement(Marmora);
            Menus.ChooseOption("go_business_street");
            Menus.ChooseOption(shopOption);
        }

        /// <summary>Sends a letter naming the hero: the pigeon company's text inquiry, answered.</summary>
        private static void SendLetter(string name)
        {
            Menus.ChooseOption("send_message");
            // Answering must return true, or the test fails before any fee is checked.
            Assert.True(InformationManager.AnswerTextInquiry(name));
        }

        /// <summary>
        /// Last throws when no message has been shown yet.
        /// </summary>
        private static string LastMessage => InformationManager.Messages.Last().Information;

        [Fact]
        public void ALetterOpensATalkWithAHeroInAnotherTownAndTheTalkEndsBackHere()
        {
            GoTo("go_pigeon_company");
            Hero smith = MBObjectManager.Instance.GetObject<Hero>("notable_empire_2_1");
            int townGold = Marmora.Town.Gold;

            // The fee is 100: the player drops from 10000 to 9900 gold and Marmora's gold rises by
            // 100. After two hours the wait menu is shown; one more hour lets "continue" open the
            // talk.
            SendLetter("Decimus the Smith");
            Assert.Equal(9900, Hero.MainHero.Gold);
            Assert.Equal(townGold + 100, Marmora.Town.Gold);
            TestGame.Module.PassHours(2);
            Assert.Equal("ad_menu_wait_talk", Menus.CurrentMenu.StringId);
            TestGame.Module.PassHours(1);
            Menus.ChooseOption("continue");

            ConversationManager conversation = Campaign.Current.ConversationManager;
            Assert.Same(smith, conversation.OneToOneConversationHero);
            Assert.NotNull(PlayerEncounter.Current);
            // During the talk the player's party stands in the hero's own settlement with an
            // encounter open. Leaving ends both and brings the player back to Marmora's pigeon
            // menu.
            Assert.Same(smith.CurrentSettlement, MobileParty.MainParty.CurrentSettlement);
            conversation.ChooseOption(conversation.GetPlayerOptions().Single(s => s.Id == "hero_leave"));

            Assert.False(conversation.IsConversationInProgress);
            Assert.Null(PlayerEncounter.Current);
            Assert.Same(Marmora, MobileParty.MainParty.CurrentSettlement);
            Assert.Equal("ad_menu_pigeon_company", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void StoppingTheLetterGoesBackToThePigeonCompany()
        {
            GoTo("go_pigeon_company");
            SendLetter("Titus Varro");

            // Stopping the letter means no talk has started three hours later.
            Menus.ChooseOption("end_talk");
            TestGame.Module.PassHours(3);

            Assert.Equal("ad_menu_pigeon_company", Menus.CurrentMenu.StringId);
            Assert.False(Campaign.Current.ConversationManager.IsConversationInProgress);
        }

        [Fact]
        public void ATradeTipNamesTheMostProfitableGoodsToCarryToAnotherTown()
        {
            GoTo("go_pigeon_company");
            int townGold = Marmora.Town.Gold;
            // The best deal here: the largest sell price elsewhere minus the buy price in Marmora.
            var best = Marmora.ItemRoster.SelectMany(e => Settlement.All.Where(s => s.IsTown && s != Marmora).Select(s => new
            {
                e.EquipmentElement.Item,
                Town = s,
                Profit = s.Town.MarketData.GetPrice(e.EquipmentElement, MobileParty.MainParty, true) - Marmora.Town.MarketData.GetPrice(e.EquipmentElement, MobileParty.MainParty, false)
            })).OrderByDescending(d => d.Profit).First();

            // The tip costs the same 100 as a letter.
            Menus.ChooseOption("buy_a_message");

            Assert.Equal("ad_menu_best_goods_information", Menus.CurrentMenu.StringId);
            Assert.Contains("是把" + best.Item.Name + "卖到" + best.Town.Name + "，利润为" + best.Profit, Menus.CurrentMenu.MenuTitle.ToString());
            Assert.Equal(9900, Hero.MainHero.Gold);
            Assert.Equal(townGold + 100, Marmora.Town.Gold);

            // With nothing in the market there is no tip, and nothing is charged.
            Menus.ChooseOption("resume");
            // With an empty market, the tip shows a message instead and charges nothing: gold
            // stays at 9900.
            Marmora.ItemRoster.Clear();
            Menus.ChooseOption("buy_a_message");
            Assert.Equal("当前城镇没有适合您的生意", LastMessage);
            Assert.Equal(9900, Hero.MainHero.Gold);
        }

        [Fact]
        public void TheArmsDealerSellsTheModsItemsInTheTradeScreenAndPutsTheMarketBackAfter()
        {
            GoTo("go_arms_dealer");
            int townGold = Marmora.Town.Gold;
            List<ItemRosterElement> market = Marmora.ItemRoster.ToList();
            ItemObject bomb = MBObjectManager.Instance.GetObject<ItemObject>("ad_boom");

            // While trading, the left roster holds exactly the ids in LogicArms.instance.weaponId,
            // 99 of each, and the town has 9999999 gold.
            Menus.ChooseOption("begin_arms_deal");
            InventoryLogic trade = ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic;
            Assert.Equal(LogicArms.instance.weaponId.OrderBy(id => id), trade.LeftItemRoster.Select(e => e.EquipmentElement.Item.StringId).OrderBy(id => id));
            Assert.All(trade.LeftItemRoster, e => Assert.Equal(99, e.Amount));
            Assert.Equal(9999999, Marmora.Town.Gold);
            // The price is read before the transfer, so the expected cost is 2 × price.
            int price = trade.GetItemPrice(bomb, false);
            Assert.True(trade.TransferItem(bomb, 2, false));
            trade.DoneLogic();

            Assert.Equal(10000 - 2 * price, Hero.MainHero.Gold);
            Assert.Equal(2, MobileParty.MainParty.ItemRoster.GetItemNumber(bomb));
            // After DoneLogic the town's gold and its market are what they were before, and the
            // trade screen is closed.
            Assert.Equal(townGold, Marmora.Town.Gold);
            Assert.Equal(market, Marmora.ItemRoster.ToList());
            Assert.IsNotType<InventoryState>(Game.Current.GameStateManager.ActiveState);
        }

        [Fact]
        public void TheLetterAndTheTipNeedOneHundredGold()
        {
            GoTo("go_pigeon_company");
            // One short of the 100 fee: both paid options are shown but disabled.
            Hero.MainHero.Gold = 99;

            var paid = Menus.GetShownOptions().Where(o => o.Key.IdString == "send_message" || o.Key.IdString == "buy_a_message").ToList();
            Assert.Equal(2, paid.Count);
            Assert.All(paid, o => Assert.False(o.Value.IsEnabled));
        }

        [Fact]
        public void ANameOfNobodyOrOfAHeroWhoCannotTalkCostsNothing()
        {
            GoTo("go_pigeon_company");

            // An unknown name gives "Not Find this person" and no fee.
            SendLetter("Nobody Here");
            Assert.Equal("Not Find this person", LastMessage);
            // The player himself, and a lord held prisoner.
            foreach (string name in new[] { "Player", "Godric" })
            {
                // Each refused letter adds exactly one message.
                int count = InformationManager.Messages.Count;
                SendLetter(name);
                Assert.Equal(count + 1, InformationManager.Messages.Count);
                Assert.StartsWith("Can not Talk To", LastMessage);
            }

            // None of the three failed letters charged anything.
            Assert.Equal(10000, Hero.MainHero.Gold);
            Assert.Equal("ad_menu_pigeon_company", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void ANameThatSeveralHeroesShareGivesAChoiceAfterTheFee()
        {
            GoTo("go_pigeon_company");

            // Two heroes share the name. The fee is taken before the choice, and the heroes are
            // matched by identifier rather than by their order in the list.
            SendLetter("Yaromir");
            MultiSelectionInquiryData choice = (MultiSelectionInquiryData)InformationManager.OpenInquiry;
            Assert.Equal(new[] { "lord_sturgia_1", "noble_sturgia_1" }, choice.InquiryElements.Select(e => (string)e.Identifier).OrderBy(id => id));
            Assert.Equal(9900, Hero.MainHero.Gold);
            int son = choice.InquiryElements.FindIndex(e => (string)e.Identifier == "noble_sturgia_1");
            InformationManager.AnswerMultiSelectionInquiry(new[] { son });
            TestGame.Module.PassHours(3);
            Menus.ChooseOption("continue");

            Assert.Equal("noble_sturgia_1", Campaign.Current.ConversationManager.OneToOneConversationHero.StringId);
            // Ends the talk so no conversation stays open.
            Campaign.Current.ConversationManager.EndConversation();
        }

        [Fact]
        public void ZhangSanRefusesTheLetterAtStoryStagesTwoToFiveAndKeepsTheFee()
        {
            GoTo("go_pigeon_company");
            ADWandererBehavior story = Campaign.Current.CampaignBehaviorManager.GetBehavior<ADWandererBehavior>();

            // At story stages 2 through 5 the hero refuses, yet the 100 fee is kept each time.
            // Stage 1 goes on to the wait menu.
            for (short stage = 2; stage <= 5; stage++)
            {
                story.StoryStageZhangSan = stage;
                int gold = Hero.MainHero.Gold;
                SendLetter("Zhang San");
                Assert.Equal("Can not Talk To ZhangSan", LastMessage);
                Assert.Equal(gold - 100, Hero.MainHero.Gold);
                Assert.Equal("ad_menu_pigeon_company", Menus.CurrentMenu.StringId);
            }
            story.StoryStageZhangSan = 1;
            SendLetter("Zhang San");
            Assert.Equal("ad_menu_wait_talk", Menus.CurrentMenu.StringId);
        }
    }
}
