/*
 * Builds a troop-state submenu, offered when LogicArms.instance.IsConversationPlayerCompanion
 * allows, where the player picks stances stored as ints on LogicArms.instance. Fire and hill share
 * the battleState slot, and wind and forest share normalState. One of each pair can be active, and
 * picking the other member of a pair replaces it; clear resets both. Each stance option is
 * disabled while its own stance is stored, and every stance choice leads to one success reply that
 * returns to the submenu.
 */
using System;
using ArmsDealer.Utils;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.ConversationSentence;

namespace ArmsDealer.Military {
    /// <summary>
    /// The constructor registers this object in LogicArms.instance.militaries, so
    /// LogicArms.instance must exist before it is created.
    /// </summary>
    class TroopBuffs:IMilitary {
        public TroopBuffs() {
            LogicArms.instance.militaries.Add(this);
        }
        public void AddChat(CampaignGameStarter campaignGameStarter) {
            ChangeTroopStateStart(campaignGameStarter);
        }

        public void ChangeTroopStateStart( CampaignGameStarter campaignGameStarter) {
            campaignGameStarter.AddPlayerLine(
                  id: "change_troop_state",
                  input_token: "military_choice_reply",
                  output_token: "change_troop_state_1",
                  inputText: "{=strChangeTroopState}Change Troop State.",
                  condition: LogicArms.instance.IsConversationPlayerCompanion,
                  consequence: null);
            // The NPC answers with a placeholder line, then control moves to
            // change_troop_state_reply, the state every option below starts from and returns to.
            campaignGameStarter.AddDialogLine(
                id: "change_troop_state_reply",
                input_token: "change_troop_state_1",
                output_token: "change_troop_state_reply",
                text: "...",
                 condition: null,
                 consequence: null);


            // Text variables are filled from config when AddChat runs, so the option text shows
            // the value read at registration.
            MBTextManager.SetTextVariable("Increase_Attack_Num", ConfigManager.Instance.Config.IncreaseAttackNum);

            campaignGameStarter.AddPlayerLine(
                  id: "troop_state_fire",
                  input_token: "change_troop_state_reply",
                  output_token: "troop_state_fire_1",
                  inputText: "{=strTroopStateFire}{Increase_Attack_Num}Troop State Fire.",
                  condition: null,
                  consequence: delegate
                  {
                      // Fire overwrites battleState, so it replaces hill if hill was active; the
                      // info message names the stance by its one-character label.
                      LogicArms.instance.battleState = (int)LogicArms.TroopState.fire;
                      ADInfo.Display("{=strAlChangeTroopState}", "火");
                  },
                  priority: 130,
                  condition_clickable: ChangeBattleTroopStateCondition_1,
                  conditionAndConsequencePersuasionOption: null
                  );

            MBTextManager.SetTextVariable("Decline_Attack_Num", ConfigManager.Instance.Config.DeclineAttackNum);

            campaignGameStarter.AddPlayerLine(
                   id: "troop_state_hill",
                   input_token: "change_troop_state_reply",
                   output_token: "troop_state_fire_1",
                   inputText: "{=strTroopStateHill}{Decline_Attack_Num}Troop State Hill.",
                   condition: null,
                   consequence: delegate
                   {
                       LogicArms.instance.battleState = (int)LogicArms.TroopState.hill;
                       ADInfo.Display("{=strAlChangeTroopState}", "山");
                   },
                   priority: 120,
                   condition_clickable: ChangeBattleTroopStateCondition_2,
                   conditionAndConsequencePersuasionOption: null
                   );

            // The same speed rate and morale value are set under two sets of variable names, one
            // read by the wind text and one by the forest text.
            float Change_Speed_Rate = 29.999996f;
            MBTextManager.SetTextVariable("Change_Speed_Rate", Change_Speed_Rate);
            MBTextManager.SetTextVariable("Change_Morale_Num", 3);

            campaignGameStarter.AddPlayerLine(
                   id: "troop_state_wind",
                   input_token: "change_troop_state_reply",
                   output_token: "troop_state_fire_1",
                   inputText: "{=strTroopStateWind}{Change_Speed_Rate}{Change_Morale_Num}Troop State Wind.",
                   condition: null,
                   consequence: delegate
                   {
                       // Wind and forest write normalState rather than battleState, so either can
                       // be combined with fire or hill.
                       LogicArms.instance.normalState = (int)LogicArms.TroopState.wind;
                       ADInfo.Display("{=strAlChangeTroopState}", "风");
                   },
                   priority: 150,
                   condition_clickable: ChangeBattleTroopStateCondition_3,
                   conditionAndConsequencePersuasionOption: null
                   );

            MBTextManager.SetTextVariable("Change_Speed_Rate_1", Change_Speed_Rate);
            MBTextManager.SetTextVariable("Change_Morale_Num_1", 3);

            // Forest reuses the troop_state_fire_1 output token, as hill and wind do, so all four
            // stances reach the single success reply below.
            campaignGameStarter.AddPlayerLine(
                   id: "troop_state_forest",
                   input_token: "change_troop_state_reply",
                   output_token: "troop_state_fire_1",
                   inputText: "{=strTroopStateForest}{Change_Speed_Rate_1}{Change_Morale_Num_1}Troop State Forest.",
                   condition: null,
                   consequence: delegate
                   {
                       LogicArms.instance.normalState = (int)LogicArms.TroopState.forest;
                       ADInfo.Display("{=strAlChangeTroopState}", "林");
                   },
                   priority: 140,
                   condition_clickable: ChangeBattleTroopStateCondition_4,
                   conditionAndConsequencePersuasionOption: null
                   );

            campaignGameStarter.AddDialogLine(
               id: "troop_state_fire_reply",
               input_token: "troop_state_fire_1",
               output_token: "change_troop_state_reply",
               text: "{=strChangeTroopStateSuccess}Change Troop State Success.",
                condition: null,
                consequence: null);

            // Clear has no clickable check, so it is offered even when no stance is set.
            campaignGameStarter.AddPlayerLine(
                  id: "troop_state_clear",
                  input_token: "change_troop_state_reply",
                  output_token: "troop_state_clear_1",
                  inputText: "{=strTroopStateClear}Troop State Clear.",
                  condition: null,
                  consequence: ()=> {
                      // Both slots are reset at once, and -1 serves as the empty value that the
                      // clickable checks compare each stance against.
                      LogicArms.instance.normalState = ( - 1);
                       LogicArms.instance.battleState = (-1);
                  });


            campaignGameStarter.AddDialogLine(
              id: "troop_state_clear_reply",
              input_token: "troop_state_clear_1",
              output_token: "change_troop_state_reply",
              text: "{=strSuccess}Clear Troop State Success.",
               condition: null,
               consequence: null);

            // Resume is the only option shown that leaves change_troop_state_reply, returning to
            // lord_pretalk.
            campaignGameStarter.AddPlayerLine(
                    id: "resume",
                    input_token: "change_troop_state_reply",
                    output_token: "lord_pretalk",
                    inputText: "{=adMenuResume}Resume",
                    condition: null,
                    consequence: null);
        }
        /// <summary>
        /// Enum.Parse of a member's own name returns that member, so the cast equals the int of
        /// TroopState.forest; comparing it with normalState disables forest only while forest
        /// itself is stored.
        /// </summary>
        private bool ChangeBattleTroopStateCondition_4(out TaleWorlds.Localization.TextObject explanation) {
            explanation = TextObject.Empty;
            if ((int)Enum.Parse(typeof(LogicArms.TroopState), LogicArms.TroopState.forest.ToString()) == LogicArms.instance.normalState) {
                explanation = new TextObject("{=strHasBuff}Has Buff");
                return false;
            }
            else {
                return true;
            }
        }
        /// <summary>
        /// Wind is tested against normalState, so while forest is active wind stays clickable and
        /// choosing it replaces forest.
        /// </summary>
        private bool ChangeBattleTroopStateCondition_3(out TaleWorlds.Localization.TextObject explanation) {
            explanation = TextObject.Empty;
            if ((int)Enum.Parse(typeof(LogicArms.TroopState), LogicArms.TroopState.wind.ToString()) == LogicArms.instance.normalState) {
                explanation = new TextObject("{=strHasBuff}Has Buff");
                return false;
            }
            else {
                return true;
            }
        }
        /// <summary>
        /// Hill is tested against battleState, the slot that fire and hill share.
        /// </summary>
        private bool ChangeBattleTroopStateCondition_2(out TaleWorlds.Localization.TextObject explanation) {
            explanation = TextObject.Empty;
            if ((int)Enum.Parse(typeof(LogicArms.TroopState), LogicArms.TroopState.hill.ToString()) == LogicArms.instance.battleState) {
                explanation = new TextObject("{=strHasBuff}Has Buff");
                return false;
            }
            else {
                return true;
            }
        }
        /// <summary>
        /// Fire is tested against battleState; while hill is active fire stays clickable and
        /// choosing it replaces hill.
        /// </summary>
        private bool ChangeBattleTroopStateCondition_1(out TaleWorlds.Localization.TextObject explanation) {
            explanation = TextObject.Empty;
            if ((int)Enum.Parse(typeof(LogicArms.TroopState), LogicArms.TroopState.fire.ToString()) == LogicArms.instance.battleState) {
                explanation = new TextObject("{=strHasBuff}Has Buff");
                return false;
            }
            else {
                return true;
            }
        }
    }
}
