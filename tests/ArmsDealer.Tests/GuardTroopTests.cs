/*
 * Drives the guard-troop feature the way a player would. Each test starts a new campaign through
 * TestGame, then steers the game menus, text and selection inquiries, and the party, inventory and
 * config screens. It then checks the first guard troop, the main party's rosters and gold, and the
 * state kept in MainTroopLogic.instance. The helpers build on each other: OpenManager calls
 * EnterManager, Promote calls NameAndPick, and Battle needs guards already promoted. Tests that
 * change the shared ConfigManager settings put them back in a finally block, since every test
 * after them reads the same config.
 */
using System.Linq;
using ArmsDealer.GUI;
using SandBox.ViewModelCollection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    public class GuardTroopTests
    {
        /// <summary>
        /// Read from Campaign.Current on every use, so after StartNewCampaign it is always the new
        /// campaign's menu manager.
        /// </summary>
        private static GameMenuManager Menus => Campaign.Current.GameMenuManager;

        /// <summary>
        /// The troop in the first guard slot, read on each use. The first test asserts it is the
        /// same object as the one found under its registered id.
        /// </summary>
        private static CharacterObject Guard => MainTroopLogic.instance.character[0];

        /// <summary>
        /// Single throws unless exactly one shown option has this id, so a test stops here when the
        /// current menu is not the expected one. The returned args carry the option's IsEnabled and
        /// Tooltip after its condition has run.
        /// </summary>
        private static MenuCallbackArgs Option(string id) => Menus.GetShownOptions().Single(o => o.Key.IdString == id).Value;

        private static CharacterObject Troop(string id) => CharacterObject.Find(id);

        /// <summary>A new campaign, the player's clan owning Marmora, in its keep with the manager open.</summary>
        private static void OpenManager(bool owned = true)
        {
            // Starts a new campaign each time, so no menu state, gold or roster carries over from
            // an earlier test or an earlier call.
            TestGame.StartNewCampaign();
            Settlement town = MBObjectManager.Instance.GetObject<Settlement>("town_empire_1");
            if (owned)
            {
                // Both the town's owner clan and the clan's settlement list are set, so the town
                // belongs to the player whichever side the ownership is read from.
                town.OwnerClan = Clan.PlayerClan;
                Clan.PlayerClan.Settlements.Add(town);
            }
            EnterManager(owned);
        }

        private static void EnterManager(bool owned = true)
        {
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            // The keep menu has to be open first, because the manager option is shown there.
            Menus.ChooseOption("town_keep");
            // For an unowned town the manager option is only shown; the test
            // TheManagerOpensOnlyInAPlayerSettlementAndAsksForANameFirst reads it as disabled with
            // a tooltip.
            if (owned)
            {
                Menus.ChooseOption("AD_Manage_DIY_Troops");
            }
        }

        /// <summary>Names the first guard troop, then picks soldiers for it on the party screen.</summary>
        private static void NameAndPick(string troopId, int count)
        {
            Menus.ChooseOption("DIY_Troops_1");
            // The name inquiry has to be answered before the troop's detail menu opens. The test
            // TheManagerOpensOnlyInAPlayerSettlementAndAsksForANameFirst checks that order.
            InformationManager.AnswerTextInquiry("Iron Guard");
            Menus.ChooseOption("Upgrade DIY");
            Menus.ChooseOption("AD_DIY_Upgrade_Menu_Option_1");
            PartyScreenLogic screen = ((PartyState)Game.Current.GameStateManager.ActiveState).PartyScreenLogic;
            // Moves count soldiers of troopId on the right-hand member roster. With 6 infantrymen
            // and count 3, promoting leaves 3 infantrymen and 3 guards.
            screen.MoveTroop(Troop(troopId), count, PartyScreenLogic.TroopType.Member, PartyScreenLogic.PartyRosterSide.Right);
            // DoneLogic closes the party screen and returns to the menu with the pick kept, so the
            // cost option can be shown.
            screen.DoneLogic();
        }

        private static void Promote(int count)
        {
            NameAndPick("imperial_infantryman", count);
            // Pays for the picked men and turns them into guards. Three men cost 3000 gold here
            // (1000 each at the first tier).
            Menus.ChooseOption("DIY_Cost");
        }

        /// <summary>Attacks the party; the first guard strikes down that many enemies; the player leaves the scoreboard.</summary>
        private static void Battle(string partyId, int kills)
        {
            // Choosing attack opens the battle mission with the scoreboard as its observer. That
            // is why the cast below succeeds.
            EncounterManager.StartPartyEncounter(PartyBase.MainParty, MBObjectManager.Instance.GetObject<MobileParty>(partyId).Party);
            Menus.ChooseOption("attack");
            Mission mission = Mission.Current;
            // First throws if no guard is on the field, so Promote has to run before Battle.
            Agent guard = mission.Agents.First(a => a.Character == Guard);
            for (int i = 0; i < kills; i++)
            {
                // Each 1000-damage hit removes the first active enemy. First throws if kills is
                // more than the enemy side fields.
                mission.MeleeHit(guard, mission.PlayerEnemyTeam.ActiveAgents.First(), guard.Equipment[EquipmentIndex.Weapon0], 1000);
            }
            ((SPScoreboardVM)mission.GetMissionBehaviour<BattleObserverMissionLogic>().BattleObserver).OnExitBattle();
        }

        [Fact]
        public void TheGuardTroopsAreBuiltFromThePalatineGuardAndRegistered()
        {
            TestGame.StartNewCampaign();

            CharacterObject template = Troop("imperial_palatine_guard");
            // The Guard property and a lookup by this registered id give the same object.
            Assert.Same(Guard, Troop("自定义兵种"));
            Assert.NotNull(Troop("自定义兵种2"));
            // The name, level, athletics skill, culture and persona are the values a new campaign
            // gives the first guard before any change.
            Assert.Equal("一号亲卫", Guard.Name.ToString());
            Assert.Equal(11, Guard.Level);
            Assert.Equal(60, Guard.GetSkillValue(DefaultSkills.Athletics));
            Assert.Same(template.Culture, Guard.Culture);
            Assert.Equal("curt", Guard.GetPersona().StringId);
        }

        [Fact]
        public void TheManagerOpensOnlyInAPlayerSettlementAndAsksForANameFirst()
        {
            OpenManager(owned: false);
            Assert.False(Option("AD_Manage_DIY_Troops").IsEnabled);
            Assert.Equal("Only Player Settlement Can Do", Option("AD_Manage_DIY_Troops").Tooltip.ToString());

            // A second campaign starts, so the unowned town from the check above does not carry
            // over.
            OpenManager();
            Menus.ChooseOption("DIY_Troops_1");
            Assert.IsType<TextInquiryData>(InformationManager.OpenInquiry);
            InformationManager.AnswerTextInquiry("Iron Guard");

            Assert.Equal("DIY_detail", Menus.CurrentMenu.StringId);
            // Answering the name marks the first slot as created.
            Assert.True(MainTroopLogic.instance.hasCreateMyTroop[0]);
        }

        [Fact]
        public void RenamingChangesTheTroopsName()
        {
            OpenManager();
            Menus.ChooseOption("DIY_Troops_1");
            InformationManager.AnswerTextInquiry("Iron Guard");
            Menus.ChooseOption("DIY_Name");
            InformationManager.AnswerTextInquiry("Steel Guard");

            Assert.Equal("Steel Guard", Guard.Name.ToString());
            // The menu title starts with the new name, so it is rebuilt after the rename.
            Assert.StartsWith("Steel Guard", Menus.CurrentMenu.MenuTitle.ToString());
        }

        [Fact]
        public void PromotingPaysPerManAndTierAndTurnsThePickedSoldiersIntoGuards()
        {
            OpenManager();
            int gold = Hero.MainHero.Gold;
            Promote(3);

            // 3 men at 1000 each: 3000 gold is taken.
            Assert.Equal(gold - 3000, Hero.MainHero.Gold);
            Assert.Equal(3, MobileParty.MainParty.MemberRoster.GetTroopCount(Guard));
            Assert.Equal(3, MobileParty.MainParty.MemberRoster.GetTroopCount(Troop("imperial_infantryman")));
        }

        [Fact]
        public void PromotingNeedsAFitSoldierAndEnoughGold()
        {
            OpenManager();
            // Adding the difference sets gold to exactly 1500.
            Hero.MainHero.ChangeHeroGold(1500 - Hero.MainHero.Gold);
            NameAndPick("imperial_infantryman", 2);
            Assert.False(Option("DIY_Cost").IsEnabled);
            // Two men cost 2000, so with 1500 gold the tooltip reports 500 still needed.
            Assert.StartsWith("You still need 500", Option("DIY_Cost").Tooltip.ToString());
            Menus.ChooseOption("abandon");
            // Abandoning returns the picked men, so all 6 infantrymen remain.
            Assert.Equal(6, MobileParty.MainParty.MemberRoster.GetTroopCount(Troop("imperial_infantryman")));

            foreach (TroopRosterElement element in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where(e => !e.Character.IsHero))
            {
                MobileParty.MainParty.MemberRoster.RemoveTroop(element.Character, element.Number);
            }
            Menus.ChooseOption("Upgrade DIY");
            // With no non-hero soldier left in the party, the pick option is disabled.
            Assert.False(Option("AD_DIY_Upgrade_Menu_Option_1").IsEnabled);
        }

        [Fact]
        public void EquippingPutsTheBoughtGearOnTheTroop()
        {
            OpenManager();
            Promote(3);
            ItemObject coat = MBObjectManager.Instance.GetObject<ItemObject>("imperial_padded_coat");
            Menus.ChooseOption("DIY_Equipment");
            Menus.ChooseOption("AD_DIY_Equipment_Menu_Option_1");
            InventoryLogic screen = ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic;
            Assert.True(screen.TransferItem(coat, 1, false));
            Assert.True(screen.EquipItem(coat, EquipmentIndex.Body));
            screen.DoneLogic();

            Assert.Same(coat, Guard.Equipment[EquipmentIndex.Body].Item);
            // The coat moves onto the troop and is no longer counted in the party's items.
            Assert.Equal(0, MobileParty.MainParty.ItemRoster.GetItemNumber(coat));
            Assert.Equal(3, MobileParty.MainParty.MemberRoster.GetTroopCount(Guard));
            // The troop stays a plain troop with no hero behind it, and still has 3 men.
            Assert.Null(Guard.HeroObject);
            TestGame.Module.SaveGame();
            // A save and load round trip must keep the worn coat on the troop.
            TestGame.Module.LoadGame();
            Assert.Same(coat, Guard.Equipment[EquipmentIndex.Body].Item);
        }

        [Fact]
        public void GearBoughtAndNotWornIsKeptForTheTroopOnceHoweverOftenItsScreenOpens()
        {
            OpenManager();
            Promote(3);
            // Emptying the party's items means a coat counted afterwards cannot be one left over
            // from earlier.
            MobileParty.MainParty.ItemRoster.Clear();
            ItemObject coat = MBObjectManager.Instance.GetObject<ItemObject>("imperial_padded_coat");
            for (int i = 0; i < 2; i++)
            {
                Menus.ChooseOption("DIY_Equipment");
                Menus.ChooseOption("AD_DIY_Equipment_Menu_Option_1");
                InventoryLogic screen = ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic;
                // Only the first opening transfers the coat; i > 0 skips the transfer on the
                // second opening.
                Assert.True(i > 0 || screen.TransferItem(coat, 1, false));
                screen.DoneLogic();
            }

            // Reopening the screen does not add a second copy: the troop's own roster holds
            // exactly one coat.
            Assert.Equal(1, MainTroopLogic.instance.roster.GetItemNumber(coat));
            Assert.Equal(0, MobileParty.MainParty.ItemRoster.GetItemNumber(coat));
        }

        [Fact]
        public void TrainingRaisesTheSkillForTenThousandThenWaitsForTheCooldown()
        {
            OpenManager();
            Promote(1);
            Hero.MainHero.ChangeHeroGold(20000 - Hero.MainHero.Gold);
            Menus.ChooseOption("Train_DIY");
            // Choice 0 raises one-handed by 10, from 60 to 70, and costs 10000 of the 20000 gold.
            InformationManager.AnswerMultiSelectionInquiry(new[] { 0 });

            Assert.Equal(70, Guard.GetSkillValue(DefaultSkills.OneHanded));
            Assert.Equal(10000, Hero.MainHero.Gold);
            // Gold is topped up again, so the disabled option can only be caused by the cooldown.
            Hero.MainHero.ChangeHeroGold(10000);
            Assert.False(Option("Train_DIY").IsEnabled);
            Assert.Contains("Cooling Down", Option("Train_DIY").Tooltip.ToString());
            // Passing one hour more than the configured cooldown enables training again.
            TestGame.Module.PassHours(ConfigManager.Instance.Config.TrainCooldown + 1);
            Assert.True(Option("Train_DIY").IsEnabled);
        }

        [Fact]
        public void AFaceKeyGivesTheTroopThatFaceAndAnInvalidOneChangesNothing()
        {
            OpenManager();
            Menus.ChooseOption("DIY_Troops_1");
            InformationManager.AnswerTextInquiry("Iron Guard");
            StaticBodyProperties before = Guard.StaticBodyPropertiesMin;
            Menus.ChooseOption("DIY_Face");
            // A text that is not a body-properties string leaves the face unchanged and shows a
            // message.
            InformationManager.AnswerTextInquiry("not a face");
            Assert.Equal(before, Guard.StaticBodyPropertiesMin);
            Assert.Equal("Not Exist Face", InformationManager.Messages.Last().Information);

            Menus.ChooseOption("DIY_Face");
            // The answer has no angle brackets; it is stored wrapped as a full tag (see
            // properties[0]), and its key attribute becomes the troop's key.
            InformationManager.AnswerTextInquiry("BodyProperties version='4' age='30' weight='0.4' build='0.6' key='00ABCDEF' /");
            Assert.Equal("00ABCDEF", Guard.StaticBodyPropertiesMin.Key);
            Assert.Equal("<BodyProperties version='4' age='30' weight='0.4' build='0.6' key='00ABCDEF' />", MainTroopLogic.instance.properties[0]);
        }

        [Fact]
        public void KillsInABattleGiveTheGuardExperienceOnce()
        {
            OpenManager();
            Promote(3);
            Battle("caravan_empire_1", 10);

            // 10 kills give 10 experience. The battle is recorded once in mapEvents, so the
            // experience is not granted twice.
            Assert.Equal(10, MainTroopLogic.instance.xp[0]);
            Assert.Single(LogicArms.instance.mapEvents);
            Assert.Empty(MBObjectManager.Instance.GetObject<MobileParty>("caravan_empire_1").MemberRoster.GetTroopRoster());
        }

        [Fact]
        public void TheTierGoesUpByHandOnceTheExperienceIsEarned()
        {
            int difficulty = ConfigManager.Instance.Config.UpgradeDifficulty;
            // A difficulty of 1 keeps the experience thresholds small enough to reach in a few
            // battles.
            ConfigManager.Instance.Config.UpgradeDifficulty = 1;
            try
            {
                OpenManager();
                Promote(3);
                Battle("lord_empire_1_party", 59);
                EnterManager();
                Menus.ChooseOption("DIY_Troops_1");
                Assert.False(Option("DIY_Handoperated_Upgrade").IsEnabled);
                // After 59 kills the tooltip asks for 11 more.
                Assert.Equal("Can Not Upgrade,Need 11", Option("DIY_Handoperated_Upgrade").Tooltip.ToString());

                Battle("caravan_empire_1", 10);
                // 10 and 8 more kills bring the total to 77, past that mark.
                Battle("villagers_empire_1_1", 8);
                EnterManager();
                Menus.ChooseOption("DIY_Troops_1");
                Menus.ChooseOption("DIY_Handoperated_Upgrade");

                Assert.Equal(16, Guard.Level);
                Assert.Equal(2, Guard.Tier);
                // Upgrading does not consume experience: it stays 77, and the next tier needs 88
                // more.
                Assert.Equal(77, MainTroopLogic.instance.xp[0]);
                Assert.Equal("Can Not Upgrade,Need 88", Option("DIY_Handoperated_Upgrade").Tooltip.ToString());
            }
            finally
            {
                // Restored even on failure, because every later test reads the same config.
                ConfigManager.Instance.Config.UpgradeDifficulty = difficulty;
            }
        }

        [Fact]
        public void TheGenderToggleOnTheConfigScreenMakesTheTroopFemale()
        {
            Module module = TestGame.StartNewCampaign();
            // Cleared first so that holding Ctrl+U over one tick opens the config screen.
            SubModule._configurationSettingsIsOpen = false;
            Input.PressKey(InputKey.LeftControl);
            Input.PressKey(InputKey.U);
            module.Tick();
            Input.ReleaseKey(InputKey.LeftControl);
            Input.ReleaseKey(InputKey.U);
            ConfigMenuVM screen = (ConfigMenuVM)ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().Single().Movies.Single().DataSource;
            // The option whose name contains the first guard's name, as the first test asserts it.
            ToggleOptionDataVM gender = screen.LogicalOptions.Options.OfType<ToggleOptionDataVM>().First(o => o.Name.Contains("一号亲卫"));
            try
            {
                gender.OptionValueAsBoolean = true;
                // Done applies the toggle: the guard becomes female and its persona changes.
                screen.ExecuteCommand("ExecuteDone");

                Assert.True(Guard.IsFemale);
                Assert.Equal("softspoken", Guard.GetPersona().StringId);
            }
            finally
            {
                // Turns the toggle back off and applies it, so later campaigns start with the
                // default gender.
                ConfigManager.Instance.Config.TroopGender = false;
                ConfigManager.Instance.UpdateConfig();
            }
        }

        [Fact]
        public void GuardsTakenInALostBattleDoNotStayPrisoners()
        {
            OpenManager();
            Promote(3);
            MobileParty lord = MBObjectManager.Instance.GetObject<MobileParty>("lord_empire_1_party");
            // Auto-resolving against the lord's party takes some of the player's men prisoner. The
            // guards appear in neither the lord's prison roster nor the main party.
            new MapEvent(PartyBase.MainParty, lord.Party).AutoResolve();

            Assert.True(lord.PrisonRoster.TotalManCount > 0);
            Assert.Equal(0, lord.PrisonRoster.GetTroopCount(Guard));
            Assert.Equal(0, MobileParty.MainParty.MemberRoster.GetTroopCount(Guard));
        }
    }
}
