/*
 * Plays the mod's battle, tournament and duel features, either in one fight against
 * lord_vlandia_2's party or in the arena of town_empire_1, and checks health, morale, messages and
 * gold afterwards. Each test starts a new campaign and may set up companions, equipment or
 * ConfigManager flags first. It then enters the mission through the map or town menus. Hits go
 * through Strike, which ticks the module once so the mod's mission behaviours react before the
 * assertions run. ConfigManager.Instance is shared between tests, so the tests that change its
 * flags set them to fixed values again before asserting.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    public class BattleTests
    {
        private static ConversationManager Talk => Campaign.Current.ConversationManager;

        /// <summary>A story companion joins the clan and the party (what his recruitment ends in).</summary>
        private static Hero Join(string heroId)
        {
            Hero hero = MBObjectManager.Instance.GetObject<Hero>(heroId);
            AddCompanionAction.Apply(Clan.PlayerClan, hero);
            // The hero joins the clan first and then the main party, so he is with the player in
            // the battles that follow.
            AddHeroToPartyAction.Apply(hero, MobileParty.MainParty);
            return hero;
        }

        /// <summary>Talks to the companion and says the lines with these ids, one after another.</summary>
        private static void Say(Hero hero, params string[] lineIds)
        {
            Talk.StartConversation(hero.CharacterObject);
            foreach (string id in lineIds)
            {
                // Each id must match exactly one player option shown at that point of the
                // dialogue, or Single throws, so the ids walk down one branch of the conversation.
                Talk.ChooseOption(Talk.GetPlayerOptions().Single(s => s.Id == id));
            }
            Talk.EndConversation();
        }

        /// <summary>The player meets Rowan's party and attacks it.</summary>
        private static Mission Attack()
        {
            EncounterManager.StartPartyEncounter(PartyBase.MainParty, MBObjectManager.Instance.GetObject<MobileParty>("lord_vlandia_2_party").Party);
            // One tick after choosing attack lets the mission start, so Mission.Current is the
            // battle.
            Campaign.Current.GameMenuManager.ChooseOption("attack");
            TestGame.Module.Tick();
            return Mission.Current;
        }

        /// <summary>
        /// First throws when no agent of that character is in the mission, and when several agents
        /// share one troop, as recruits do, it takes the first.
        /// </summary>
        private static Agent Find(string characterId) => Mission.Current.Agents.First(a => a.Character.StringId == characterId);

        private static void Strike(Agent attacker, Agent victim, int damage)
        {
            EquipmentIndex slot = attacker.GetWieldedItemIndex(Agent.HandIndex.MainHand);
            // An empty main hand strikes with MissionWeapon.Invalid, that is, unarmed.
            Mission.Current.MeleeHit(attacker, victim, slot == EquipmentIndex.None ? MissionWeapon.Invalid : attacker.Equipment[slot], damage);
            // The tick lets the mission behaviours handle the hit before the caller asserts.
            TestGame.Module.Tick();
        }

        private static string LastMessage => InformationManager.Messages.Last().Information;

        private static void Equip(string itemId)
        {
            Equipment equipment = Hero.MainHero.BattleEquipment;
            // All four weapon slots are emptied first, so the given item is the only weapon the
            // hero carries into battle.
            for (EquipmentIndex i = EquipmentIndex.Weapon0; i <= EquipmentIndex.Weapon3; i++)
            {
                equipment[i] = EquipmentElement.Invalid;
            }
            equipment[EquipmentIndex.Weapon0] = new EquipmentElement(MBObjectManager.Instance.GetObject<ItemObject>(itemId));
        }

        /// <summary>
        /// Fire adds 5 to the damage the player deals (30 becomes 35), hill takes 5 off the damage
        /// the player's side receives (30 becomes 25), and no stance leaves both at 30; each detail
        /// line appears only in the log of the side it changes.
        /// </summary>
        [Theory]
        [InlineData("troop_state_fire", 35, "<Detail>火BUFF加伤: 5</Detail>", 30, "")]
        [InlineData("troop_state_hill", 30, "", 25, "<Detail>山BUFF减免: 5</Detail>")]
        [InlineData(null, 30, "", 30, "")]
        public void TheStanceChangesTheDamageOfTheBattleAndTheCombatLogTellsIt(string stance, int dealt, string dealtDetail, int taken, string takenDetail)
        {
            TestGame.StartNewCampaign();
            Hero zhangSan = Join("lord_ad_npc_zhangsan");
            if (stance != null)
            {
                Say(zhangSan, "cheat_choice", "military_choice", "change_troop_state", stance);
            }
            Attack();
            Agent rowan = Find("lord_vlandia_2");

            Strike(Agent.Main, rowan, 30);
            // Agents start at 100 health here, so the health left shows the damage actually dealt.
            Assert.Equal(100 - dealt, rowan.Health);
            Assert.Equal($"Delivered {dealt} damage." + dealtDetail, LastMessage);
            Agent recruit = Find("imperial_recruit");
            // The hit on a recruit of the player's side checks the received damage by health, and
            // the hit on the player checks the log line.
            Strike(rowan, recruit, 30);
            Assert.Equal(100 - taken, recruit.Health);
            Strike(rowan, Agent.Main, 30);
            Assert.Equal($"Received {taken} damage." + takenDetail, LastMessage);
        }

        [Theory]
        [InlineData(true, "ad_boom", 1)]
        [InlineData(false, "ad_boom", 24)]
        [InlineData(true, "javelin", 24)]
        public void AGreatBombKillsTheEnemiesAroundItsBlast(bool allowGreatBomb, string missile, int enemiesLeft)
        {
            TestGame.StartNewCampaign();
            ConfigManager.Instance.Config.AllowGreatBomb = allowGreatBomb;
            Equip(missile);
            Mission mission = Attack();

            try
            {
                mission.MissileHit(mission.ShootMissile(Agent.Main, EquipmentIndex.Weapon0), Find("lord_vlandia_2"), 10);
            }
            finally
            {
                // The shared flag is set back even if the shot throws, so later tests do not start
                // with the great bomb on.
                ConfigManager.Instance.Config.AllowGreatBomb = false;
            }

            Assert.Equal(enemiesLeft, mission.PlayerEnemyTeam.ActiveAgents.Count);
            // All 18 of the player's side stay up, so the blast spares the player's team.
            Assert.Equal(18, mission.PlayerTeam.ActiveAgents.Count);
            Assert.Equal(90, Find("lord_vlandia_2").Health);
        }

        [Fact]
        public void ChoosingAttackRemembersTheEnemyLeaderAndTheMissionGetsTheBattleHelper()
        {
            TestGame.StartNewCampaign();

            Mission mission = Attack();

            // Choosing attack leaves the enemy leader's character in LogicArms.instance.
            Assert.Equal("lord_vlandia_2", LogicArms.instance.character.StringId);
            Assert.NotNull(mission.GetMissionBehaviour<CompaignMissionBehavior>());
        }

        [Fact]
        public void TheStoryCompanionsSpeakInBattle()
        {
            TestGame.StartNewCampaign();
            Join("lord_ad_npc_zhangsan");
            Join("lord_ad_npc_yuenv");
            // The count is taken first so that only the messages the battle logs are compared.
            int seen = InformationManager.Messages.Count;
            Mission mission = Attack();
            Assert.Equal(new[] { "Hulunbuir·Zhang San: Brothers, the good days for getting rich are here again", "Arianna: Victory wine, give me a glass of victory wine" },
                InformationManager.Messages.Skip(seen).Select(m => m.Information));

            // The 80-point hit on Zhang San brings his line about strong enemies.
            Strike(Find("lord_vlandia_2"), Find("lord_ad_npc_zhangsan"), 80);
            Assert.Equal("Hulunbuir·Zhang San: The enemies are quite formidable", LastMessage);
            foreach (Agent enemy in mission.PlayerEnemyTeam.ActiveAgents)
            {
                // Every enemy is struck for 200 so that none is left and the battle can end.
                Strike(Agent.Main, enemy, 200);
            }
            // The request succeeds once no enemy is left, and the companions' end-of-battle lines
            // are then the last two messages.
            Assert.True(mission.EndMissionRequest());

            Assert.Equal(new[] { "Hulunbuir·Zhang San: Brothers, don’t forget to loot after the fight", "Arianna: Victory wine, give me a glass of victory wine" },
                InformationManager.Messages.Skip(InformationManager.Messages.Count - 2).Select(m => m.Information));
            Assert.Null(Mission.Current);
            // The battle is won on the map: Rowan's fallen troops are gone; he himself was only knocked out.
            Assert.Equal(1, MBObjectManager.Instance.GetObject<MobileParty>("lord_vlandia_2_party").MemberRoster.TotalManCount);
        }

        [Theory]
        [InlineData("crossbow_zhuge", true)]
        [InlineData("imperial_crossbow", false)]
        public void TheZhugeCrossbowShootsAgainAtOnceWhereAnotherCrossbowMustReload(string crossbow, bool secondShotFires)
        {
            TestGame.StartNewCampaign();
            Equip(crossbow);
            Mission mission = Attack();

            // A result of 0 or more means a bolt was fired.
            Assert.True(mission.ShootMissile(Agent.Main, EquipmentIndex.Weapon0) >= 0);
            // One tick between shots is too short for an ordinary crossbow to reload, but the
            // zhuge crossbow fires again.
            TestGame.Module.Tick();
            Assert.Equal(secondShotFires, mission.ShootMissile(Agent.Main, EquipmentIndex.Weapon0) >= 0);
        }

        [Fact]
        public void TheTulongSabreHealsItsWielder()
        {
            TestGame.StartNewCampaign();
            Equip("ad_tulong");
            Attack();
            Agent.Main.Health = 50;

            Strike(Agent.Main, Find("vlandian_recruit"), 40);

            // The sabre gives back a tenth of the damage it deals: 40 damage returns 4, so health
            // goes from 50 to 54.
            Assert.Equal(54, Agent.Main.Health);
            Assert.Equal("You have absorbed 4 health points from the damage", LastMessage);
        }

        [Fact]
        public void KillingTheEnemyLeaderWithTheKillPlanOnBreaksTheEnemysMorale()
        {
            TestGame.StartNewCampaign();
            Say(Join("lord_ad_npc_zhangsan"), "cheat_choice", "military_choice", "allow_kill");
            Mission mission = Attack();

            // 100 damage takes the leader from his 100 health to 0.
            Strike(Agent.Main, Find("lord_vlandia_2"), 100);

            // The player's side stays at 50 while the enemy ends at 35, the 15 that the message
            // names.
            Assert.All(mission.PlayerEnemyTeam.ActiveAgents, a => Assert.Equal(35, a.GetMorale()));
            Assert.All(mission.PlayerTeam.ActiveAgents, a => Assert.Equal(50, a.GetMorale()));
            Assert.Equal("Leader Rowan has fallen, enemy morale reduced by 15", LastMessage);
        }

        [Fact]
        public void AfterDyingThePlayerTakesControlOfAnotherSoldier()
        {
            TestGame.StartNewCampaign();
            Mission mission = Attack();
            Agent player = Agent.Main;

            // 200 damage kills the player, and the scoreboard then marks the main character as
            // dead.
            Strike(Find("lord_vlandia_2"), player, 200);
            ScoreboardVM scoreboard = (ScoreboardVM)mission.GetMissionBehaviour<BattleObserverMissionLogic>().BattleObserver;
            Assert.True(scoreboard.IsMainCharacterDead);
            // Accepting the first inquiry opens a list of troops to take over, and the archer's
            // index in that list is the answer.
            InformationManager.AnswerInquiry(true);
            MultiSelectionInquiryData selection = (MultiSelectionInquiryData)InformationManager.OpenInquiry;
            InformationManager.AnswerMultiSelectionInquiry(new[] { selection.InquiryElements.FindIndex(e => (string)e.Identifier == "imperial_archer") });

            Assert.Equal("imperial_archer", Agent.Main.Character.StringId);
            Assert.False(scoreboard.IsMainCharacterDead);
            // The old player agent goes on under AI control.
            Assert.True(player.IsAIControlled);
        }

        [Theory]
        [InlineData(true, 0f)]
        [InlineData(false, 95f)]
        public void InAFakeTournamentYourOwnCompanionFallsAtOnce(bool fakeTournament, float health)
        {
            TestGame.StartNewCampaign();
            ConfigManager.Instance.Config.FakeTournamaent = fakeTournament;
            Join("lord_ad_npc_zhangsan");
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            Campaign.Current.GameMenuManager.ChooseOption("town_arena");
            Campaign.Current.GameMenuManager.ChooseOption("join_tournament");
            Agent zhangSan = Find("lord_ad_npc_zhangsan");

            Strike(Agent.Main, zhangSan, 5);
            // The flag is set to true after the hit, whatever the case used, before the assertions
            // run.
            ConfigManager.Instance.Config.FakeTournamaent = true;

            Assert.Equal(health, zhangSan.Health);
            Assert.Equal(fakeTournament ? "Player instantly defeated Zhang San in the fake tournament!" : "Delivered 5 damage.", LastMessage);
        }

        [Fact]
        public void TheUndergroundDuelIsPaidFoughtThroughThreeRoundsAndRewarded()
        {
            TestGame.StartNewCampaign();
            GameMenuManager menus = Campaign.Current.GameMenuManager;
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            menus.ChooseOption("town_arena");
            menus.ChooseOption("town_underground_tournament");
            menus.ChooseOption("fight");
            Mission mission = Mission.Current;
            // The duel takes 500 of the starting 10000 gold as it starts, and the mission cannot
            // be left while it is being fought.
            Assert.Equal(9500, Hero.MainHero.Gold);
            Assert.False(mission.EndMissionRequest());

            for (int round = 1; round <= 3; round++)
            {
                foreach (Agent enemy in mission.PlayerEnemyTeam.ActiveAgents)
                {
                    Strike(Agent.Main, enemy, 150);
                }
                // 330 ticks pass after rounds 1 and 2 so the next round's enemies can come in;
                // after round 3 this loop ends at once.
                for (int i = 0; i < 330 && round < 3; i++)
                {
                    TestGame.Module.Tick();
                }
            }
            // Once the duel is won, the hint names the key that leaves it.
            for (int i = 0; i < 300; i++)
            {
                TestGame.Module.Tick();
            }
            Assert.Equal("Press Tab to exit the challenge", LastMessage);
            Assert.True(mission.EndMissionRequest());

            // The win pays 10000, so 9500 + 10000 = 19500, and one ad_bandit_blackflag_boss joins
            // the party.
            Assert.Equal(19500, Hero.MainHero.Gold);
            Assert.Equal(1, MobileParty.MainParty.MemberRoster.GetTroopCount(CharacterObject.Find("ad_bandit_blackflag_boss")));
            // After a win the duel is closed, and it opens again after 168 hours, one week.
            Assert.False(menus.GetShownOptions().Single(o => o.Key.IdString == "town_underground_tournament").Value.IsEnabled);
            TestGame.Module.PassHours(168);
            Assert.True(menus.GetShownOptions().Single(o => o.Key.IdString == "town_underground_tournament").Value.IsEnabled);
        }

        [Fact]
        public void TheDuelNeedsMoreThan500Gold()
        {
            TestGame.StartNewCampaign();
            // Giving gold to no one takes it away and leaves the hero exactly 500, which is not
            // enough to fight.
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, Hero.MainHero.Gold - 500);
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            Campaign.Current.GameMenuManager.ChooseOption("town_arena");
            Campaign.Current.GameMenuManager.ChooseOption("town_underground_tournament");

            Assert.False(Campaign.Current.GameMenuManager.GetShownOptions().Single(o => o.Key.IdString == "fight").Value.IsEnabled);
        }
    }
}
