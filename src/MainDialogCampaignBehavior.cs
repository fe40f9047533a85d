/*
 * Builds the mod's "Cheat" conversation menu and saves a set of mod state values with the
 * campaign. The constructor creates the diplomacy, military and plan feature objects.
 * RegisterEvents hooks OnSessionLaunched, which initialises LogicArms types and the troop purchase
 * logic, then adds the menu lines and lets each entry in LogicArms.instance.diplomacies,
 * militaries and plans add its own. Conversation flow runs hero_main_options → cheat_choice_1 →
 * cheat_choice_reply, which branches into the diplomacy and military submenus or back to
 * lord_pretalk. SyncData reads and writes fields on LogicArms.instance and NewEvents.instance, so
 * both singletons must exist before any save or load.
 */
using ArmsDealer.Utils;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    internal class MainDialogCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Kept as fields because the dialog consequences in OnSessionLaunched call them to fill
        /// text variables before the submenus appear.
        /// </summary>
        public Diplomacy.AddRelation relation;
        public Military.AddTroopXP troopXP;
        public Military.BuyTroops troops;

        // 登录钩子
        public override void RegisterEvents()
        {
            // Each delegate below binds to whatever NewEvents.instance is when this method runs,
            // so a later NewEvents replaces nothing already subscribed.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(OnSessionLaunched));
            // DailyThings is attached to the hourly tick, so its guard runs every in-game hour
            // despite its name.
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, new Action(NewEvents.instance.DailyThings));
            CampaignEvents.KingdomDecisionConcluded.AddNonSerializedListener(this, new Action<KingdomDecision, DecisionOutcome, bool>(NewEvents.instance.IgnoreKickedClan));
            CampaignEvents.BattleStarted.AddNonSerializedListener(this, new Action<PartyBase, PartyBase, object, bool>(NewEvents.instance.FixEscapeWithNewEquiment));
            // Alarm also fires hourly but throttles itself to one report pass per six-plus hours.
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, new Action(NewEvents.instance.Alarm));
        }

        public MainDialogCampaignBehavior()
        {
            relation = new Diplomacy.AddRelation();
            new Diplomacy.BetrayLord();
            new Diplomacy.PersudeWar();
            new Diplomacy.AdoptChild();

            troopXP = new Military.AddTroopXP();
            troops = new Military.BuyTroops();
            new Military.TroopBuffs();

            new Plans.PreventBetary();
            new Plans.KillLeader();
        }

        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // If any SyncValue call throws, the rest of the try block is skipped, so later
                // keys are not synced for that save or load, and the catch reports nothing.
                ADDataStore.SyncValue(dataStore, "ArmsDealerTimeToPersude", ref LogicArms.instance.timeToPersude);
                ADDataStore.SyncValue(dataStore, "ArmsDealerTimeToAddXP", ref LogicArms.instance.timeToAddXP);
                ADDataStore.SyncValue(dataStore, "ArmsDealerAllowBetray", ref NewEvents.instance.allowBetray);
                ADDataStore.SyncValue(dataStore, "ArmsDealerBattleState", ref LogicArms.instance.battleState);
                ADDataStore.SyncValue(dataStore, "ArmsDealerNormalState", ref LogicArms.instance.normalState);
                ADDataStore.SyncValue(dataStore, "ArmsDealerKillLeader", ref LogicArms.instance.hasKillPlan);

                ADDataStore.SyncValue(dataStore, "ArmsDealerIsAtWarWithBlackFlag", ref LogicArms.instance.isAtWarWithBlackFlag);
                ADDataStore.SyncValue(dataStore, "ArmsDealerSpawnBlackFlagTimeList", ref LogicArms.instance.blackFlagSpawnTime);
            }
            catch (Exception)
            {
                // never mind
            }
        }

        /// <summary>
        /// Used as the condition of the military menu line: true for a player companion or for the
        /// main hero's spouse.
        /// </summary>
        private bool IsConversationPlayerCompanion()
        {
            if (Hero.OneToOneConversationHero.IsPlayerCompanion || Hero.OneToOneConversationHero == Hero.MainHero.Spouse) { return true; }
            return false;
        }

        public void AddEquipDialog(CampaignGameStarter campaignGameStarter)
        {
            // Adds a Resume line that leads from the add_equiment_reply state back to the top of
            // the cheat menu.
            campaignGameStarter.AddPlayerLine("equiment_resume",
                    "add_equiment_reply",
                    "cheat_choice_1",
                    "{=adMenuResume}Resume",
                    null, null, 100);
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {

            // Runs before the feature loops below, which read LogicArms.instance.diplomacies,
            // militaries and plans.
            LogicArms.instance.InitAllType();

            troops.Init();

            // Sets INFLUENCE_ICON so any dialog text embedding it renders the influence icon.
            MBTextManager.SetTextVariable("INFLUENCE_ICON", GameTexts.FindText("str_html_influence_icon", null));
            campaignGameStarter.AddPlayerLine("cheat_choice",
                    "hero_main_options",
                    "cheat_choice_1",
                    "{=strCheatChoice}Cheat.",
                    null, new ConversationSentence.OnConsequenceDelegate(() =>
                    {
                        // The relation cost is recomputed each time the player opens the cheat
                        // menu, so AD_Money_Get_Relation reflects the current hero before any
                        // diplomacy line shows it.
                        relation.CalculateMoneyCostToAddRelation();
                        MBTextManager.SetTextVariable("AD_Money_Get_Relation", relation.CostThings);
                    }),
                    100);

            campaignGameStarter.AddDialogLine("cheat_choice_reply",
                    "cheat_choice_1",
                    "cheat_choice_reply",
                    "...",
                    null, null, 100);

            // Hidden when the conversation hero belongs to the player's own clan.
            campaignGameStarter.AddPlayerLine("diplomacy_choice",
                    "cheat_choice_reply",
                    "diplomacy_choice_1",
                    "{=strDiplomacy}Diplomacy Choices.",
                    () => { return !(Hero.OneToOneConversationHero.Clan == Clan.PlayerClan); },
                    null, 100);

            campaignGameStarter.AddDialogLine("diplomacy_choice_reply",
                    "diplomacy_choice_1",
                    "diplomacy_choice_reply",
                    "...",
                    null, null, 100);

            foreach (Diplomacy.IDiplomacy diplomacy in LogicArms.instance.diplomacies)
            {
                diplomacy.AddChat(campaignGameStarter);
            }

            // Resume from the diplomacy submenu ends at lord_pretalk, leaving the cheat menu
            // entirely, while the military Resume below returns to cheat_choice_1.
            campaignGameStarter.AddPlayerLine("resume",
                    "diplomacy_choice_reply",
                    "lord_pretalk",
                    "{=adMenuResume}Resume",
                    null, null, 100);

            // Shown only for companions or the spouse; its consequence stores the XP cost in
            // AD_Cost_Money for the military lines to display.
            campaignGameStarter.AddPlayerLine("military_choice",
                    "cheat_choice_reply",
                    "military_choice_1",
                    "{=strMilitary}Military Choices.",
                    IsConversationPlayerCompanion, new ConversationSentence.OnConsequenceDelegate(() =>
                    {
                        MBTextManager.SetTextVariable("AD_Cost_Money", troopXP.CalculateAddTroopXPNum());
                    }),
                    100);

            campaignGameStarter.AddDialogLine("military_choice_reply",
                    "military_choice_1",
                    "military_choice_reply",
                    "...",
                    null, null, 100);

            foreach (Military.IMilitary military in LogicArms.instance.militaries)
            {
                military.AddChat(campaignGameStarter);
            }
            campaignGameStarter.AddPlayerLine("resume",
                    "military_choice_reply",
                    "cheat_choice_1",
                    "{=adMenuResume}Resume",
                    null, null, 100);

            foreach (Plans.IPlan plan in LogicArms.instance.plans)
            {
                plan.AddChat(campaignGameStarter);
            }

            // Top-level Resume: from the cheat menu back to the normal lord conversation.
            campaignGameStarter.AddPlayerLine("resume",
                    "cheat_choice_reply",
                    "lord_pretalk",
                    "{=adMenuResume}Resume",
                    null, null, 100);
        }
    }
}
