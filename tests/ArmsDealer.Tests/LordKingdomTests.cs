/*
 * Tests the mod's lord, companion and kingdom features in a test campaign. Each test starts a
 * fresh campaign with TestGame.StartNewCampaign and sets heroes, clans, gold and influence
 * directly. It then picks dialog lines by id and checks the effects on heroes and clans, on the
 * LogicArms and NewEvents singletons, on the campaign models and on InformationManager.Messages.
 * The helpers all work through Campaign.Current's ConversationManager, so Talk must open a
 * conversation before Say or Reason can find a player option. Game time moves only through
 * TestGame.Module.PassHours, which runs the hourly and weekly handlers the kingdom and pay tests
 * rely on.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    /// <summary>Lord dialogs, kingdom rules, the models and the weekly pay.</summary>
    public class LordKingdomTests
    {
        /// <summary>
        /// Read again on every access, so each test uses the manager of the campaign it just
        /// started rather than one from an earlier test.
        /// </summary>
        private static ConversationManager Conversation => Campaign.Current.ConversationManager;

        private static T Get<T>(string id) where T : MBObjectBase => MBObjectManager.Instance.GetObject<T>(id);

        private static Hero HeroOf(string id) => Get<Hero>(id);

        /// <summary>
        /// Single throws when the id is not among the options shown right now, or is shown twice,
        /// so a wrong path through the dialog fails the test at the line that went astray.
        /// </summary>
        private static ConversationSentence Line(string id) => Conversation.GetPlayerOptions().Single(s => s.Id == id);

        /// <summary>As the host's talk and say, lines by id.</summary>
        private static void Talk(string heroId, params string[] lineIds)
        {
            // Every call starts a new conversation, so a sequence of line ids always begins from
            // the hero's opening options, whatever an earlier talk left behind.
            Conversation.StartConversation(HeroOf(heroId).CharacterObject);
            Say(lineIds);
        }

        private static void Say(params string[] lineIds)
        {
            foreach (string id in lineIds)
            {
                // Each choice moves the conversation on, and the next id is then looked up among
                // the newly shown options, so the ids must be given in dialog order.
                Conversation.ChooseOption(Line(id));
            }
        }

        /// <summary>Why the line is disabled, or null.</summary>
        private static string Reason(string lineId) => Line(lineId).OnClickableCondition(out TextObject reason) ? null : reason.ToString();

        /// <summary>As the host's kingdom command.</summary>
        private static Kingdom RuleKingdom()
        {
            // The kingdom is built with the player clan already set as its ruling clan, and the
            // clan joins it only afterwards.
            Kingdom kingdom = MBObjectManager.Instance.RegisterObject(new Kingdom { StringId = "player_kingdom", Name = new TextObject("Calradia"), RulingClan = Clan.PlayerClan });
            ChangeKingdomAction.ApplyByJoinToKingdom(Clan.PlayerClan, kingdom);
            return kingdom;
        }

        private static void GiveFief(string settlementId)
        {
            Settlement fief = Get<Settlement>(settlementId);
            // The fief comes first, followed by the settlement of each of its bound villages, so
            // the villages change owner along with their town or castle.
            foreach (Settlement settlement in new[] { fief }.Concat(fief.BoundVillages.Select(v => v.Settlement)))
            {
                // The settlement leaves its old owner's list before its owner changes, so it never
                // sits in two clans' lists and is never counted twice.
                settlement.OwnerClan.Settlements.Remove(settlement);
                settlement.OwnerClan = Clan.PlayerClan;
                Clan.PlayerClan.Settlements.Add(settlement);
            }
        }

        private static void TalkToCompanion(params string[] lineIds)
        {
            // The first talk answers the wanderer's first-meeting line, so that the second talk
            // opens with cheat_choice among its options.
            Talk("wanderer_empire_1", "wanderer_meet_player_response1");
            Talk("wanderer_empire_1", new[] { "cheat_choice" }.Concat(lineIds).ToArray());
        }

        [Fact]
        public void BuyingRelationPaysTheLordAndRaisesTheRelationByTen()
        {
            TestGame.StartNewCampaign();
            // Traced: relation goes from 30 to 40, and the price of 3000 moves from the player's
            // 10000 gold to the lord's 40000.
            HeroOf("lord_empire_1").SetPersonalRelation(Hero.MainHero, 30);

            Talk("lord_empire_1", "cheat_choice", "diplomacy_choice", "armsdealer_te_relation");

            Assert.Equal(40, HeroOf("lord_empire_1").GetRelationWithPlayer());
            Assert.Equal(10000 - 3000, Hero.MainHero.Gold);
            Assert.Equal(40000 + 3000, HeroOf("lord_empire_1").Gold);
        }

        [Fact]
        public void RelationCannotBeBoughtAtFullRelationOrWithoutTheGold()
        {
            TestGame.StartNewCampaign();
            HeroOf("lord_empire_1").SetPersonalRelation(Hero.MainHero, 50);
            // At relation 50 the price is 4000, more than the 1000 gold on hand, so the reason
            // starts with that price.
            Hero.MainHero.Gold = 1000;
            Talk("lord_empire_1", "cheat_choice", "diplomacy_choice");
            Assert.Equal("4000Not Enough Money", Reason("armsdealer_te_relation"));

            // Gold is still short here, yet the reason given is the full-relation one.
            HeroOf("lord_empire_1").SetPersonalRelation(Hero.MainHero, 100);
            Assert.Equal("Full Relation", Reason("armsdealer_te_relation"));
        }

        /// <summary>
        /// Sets each adoption need exactly at its threshold: relation 60, Charm 80, influence 600,
        /// clan tier 4. The Social attribute keeps its starting value, which passes.
        /// </summary>
        private static void MeetAdoptionNeeds()
        {
            HeroOf("noble_empire_1").SetPersonalRelation(Hero.MainHero, 60);
            Hero.MainHero.SetSkillValue(DefaultSkills.Charm, 80);
            Clan.PlayerClan.Influence = 600;
            Clan.PlayerClan.Tier = 4;
        }

        [Fact]
        public void AdoptingMakesTheYoungNobleThePlayersChild()
        {
            TestGame.StartNewCampaign();
            MeetAdoptionNeeds();

            Talk("noble_empire_1", "cheat_choice", "diplomacy_choice", "force_adopt");

            Assert.Equal(Clan.PlayerClan, HeroOf("noble_empire_1").Clan);
            Assert.Equal(Hero.MainHero, HeroOf("noble_empire_1").Father);
            Assert.Contains(InformationManager.Messages, m => m.Information.StartsWith("Lucius Corvinus has been adopted into your clan"));
        }

        [Fact]
        public void EachAdoptionConditionDisablesTheLine()
        {
            TestGame.StartNewCampaign();
            MeetAdoptionNeeds();
            Talk("noble_empire_1", "cheat_choice", "diplomacy_choice");
            Assert.Null(Reason("force_adopt"));

            // Every later step breaks one more need and leaves the earlier ones broken, so each
            // reason shows which check wins. Each reason is the threshold followed by the text,
            // e.g. tier 3 gives "4Not Enough ClanTier".
            Clan.PlayerClan.Tier = 3;
            Assert.Equal("4Not Enough ClanTier", Reason("force_adopt"));
            Clan.PlayerClan.Influence = 599;
            // With tier still failing, the reason now starts with the influence threshold 600, so
            // the influence check wins over the tier check.
            Assert.StartsWith("600", Reason("force_adopt"));
            Hero.MainHero.SetSkillValue(DefaultSkills.Charm, 79);
            Assert.Equal("80Not Enough Charm", Reason("force_adopt"));
            Hero.MainHero.SetAttributeValue(CharacterAttributesEnum.Social, 2);
            Assert.Equal("3Not Enough Social", Reason("force_adopt"));
            HeroOf("noble_empire_1").SetPersonalRelation(Hero.MainHero, 59);
            Assert.StartsWith("60Not Enough Relation", Reason("force_adopt"));
            DeclareWarAction.Apply(Clan.PlayerClan, HeroOf("noble_empire_1").MapFaction);
            Assert.Equal("Is At War", Reason("force_adopt"));
            // Puts the young noble into a party that belongs to an army, which gives the army
            // reason over the war reason.
            HeroOf("noble_empire_1").PartyBelongedTo = new MobileParty { Army = new Army() };
            Assert.Equal("Adopt In Army", Reason("force_adopt"));
            // Eight new heroes with the player as father fill the adoption limit.
            for (int i = 0; i < 8; i++)
            {
                new Hero().Father = Hero.MainHero;
            }
            Assert.Equal("Adopt Full", Reason("force_adopt"));
        }

        [Fact]
        public void ARulerWinsALordsClanOverByFiefs()
        {
            TestGame.StartNewCampaign();
            // Sets up the fief route: the player rules a kingdom, has 500 renown and holds three
            // fiefs, and the Vlandian lord's relation is 50.
            Kingdom kingdom = RuleKingdom();
            HeroOf("lord_vlandia_2").SetPersonalRelation(Hero.MainHero, 50);
            Clan.PlayerClan.Renown = 500;
            foreach (string fief in new[] { "town_empire_1", "castle_empire_1", "town_empire_2" })
            {
                GiveFief(fief);
            }

            Talk("lord_vlandia_2", "cheat_choice", "diplomacy_choice", "force_betray", "force_betray_need_fiefs", "force_betray_less_fiefs");

            Assert.Equal(kingdom, HeroOf("lord_vlandia_2").Clan.Kingdom);
        }

        [Fact]
        public void ARulerWinsALordsClanOverByGoldAndInfluence()
        {
            TestGame.StartNewCampaign();
            Kingdom kingdom = RuleKingdom();
            HeroOf("lord_vlandia_2").SetPersonalRelation(Hero.MainHero, 50);
            Clan.PlayerClan.Renown = 500;
            Clan.PlayerClan.Influence = 100;
            // A gold check passed once does not carry over to a later try without the gold.
            Hero.MainHero.Gold = 100000;
            // The first try, with enough gold, ends the talk through betray_resume_2.
            Talk("lord_vlandia_2", "cheat_choice", "diplomacy_choice", "force_betray", "betray_resume_2");
            Hero.MainHero.Gold = 1000;
            // The second try, with only 1000 gold, no longer offers the gold-and-influence line
            // and takes no gold, so a check passed earlier does not unlock it.
            Talk("lord_vlandia_2", "cheat_choice", "diplomacy_choice", "force_betray", "force_betray_Not_Enough_fiefs");
            Assert.DoesNotContain(Conversation.GetPlayerOptions(), l => l.Id == "force_betray_Not_Less_fiefs");
            Assert.Equal(1000, Hero.MainHero.Gold);

            Hero.MainHero.Gold = 100000;
            Talk("lord_vlandia_2", "cheat_choice", "diplomacy_choice", "force_betray");
            // With only the starting holdings, the fief route reports 8 as its threshold.
            Assert.Equal("8Not Enough Fiefs", Reason("force_betray_need_fiefs"));

            // The gold-and-influence route: influence goes from 100 to 20, a cost of 80, and some
            // of the 100000 gold is spent.
            Say("force_betray_Not_Enough_fiefs", "force_betray_Not_Less_fiefs");

            Assert.Equal(kingdom, HeroOf("lord_vlandia_2").Clan.Kingdom);
            Assert.True(Hero.MainHero.Gold < 100000);
            Assert.Equal(20, Clan.PlayerClan.Influence);
        }

        [Fact]
        public void AFriendPersuadesHisRealmToDeclareWar()
        {
            TestGame.StartNewCampaign();
            Hero lord = HeroOf("lord_empire_1");
            lord.SetPersonalRelation(Hero.MainHero, 100);
            Hero.MainHero.SetTraitLevel(DefaultTraits.Honor, 1);
            Kingdom vlandia = Get<Kingdom>("vlandia");

            // Relation 100, a valorous lord, an honourable player: a sure chance.
            Talk("lord_empire_1", "cheat_choice", "diplomacy_choice", "persude_war", "persude_kingdom_start1", "persude_war_3", "persude_war_6", "persude_war_4_reply");

            // A successful push costs half the relation: it falls from 100 to 50.
            Assert.True(lord.MapFaction.IsAtWarWith(vlandia));
            Assert.Equal(50, lord.GetRelationWithPlayer());
            Assert.Contains(InformationManager.Messages, m => m.Information == "Empire has declared war on Vlandia!");
        }

        [Fact]
        public void ALordAtWarRefusesAndAnAttemptStartsTheCooldown()
        {
            TestGame.StartNewCampaign();
            HeroOf("lord_vlandia_1").SetPersonalRelation(Hero.MainHero, 100);
            Talk("lord_vlandia_1", "cheat_choice", "diplomacy_choice", "persude_war");
            // The lord is already at war, so the dialog goes back to diplomacy_choice_reply; his
            // refusal is the second-to-last line spoken.
            Assert.Equal("diplomacy_choice_reply", Conversation.CurrentToken);
            Assert.EndsWith("We are already at war. I will not open another front now.", Conversation.SaidLines.ElementAt(Conversation.SaidLines.Count - 2));

            HeroOf("lady_empire_1").SetPersonalRelation(Hero.MainHero, 100);
            // Taking the persude_war_2 path counts as an attempt; 90 hours later the line is still
            // disabled, with a reason that starts with 6.
            Talk("lady_empire_1", "cheat_choice", "diplomacy_choice", "persude_war", "persude_kingdom_start1", "persude_war_2");
            TestGame.Module.PassHours(90);
            Talk("lady_empire_1", "cheat_choice", "diplomacy_choice");
            Assert.Equal("6Cooling Down", Reason("persude_war"));
        }

        [Fact]
        public void PayingACompanionTrainsEveryTroopInTheParty()
        {
            TestGame.StartNewCampaign();
            // Gold falls from 10000 to 5000. Every non-hero troop ends at 100 XP, and the line is
            // then disabled with a reason that starts with 120.
            TalkToCompanion("military_choice", "add_troop_XP");

            Assert.Equal(5000, Hero.MainHero.Gold);
            Assert.All(MobileParty.MainParty.MemberRoster.GetTroopRoster().Where(e => !e.Character.IsHero), e => Assert.Equal(100, e.Xp));
            Assert.Equal("120Cooling Down", Reason("add_troop_XP"));
        }

        [Fact]
        public void ACompanionSellsABatchOfEliteTroops()
        {
            TestGame.StartNewCampaign();
            Hero.MainHero.Gold = 100000;
            // Five troops cost 67500 in total, which is 13500 each.
            TalkToCompanion("military_choice", "add_troop", "add_troop_num5", "armsdealer_add_infantry", "infantry_0");

            Assert.Equal(5, MobileParty.MainParty.MemberRoster.GetTroopRoster().Single(e => e.Character.StringId == "sturgian_shock_troop").Number);
            Assert.Equal(100000 - 67500, Hero.MainHero.Gold);
        }

        [Fact]
        public void EachStanceIsSetOnceAndClearedTogether()
        {
            TestGame.StartNewCampaign();
            TalkToCompanion("military_choice", "change_troop_state", "troop_state_hill", "troop_state_wind");

            // The stances fill two slots. Hill sets battleState to 1 and wind sets normalState to
            // 2, after which both lines are disabled with "Has Buff". Fire and forest can still be
            // chosen and overwrite the slots with 0 and 3. Clear resets both slots to -1.
            Assert.Equal(1, LogicArms.instance.battleState);
            Assert.Equal(2, LogicArms.instance.normalState);
            Assert.Equal("Has Buff", Reason("troop_state_hill"));
            Assert.Equal("Has Buff", Reason("troop_state_wind"));
            Say("troop_state_fire", "troop_state_forest");
            Assert.Equal(0, LogicArms.instance.battleState);
            Assert.Equal(3, LogicArms.instance.normalState);
            Say("troop_state_clear");
            Assert.Equal(-1, LogicArms.instance.battleState);
            Assert.Equal(-1, LogicArms.instance.normalState);
        }

        [Fact]
        public void TheWindAndForestStancesChangeSpeedAndMorale()
        {
            TestGame.StartNewCampaign();
            var models = Campaign.Current.Models;
            TalkToCompanion("military_choice", "change_troop_state", "troop_state_wind");

            StatExplainer speed = new StatExplainer();
            // With wind, a base speed of 5 becomes 6.5 through a +1.5 line named ArmsDealer, and
            // morale is 47.
            Assert.Equal(6.5f, models.PartySpeedCalculatingModel.CalculateFinalSpeed(MobileParty.MainParty, 5f, speed), 3);
            Assert.Contains(speed.Lines, l => l.Name == "ArmsDealer" && System.Math.Abs(l.Number - 1.5f) < 0.001f);
            Assert.Equal(47f, models.PartyMoraleModel.GetEffectivePartyMorale(MobileParty.MainParty));

            Say("troop_state_forest");
            // With forest, morale is 53 and speed becomes 3.5, i.e. 5 − 1.5. A null explainer is
            // accepted.
            Assert.Equal(53f, models.PartyMoraleModel.GetEffectivePartyMorale(MobileParty.MainParty));
            Assert.Equal(3.5f, models.PartySpeedCalculatingModel.CalculateFinalSpeed(MobileParty.MainParty, 5f, null), 3);
        }

        [Fact]
        public void ACompanionSwitchesTheKillPlan()
        {
            TestGame.StartNewCampaign();
            TalkToCompanion("military_choice", "allow_kill");

            Assert.True(LogicArms.instance.hasKillPlan);
        }

        [Fact]
        public void LoyaltyEnforcementBringsALeavingClanBackAndCostsInfluence()
        {
            TestGame.StartNewCampaign();
            Kingdom kingdom = RuleKingdom();
            Clan rowan = HeroOf("lord_vlandia_2").Clan;
            Clan varro = HeroOf("lord_empire_2").Clan;
            ChangeKingdomAction.ApplyByJoinToKingdom(rowan, kingdom);
            ChangeKingdomAction.ApplyByJoinToKingdom(varro, kingdom);
            // Choosing allow_betray turns enforcement on, which sets allowBetray to false.
            TalkToCompanion("allow_betray");
            Assert.False(NewEvents.instance.allowBetray);

            StatExplainer influence = new StatExplainer();
            // With the two clans in the kingdom, the player clan's influence change is −2, and it
            // includes a −4 line named ArmsDealer.
            Assert.Equal(-2f, Campaign.Current.Models.ClanPoliticsModel.CalculateInfluenceChange(Clan.PlayerClan, influence));
            Assert.Contains(influence.Lines, l => l.Name == "ArmsDealer" && l.Number == -4f);

            // The clan that went over to Vlandia is back in the player's kingdom after one hour.
            ChangeKingdomAction.ApplyByJoinToKingdom(rowan, Get<Kingdom>("vlandia"));
            TestGame.Module.PassHours(1);
            Assert.Equal(kingdom, rowan.Kingdom);

            // A clan expelled by a concluded decision is not brought back.
            new ExpelClanFromKingdomDecision(Clan.PlayerClan, varro).Conclude(new ExpelClanFromKingdomDecision.ExpelClanDecisionOutcome(true), true);
            TestGame.Module.PassHours(1);
            Assert.Null(varro.Kingdom);
        }

        [Fact]
        public void LoyaltyEnforcementStopsTheKingdomsClansFromLeavingOrDefecting()
        {
            TestGame.StartNewCampaign();
            Kingdom kingdom = RuleKingdom();
            Clan varro = HeroOf("lord_empire_2").Clan;
            Clan yanyang = HeroOf("lord_ad_yanyang_leader").Clan;
            Clan rowan = HeroOf("lord_vlandia_2").Clan;
            ChangeKingdomAction.ApplyByJoinToKingdom(varro, kingdom);
            ChangeKingdomAction.ApplyByJoinToKingdom(yanyang, kingdom);
            // Varro's leader would go over to Vlandia, the mercenaries would leave, and Rowan,
            // unhappy in Vlandia, would come over to the player.
            HeroOf("lord_empire_2").SetPersonalRelation(Hero.MainHero, -50);
            HeroOf("lord_empire_2").SetPersonalRelation(HeroOf("lord_vlandia_1"), 60);
            HeroOf("lord_ad_yanyang_leader").SetPersonalRelation(Hero.MainHero, -50);
            HeroOf("lord_vlandia_2").SetPersonalRelation(HeroOf("lord_vlandia_1"), -50);
            HeroOf("lord_vlandia_2").SetPersonalRelation(Hero.MainHero, 60);
            TalkToCompanion("allow_betray");
            // 1000 influence keeps enforcement running for the whole day.
            Clan.PlayerClan.Influence = 1000;

            TestGame.Module.PassHours(24);

            Assert.Equal(kingdom, varro.Kingdom);
            Assert.Equal(kingdom, yanyang.Kingdom);
            Assert.Equal(kingdom, rowan.Kingdom);

            // With allowBetray back on, the next day lets the disloyal clans act: one defects to
            // Vlandia and the mercenary clan leaves.
            NewEvents.instance.allowBetray = true;
            TestGame.Module.PassHours(24);

            Assert.Equal(Get<Kingdom>("vlandia"), varro.Kingdom);
            Assert.Null(yanyang.Kingdom);
        }

        [Fact]
        public void NegativeInfluenceSwitchesEnforcementOffAndBlocksSwitchingItOn()
        {
            TestGame.StartNewCampaign();
            Kingdom kingdom = RuleKingdom();
            foreach (string lord in new[] { "lord_vlandia_2", "lord_empire_2", "lord_sturgia_1" })
            {
                ChangeKingdomAction.ApplyByJoinToKingdom(HeroOf(lord).Clan, kingdom);
            }
            TalkToCompanion("allow_betray");
            // Three clans in the kingdom and only 1 influence: after 25 hours influence is below
            // zero, enforcement is off again with a "Not Enough Influence" message, and the line
            // is disabled with a reason that starts with 3.
            Clan.PlayerClan.Influence = 1;

            TestGame.Module.PassHours(25);

            Assert.True(Clan.PlayerClan.Influence < 0);
            Assert.True(NewEvents.instance.allowBetray);
            Assert.Contains(InformationManager.Messages, m => m.Information == "Not Enough Influence");
            Talk("wanderer_empire_1", "cheat_choice");
            Assert.StartsWith("3", Reason("allow_betray"));
        }

        [Fact]
        public void ABattleCapsTheCompanionsSkills()
        {
            TestGame.StartNewCampaign();
            Talk("wanderer_empire_1", "wanderer_meet_player_response1");
            HeroOf("wanderer_empire_1").SetSkillValue(DefaultSkills.Bow, 600);

            // Creating a battle that involves the player's party caps the companion's Bow skill:
            // 600 becomes 480.
            new MapEvent(HeroOf("lord_vlandia_1").PartyBelongedTo.Party, MobileParty.MainParty.Party);

            Assert.Equal(480, HeroOf("wanderer_empire_1").GetSkillValue(DefaultSkills.Bow));
        }

        [Fact]
        public void ASiegeOfThePlayersTownRaisesTheAlarm()
        {
            TestGame.StartNewCampaign();
            GiveFief("town_empire_1");
            // Besieges the player's new town. Seven hours later the alert appears, built from the
            // besieger's faction, its party name and the town name.
            Get<Settlement>("town_empire_1").SiegeEvent = new SiegeEvent(HeroOf("lord_vlandia_1").PartyBelongedTo);

            TestGame.Module.PassHours(7);

            Assert.Contains(InformationManager.Messages, m => m.Information == "VlandiaAldric's Party 正在围攻你的 Marmora");
        }

        [Fact]
        public void EachWeekTownOwnersArePaidAndLordsTroopsTrained()
        {
            TestGame.StartNewCampaign();
            GiveFief("town_empire_1");
            // Reset in finally, so the other tests see an AddXpToLord of 0 even if the week fails.
            ConfigManager.Instance.Config.AddXpToLord = 100;
            // The pay rate is read from the config, so the gold checks follow whatever rate is
            // set: the player gains rate × 5200, lord_empire_2 gains rate × 3100.
            int rate = ConfigManager.Instance.Config.AddMoneyToLord;
            try
            {
                TestGame.Module.PassHours(24 * 7);
            }
            finally
            {
                ConfigManager.Instance.Config.AddXpToLord = 0;
            }

            Assert.Equal(10000 + rate * 5200, Hero.MainHero.Gold);
            Assert.Equal(15000 + rate * 3100, HeroOf("lord_empire_2").Gold);
            // Clan tier 5: 1.8 times.
            Assert.All(HeroOf("lord_empire_1").PartyBelongedTo.MemberRoster.GetTroopRoster(), e => Assert.Equal(180, e.Xp));
            // The trained XP reaches lords' parties only: the player's party stays at 0.
            Assert.Equal(0, MobileParty.MainParty.MemberRoster.GetTroopRoster().First().Xp);
        }
    }
}
