/*
 * Drives the module's clinic, village and granary menus the way a player would. Each test starts a
 * new campaign, enters a settlement, picks menu options by id and answers any inquiry, then checks
 * gold, food, renown, relations and which menu is open. Enter walks into a settlement and through
 * a list of options, Option reports whether a shown option is enabled and why, and Text turns a
 * localization id into the string a tooltip should hold. The expected numbers trace back to the
 * starting state, such as 10000 gold and 23 prisoners.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    /// <summary>The clinic, village rebuild and donation, and the granary.</summary>
    public class VillageGranaryClinicTests
    {
        private static GameMenuManager Menus => Campaign.Current.GameMenuManager;

        private static T Get<T>(string id) where T : MBObjectBase => MBObjectManager.Instance.GetObject<T>(id);

        /// <summary>
        /// Options are chosen in the order given, each from whatever menu the previous one opened;
        /// the settlement is read after the last choice.
        /// </summary>
        private static Settlement Enter(string settlementId, params string[] options)
        {
            PlayerEncounter.EnterSettlement(Get<Settlement>(settlementId));
            Choose(options);
            return Settlement.CurrentSettlement;
        }

        private static void Choose(params string[] options)
        {
            foreach (string option in options)
            {
                Menus.ChooseOption(option);
            }
        }

        /// <summary>The shown option's arguments (enabled or not, and why); null when it is hidden.</summary>
        private static MenuCallbackArgs Option(string id) => Menus.GetShownOptions().SingleOrDefault(o => o.Key.IdString == id).Value;

        /// <summary>
        /// Builds the string from a localization id, so the expected text is whatever the module's
        /// string file holds and not a copy kept in the test; an id followed by text, as in the
        /// at-war check, also carries that text.
        /// </summary>
        private static string Text(string id) => new TextObject(id).ToString();

        [Fact]
        public void EachBanditClanInfestsOneHideoutAndTheBlackFlagCampHasItsOwnText()
        {
            TestGame.StartNewCampaign();

            // Hideout ownership is checked only after 72 hours of campaign time have run.
            TestGame.Module.PassHours(24 * 3);

            Assert.Equal("ad_bandit_blackflag", Get<Settlement>("hideout_ad_blackflag_1").OwnerClan?.StringId);
            // Exactly one looters hideout may be infested.
            Assert.Single(Hideout.All, h => h.IsInfested && h.Settlement.Culture.StringId == "looters");
            Enter("hideout_ad_blackflag_1");
            Assert.StartsWith("You spy though the trees", Menus.CurrentMenu.MenuTitle.ToString());
            // An ordinary forest hideout is the control: its title must not pick up the black flag
            // camp's text.
            Enter("hideout_forest_2");
            Assert.DoesNotContain("You spy", Menus.CurrentMenu.MenuTitle.ToString());
        }

        /// <summary>
        /// Single throws when the party has no stack of that troop, or more than one, so a missing
        /// troop fails here and not in the assert.
        /// </summary>
        private static TroopRosterElement Troop(string id) => MobileParty.MainParty.MemberRoster.GetTroopRoster().Single(e => e.Character.StringId == id);

        [Fact]
        public void TreatingTheChosenPatientsHealsThemAndCostsAHundredEach()
        {
            TestGame.StartNewCampaign();
            Enter("town_empire_1", "go_business_street", "go_clinic", "treat");

            // The wounded: the player (70 hit points), the recruits (2 wounded), the archers (1).
            InformationManager.AnswerMultiSelectionInquiry(new[] { 0, 1 });
            Choose("pay_treat");

            // Indices 0 and 1 pick the player and the recruits, so three patients are paid for:
            // 100 for the player and 200 for the two recruits; the archer at index 2 stays
            // wounded.
            Assert.Equal(100, Hero.MainHero.HitPoints);
            Assert.Equal(0, Troop("imperial_recruit").WoundedNumber);
            Assert.Equal(1, Troop("imperial_archer").WoundedNumber);
            Assert.Equal(10000 - 100 - 200, Hero.MainHero.Gold);
            // After payment the clinic menu is shown again.
            Assert.Equal("ad_menu_clinic", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void TreatingEveryoneHealsTheWholePartyAndThenThereIsNobodyToTreat()
        {
            TestGame.StartNewCampaign();
            Enter("town_empire_1", "go_business_street", "go_clinic", "treat_all", "pay_treat");

            Assert.Equal(100, Hero.MainHero.HitPoints);
            Assert.All(MobileParty.MainParty.MemberRoster.GetTroopRoster(), e => Assert.Equal(0, e.WoundedNumber));
            // treat_all pays for four patients at 100 each: the player, two recruits and one
            // archer.
            Assert.Equal(10000 - 400, Hero.MainHero.Gold);
            // Nobody wounded: both treat options are disabled.
            Assert.False(Option("treat").IsEnabled);
            // With nobody wounded, treat_all is still shown, and its tooltip is the clinic's treat
            // text.
            Assert.Equal(Text("{=adMenuTipsClinicTreat}"), Option("treat_all").Tooltip.ToString());
        }

        [Fact]
        public void RebuildingALootedVillageWithPrisonersGivesUpTheTwentyWeakest()
        {
            TestGame.StartNewCampaign();
            Settlement village = Enter("village_empire_1_2", "rebuild_village", "donate_prisoners");
            // Donating prisoners asks for confirmation, answered by the yes option.
            Choose("yes");

            Assert.Equal(VillageStates.Normal, village.Village.VillageState);
            // Looters (5) and Vlandian recruits (12) go first, then 3 of the 6 Sturgian recruits.
            Assert.Equal(3, MobileParty.MainParty.PrisonRoster.TotalManCount);
            Assert.Equal(20, village.ItemRoster.TotalFood);
            Assert.Equal(10, (int)village.Notables[0].GetRelationWithPlayer());
            Assert.Equal(80f, Clan.PlayerClan.Renown);
            // Rebuilding ends the visit: afterwards no menu is open and the player is in no
            // settlement.
            Assert.Null(Menus.CurrentMenu);
            Assert.Null(Settlement.CurrentSettlement);
        }

        [Fact]
        public void RebuildingALootedVillageWithGoldCostsTenThousand()
        {
            TestGame.StartNewCampaign();
            Settlement village = Enter("village_empire_1_2", "rebuild_village");
            Choose("donate_money");

            Assert.Equal(VillageStates.Normal, village.Village.VillageState);
            // The whole 10000 is spent, and the prisoners are left untouched.
            Assert.Equal(0, Hero.MainHero.Gold);
            Assert.Equal(23, MobileParty.MainParty.PrisonRoster.TotalManCount);
        }

        [Fact]
        public void DonatingToAPoorVillageRaisesItsHearthAndTheNotablesRelation()
        {
            TestGame.StartNewCampaign();
            Settlement village = Enter("village_empire_1_1", "go_donate_village", "donate_village");

            // The 5000 donated leaves the player's 10000 and is added to the village's 1500;
            // afterwards the village's own menu is shown again.
            Assert.Equal(500f, village.Village.Hearth);
            Assert.Equal(1500 + 5000, village.Village.Gold);
            Assert.Equal(5000, Hero.MainHero.Gold);
            Assert.Equal(2, (int)village.Notables[0].GetRelationWithPlayer());
            Assert.Equal("village", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void TheGranaryShowsHowManyDaysTheFoodLastsAndTheFillPrice()
        {
            TestGame.StartNewCampaign();
            Enter("town_sturgia_1", "go_business_street", "go_granary");

            // No food, losing 4 a day: 0 days; filling 120 at 1.5 times a grain price of 10.
            Assert.Contains("approximately 0 days", Menus.CurrentMenu.MenuTitle.ToString());
            Assert.Contains("(1800", Menus.GetShownOptions().Single(o => o.Key.IdString == "buy_food_denote").Key.Text.ToString());
            // resume leaves the granary for the business street it was opened from.
            Choose("resume");
            Assert.Equal("ad_menu_business_street", Menus.CurrentMenu.StringId);
        }

        [Fact]
        public void FoodMovedIntoTheGranaryOnTheInventoryScreenIsDonatedToTheTown()
        {
            TestGame.StartNewCampaign();
            ItemObject wine = Get<ItemObject>("wine");
            ItemObject sword = Get<ItemObject>("imperial_sword");
            MobileParty.MainParty.ItemRoster.AddToCounts(wine, 2);
            MobileParty.MainParty.ItemRoster.AddToCounts(sword, 1);
            // A castle's granary opens straight from the castle menu, without a business street,
            // and denote_food opens the inventory screen.
            Settlement castle = Enter("castle_empire_1", "go_granary", "denote_food");

            InventoryLogic inventory = ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic;
            // TransferItem reports whether the move was accepted: grain goes in and wine is
            // refused, and wine's item type is checked below to be Goods.
            Assert.True(inventory.TransferItem(Get<ItemObject>("grain"), 10, true));
            Assert.False(inventory.TransferItem(wine, 2, true));
            // What is not food goes back to the party, not lost with the stash.
            Assert.True(inventory.TransferItem(sword, 1, true));
            // DoneLogic closes the screen and settles the stash: the grain reaches the castle's
            // stocks and the sword goes back to the party.
            inventory.DoneLogic();

            Assert.Equal(1, MobileParty.MainParty.ItemRoster.GetItemNumber(sword));

            Assert.Equal(70f, castle.Town.FoodStocks);
            Assert.Equal(51f, Clan.PlayerClan.Renown);
            // The party's 10 grain were all moved, so none is left.
            Assert.Equal(0, MobileParty.MainParty.ItemRoster.GetItemNumber(Get<ItemObject>("grain")));
            Assert.Equal(ItemObject.ItemTypeEnum.Goods, wine.ItemType);
            // No InventoryState is active once DoneLogic has run.
            Assert.Null(Game.Current.GameStateManager.ActiveState as InventoryState);
        }

        [Fact]
        public void FillingTheGranaryPaysForTheMissingFood()
        {
            TestGame.StartNewCampaign();
            Settlement town = Enter("town_empire_1", "go_business_street", "go_granary", "buy_food_denote");

            // 60 missing at 1.5 times a grain price of 9.
            Assert.Equal(150f, town.Town.FoodStocks);
            // 60 missing times 9 times 1.5 is 810 paid, and the stocks reach 150, the level a full
            // granary holds.
            Assert.Equal(10000 - 810, Hero.MainHero.Gold);
            Assert.Equal(60f, Clan.PlayerClan.Renown);
        }

        [Fact]
        public void BribingTheOfficialsBuysTenGrainFromTheTownStocks()
        {
            TestGame.StartNewCampaign();
            Settlement town = Enter("town_empire_1", "go_business_street", "go_granary", "bribery_for_food");

            // The stocks fall from 90 (150 less the 60 missing in the fill test) to 80, and the
            // party's grain goes from 10 to 20; the 130 paid goes into the town's 20000 gold.
            Assert.Equal(80f, town.Town.FoodStocks);
            Assert.Equal(20, MobileParty.MainParty.ItemRoster.GetItemNumber(Get<ItemObject>("grain")));
            Assert.Equal(10000 - 130, Hero.MainHero.Gold);
            Assert.Equal(20000 + 130, town.Town.Gold);
        }

        [Fact]
        public void WaitingOutTheFamineSchemeCostsSecurityHearthsAndFiftyRelation()
        {
            TestGame.StartNewCampaign();
            // store_for_Sell starts the famine scheme; after the first continue the market holds
            // no grain, and the second continue starts the wait.
            Settlement town = Enter("town_sturgia_1", "go_business_street", "go_granary", "store_for_Sell", "continue");
            Assert.Equal(0, town.Town.MarketData.GetItemCountOfCategory(Get<ItemObject>("grain").ItemCategory));
            Choose("continue");

            // 4 * 24 + 1 hours carries the wait just past four full days before the results are
            // read.
            TestGame.Module.PassHours(4 * 24 + 1);

            Assert.Equal("ad_menu_store_sell_5", Menus.CurrentMenu.StringId);
            // Waiting out the scheme costs 60 security and 30 hearth from the first bound village,
            // and takes the owner clan leader's relation to -50.
            Assert.Equal(40f - 60f, town.Town.Security);
            Assert.Equal(250f - 30f, town.BoundVillages[0].Hearth);
            Assert.Equal(0, MobileParty.MainParty.ItemRoster.TotalFood);
            Assert.Equal(-50, (int)town.OwnerClan.Leader.GetRelationWithPlayer());
        }

        [Fact]
        public void StoppingTheFamineSchemeEarlySellsTheFoodDearAndCostsTenRelation()
        {
            TestGame.StartNewCampaign();
            Settlement town = Enter("town_sturgia_1", "go_business_street", "go_granary", "store_for_Sell", "continue", "continue");
            // Gold is taken once the wait has started, so the sale must bring in more than 10000
            // on top of it.
            int gold = Hero.MainHero.Gold;

            // Only 30 hours pass before stop and sell, so the scheme ends early on
            // ad_menu_store_sell_6 with security down 20 instead of 60.
            TestGame.Module.PassHours(30);
            Choose("stop", "sell");

            Assert.Equal("ad_menu_store_sell_6", Menus.CurrentMenu.StringId);
            Assert.Equal(40f - 20f, town.Town.Security);
            Assert.True(Hero.MainHero.Gold > gold + 10000);
            Assert.Equal(0, MobileParty.MainParty.ItemRoster.TotalFood);
            Assert.Equal(-10, (int)town.Notables[0].GetRelationWithPlayer());
        }

        [Fact]
        public void WithoutEnoughGoldNothingCanBePaid()
        {
            TestGame.StartNewCampaign();
            // Subtracting the current gold leaves exactly zero, so every paid option below has
            // nothing to pay with.
            Hero.MainHero.ChangeHeroGold(-Hero.MainHero.Gold);

            Enter("town_empire_1", "go_business_street", "go_clinic", "treat_all");
            // The pay option is still shown, and its tooltip is the clinic's pay text.
            Assert.Equal(Text("{=adMenuTipsClinicPayTreat}"), Option("pay_treat").Tooltip.ToString());
            // Two resumes step back from the treat screen through the clinic to the business
            // street before the granary opens.
            Choose("resume", "resume", "go_granary");
            Assert.False(Option("buy_food_denote").IsEnabled);
            Assert.False(Option("bribery_for_food").IsEnabled);
            Enter("village_empire_1_2", "rebuild_village");
            Assert.False(Option("donate_money").IsEnabled);
            Enter("village_empire_1_1", "go_donate_village");
            Assert.False(Option("donate_village").IsEnabled);
        }

        [Fact]
        public void FewerThanTwentyPrisonersCannotRebuildAVillage()
        {
            TestGame.StartNewCampaign();
            // Removing the 12 Vlandian recruits leaves 11 of the 23 prisoners, 9 short of the 20 a
            // rebuild needs, and the tooltip must name that 9.
            MobileParty.MainParty.PrisonRoster.RemoveTroop(Get<CharacterObject>("vlandian_recruit"), 12);
            Enter("village_empire_1_2", "rebuild_village");

            Assert.False(Option("donate_prisoners").IsEnabled);
            Assert.Contains(" 9 ", Option("donate_prisoners").Tooltip.ToString());
        }

        [Fact]
        public void ADonationWaitsForItsCooldown()
        {
            TestGame.StartNewCampaign();
            Enter("village_empire_1_1", "go_donate_village", "donate_village");
            // Right after a donation, the entry option is shown but disabled.
            Assert.False(Option("go_donate_village").IsEnabled);

            // Passing exactly the configured cooldown, cast to whole hours, is enough to enable it
            // again.
            TestGame.Module.PassHours((int)ConfigManager.Instance.Config.DonateCooldown);

            Assert.True(Option("go_donate_village").IsEnabled);
        }

        [Fact]
        public void AtWarWithTheOwnerThereIsNoRebuildDonationOrGranary()
        {
            TestGame.StartNewCampaign();
            // Declaring war on the empire kingdom makes the owners of the empire village and
            // castle entered below the player's enemies.
            DeclareWarAction.Apply(Clan.PlayerClan, Get<Kingdom>("empire"));

            Enter("village_empire_1_2");
            Assert.Equal(Text("{=adMenuTipsIsAtWar}Is At War"), Option("rebuild_village").Tooltip.ToString());
            Enter("village_empire_1_1");
            Assert.False(Option("go_donate_village").IsEnabled);
            Enter("castle_empire_1", "go_granary");
            // At war, the granary's food options are hidden, so Option returns null, while rebuild
            // shows an at-war tooltip and donation is disabled.
            Assert.Null(Option("denote_food"));
            Assert.Null(Option("buy_food_denote"));
        }

        [Fact]
        public void AFullGranaryCannotBeFilledAndAFedTownHasNoFamineScheme()
        {
            TestGame.StartNewCampaign();
            // 150 is the level the fill test tops the granary up to, so the granary counts as
            // full.
            Get<Settlement>("town_empire_1").Town.FoodStocks = 150;
            Enter("town_empire_1", "go_business_street", "go_granary");

            Assert.Equal(Text("{=adMenuTipsGranaryIsFull}"), Option("buy_food_denote").Tooltip.ToString());
            // A town with full stocks gets no famine scheme: store_for_Sell is shown but disabled.
            Assert.False(Option("store_for_Sell").IsEnabled);
        }
    }
}
