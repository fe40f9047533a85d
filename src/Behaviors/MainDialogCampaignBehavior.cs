/*
 * Builds a player-chosen "Cheat" conversation branch for talks with heroes and persists shared
 * state held on LogicArms.Instance. The constructor calls RegisterPlans on that singleton, and
 * OnSessionLaunched later wires the dialog tree. Cheat opens an NPC reply whose options are
 * Diplomacy (for heroes outside the player clan), Military (for companions or the spouse) and the
 * lines added by plan objects. Each diplomacy, military and plan object adds its own lines through
 * AddChat. Resume lines lead either to lord_pretalk or back to the Cheat menu. SyncData stores
 * seven LogicArms fields under fixed keys.
 */
using ArmsDealer.Diplomacy;
using ArmsDealer.Plans;
using ArmsDealer.Utils;
using Helpers;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.Behaviors
{
    internal class MainDialogCampaignBehavior : CampaignBehaviorBase
    {
        private const string InfluenceIcon = "INFLUENCE_ICON";

        /// <summary>
        /// Supplies the gold cost shown for buying relation; it is recalculated each time the
        /// player picks Cheat.
        /// </summary>
        private readonly AddRelation _relation;
        public MainDialogCampaignBehavior()
        {
            _relation = new AddRelation();
            // Called here, ahead of OnSessionLaunched, which later iterates
            // LogicArms.Instance.Plans to add their dialog lines.
            LogicArms.Instance.RegisterPlans();
        }
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        public override void SyncData(IDataStore dataStore)
        {
            // The keys must stay exactly as written for existing saves to load these values. Any
            // exception is swallowed without a message, so a failing field leaves it and every
            // field after it unsynced.
            try
            {
                ADDataStore.SyncValue(dataStore, "ArmsDealerTimeToPersude", ref LogicArms.Instance.TimeToPersuade);
                ADDataStore.SyncValue(dataStore, "ArmsDealerBattleState", ref LogicArms.Instance.BattleState);
                ADDataStore.SyncValue(dataStore, "ArmsDealerNormalState", ref LogicArms.Instance.NormalState);
                ADDataStore.SyncValue(dataStore, "ArmsDealerKillLeader", ref LogicArms.Instance.HasKillPlan);
                ADDataStore.SyncValue(dataStore, "ArmsDealerIsAtWarWithBlackFlag", ref LogicArms.Instance.IsAtWarWithBlackFlag);
                ADDataStore.SyncValue(dataStore, "ArmsDealerSpawnBlackFlagTimeList", ref LogicArms.Instance.BlackFlagSpawnTime);
                ADDataStore.SyncValue(dataStore, "ArmsDealerAllowBetray", ref LogicArms.Instance.AllowBetray);
            }
            catch (Exception e)
            {
            }
        }

        private bool IsConversationPlayerCompanion()
        {
            // Needs an active one-to-one conversation hero. Returns true for a player companion or
            // the player's spouse, which is what gates the Military branch.
            return Hero.OneToOneConversationHero.IsPlayerCompanion || Hero.OneToOneConversationHero == Hero.MainHero.Spouse;
        }




        /// <summary>
        /// Each *Choice1 token leads to an NPC "..." line, whose *Reply output token is where the
        /// matching player options are offered.
        /// </summary>
        private const string CheatChoice = "cheat_choice";
        private const string DiplomacyChoice = "diplomacy_choice";
        private const string MilitaryChoice = "military_choice";
        private const string Resume = "resume";
        private const string LordPretalk = "lord_pretalk";

        private const string CheatChoiceReply = "cheat_choice_reply";
        private const string DiplomacyChoiceReply = "diplomacy_choice_reply";
        private const string MilitaryChoiceReply = "military_choice_reply";
        private const string EquipmentResume = "equiment_resume";
        private const string AddEquipmentReply = "add_equiment_reply";


        private const string CheatChoice1 = "cheat_choice_1";
        private const string DiplomacyChoice1 = "diplomacy_choice_1";
        private const string MilitaryChoice1 = "military_choice_1";

        /// <summary>
        /// Player "Resume" line that takes add_equiment_reply back to cheat_choice_1, where the NPC
        /// line reopens the Cheat option menu.
        /// </summary>
        public void AddEquipDialog(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddPlayerLine(
                EquipmentResume,
                AddEquipmentReply,
                CheatChoice1,
                "{=adMenuResume}Resume"
            );
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // Binds {INFLUENCE_ICON} to the game's influence icon markup so dialog texts can
            // render it.
            MBTextManager.SetTextVariable(InfluenceIcon, GameTexts.FindText("str_html_influence_icon"), false);

            // Entry point of the branch: listed among the hero's main options, it leads to the NPC
            // reply at cheat_choice_1.
            campaignGameStarter.AddPlayerLine(
               CheatChoice,
               "hero_main_options",
               CheatChoice1,
               "{=strCheatChoice}Cheat.",
               null,
               () =>
               {
                   // Recomputed on every selection, so texts using AD_Money_Get_Relation show the
                   // cost as it stands at that moment.
                   _relation.CalculateMoneyCostToAddRelation();
                   MBTextManager.SetTextVariable("AD_Money_Get_Relation", _relation.CostThing);
               },
               100
           );
            // NPC filler line that turns cheat_choice_1 into the cheat_choice_reply option menu;
            // the Military Resume also comes back through here.
            campaignGameStarter.AddDialogLine(
            CheatChoiceReply,
                CheatChoice1,
                CheatChoiceReply,
                "...",
                null,
                null
            );

            // Hidden when the conversation hero belongs to the player's own clan.
            campaignGameStarter.AddPlayerLine(
                DiplomacyChoice,
                CheatChoiceReply,
                DiplomacyChoice1,
                "{=strDiplomacy}Diplomacy Choices.",
                () => { return Hero.OneToOneConversationHero.Clan != Clan.PlayerClan; },
                null,
                100
            );

            campaignGameStarter.AddDialogLine(
                DiplomacyChoiceReply,
                DiplomacyChoice1,
                DiplomacyChoiceReply,
                "...",
                null,
                null
            );

            // Each diplomacy object registers its own dialog lines during this same session
            // launch.
            foreach (var diplomacy in LogicArms.Instance.Diplomacies)
            {
                diplomacy.AddChat(campaignGameStarter);
            }

            // Leaves the Diplomacy menu straight to lord_pretalk, exiting the Cheat branch.
            campaignGameStarter.AddPlayerLine(
                Resume,
                DiplomacyChoiceReply,
                LordPretalk,
                "{=adMenuResume}Resume"
            );


            // Offered only when IsConversationPlayerCompanion holds, meaning a companion or the
            // spouse.
            campaignGameStarter.AddPlayerLine(
                MilitaryChoice,
                CheatChoiceReply,
                MilitaryChoice1,
                "{=strMilitary}Military Choices.",
                IsConversationPlayerCompanion,
                null,
                100
            );

            campaignGameStarter.AddDialogLine(
                MilitaryChoiceReply,
                MilitaryChoice1,
                MilitaryChoiceReply,
                "...",
                null,
                null
            );

            foreach (var military in LogicArms.Instance.Militaries)
            {

                military.AddChat(campaignGameStarter);
            }

            // Unlike the Diplomacy Resume, this one returns to cheat_choice_1 and so to the Cheat
            // menu.
            campaignGameStarter.AddPlayerLine(
                Resume,
                MilitaryChoiceReply,
                CheatChoice1,
                "{=adMenuResume}Resume"
            );

            // Each plan object registers its own dialog lines.
            foreach (var plan in LogicArms.Instance.Plans)
            {
                plan.AddChat(campaignGameStarter);
            }

            // Resume from the Cheat menu itself returns to lord_pretalk.
            campaignGameStarter.AddPlayerLine(
                Resume,
                CheatChoiceReply,
                LordPretalk,
                "{=adMenuResume}Resume"
            );
        }
    }
}
