/*
 * Runs a two-character wanderer storyline as a campaign behavior: it spawns both story heroes in
 * culture-matched towns at new-game creation, registers their custom conversation trees on session
 * launch and hides stock recruit and hire lines for them. StoryStageZhangSan is shared by the
 * dialog conditions, the consequences and the daily tick, and it drives the main loop. Recruiting
 * at stage 1 gets him fired the next day (stage 2). Recruiting him again through the stage-2
 * dialog gives stage 3 or 4, and he is fired again with a gold penalty (stage 5). The stage-5
 * dialog recruits him for good (stage 6). The other hero's recruitment costs wine money and
 * triggers a war when she joins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.Utils;
using HarmonyLib;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer {
    /// <summary>
    /// Holds the story state in public fields; SyncData persists all but TalkReasonZhangSan, so
    /// raid-talk triggers last only for the session.
    /// </summary>
    public class ADWandererBehavior : CampaignBehaviorBase {
        /// <summary>
        /// Stage values used here: 1 start, 2 after the first firing, 3 or 4 after the second
        /// recruit (with or without IsEatDan), 5 after the second firing, 6 after the final
        /// recruit.
        /// </summary>
        public short StoryStageZhangSan = 1;
        /// <summary>
        /// Set by one player choice in the stage-2 dialog and read by ZhangSanRecruit2 to pick
        /// stage 3 instead of 4, which in turn selects the escape text shown by the daily tick.
        /// </summary>
        public bool IsEatDan = false;

        /// <summary>
        /// 0 means no pending talk; 1, 2 and 3 open the village, peasant and caravan raid
        /// conversations. Each of those conversations resets it to 0.
        /// </summary>
        public short TalkReasonZhangSan = 0;
        /// <summary>
        /// These three flags are set once the matching raid conversation has been answered, and
        /// SyncData saves them.
        /// </summary>
        public bool HasConversationVillage = false;
        public bool HasConversationPeasant = false;
        public bool HasConversationCaravan = false;

        /// <summary>
        /// Listeners are non-serialized, so they are attached again on every load. New-game
        /// spawning, dialog registration, companion reactions and the story's daily checks all hang
        /// off these four events.
        /// </summary>
        public override void RegisterEvents() {
            CampaignEvents.OnNewGameCreatedEvent3.AddNonSerializedListener(this, HandleNewGameCreatedEvent3);
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.NewCompanionAdded.AddNonSerializedListener(this, OnNewCompanionAdded);
            CampaignEvents.AfterDailyTickEvent.AddNonSerializedListener(this, OnAfterDailyTick);
        }

        /// <summary>
        /// Reacts to any hero joining the player clan, including the two story heroes themselves.
        /// </summary>
        public void OnNewCompanionAdded(Hero hero) {
            var zhangsan = Hero.MainHero.Clan.Companions.FirstOrDefault(l => l.StringId == "lord_ad_npc_zhangsan");
            // The female message needs only that the new companion is female and that the
            // lord_ad_npc_zhangsan hero is already among the clan's companions.
            if (hero.IsFemale && zhangsan != null) {
                ADInfo.Display("{=str_ad_zhangsan_story_add_female}", "");
            }

            // When the yuenv hero joins, the yanyang minor clan turns hostile: war is declared and
            // its leader's relation drops.
            if (hero.StringId == "lord_ad_npc_yuenv") {
                var yanyang = Campaign.Current.Factions.FirstOrDefault(l => l.StringId == "ad_minor_clan_yanyang");
                // Skips the war and relation change if yanyang is already eliminated or already at
                // war with the player, so a rejoin does not stack the penalty.
                if (!yanyang.IsEliminated && !yanyang.IsAtWarWith(Clan.PlayerClan)) {
                    DeclareWarAction.Apply(yanyang, Clan.PlayerClan);
                    // Passes the new relation, 100 below the leader's, which is -100 from the
                    // usual 0. For example, a relation of 20 ends at -80.
                    LogicArms.instance.ArmDealerChangeRelation((int)yanyang.Leader.GetRelationWithPlayer() - 100, yanyang.Leader);
                }
            }
        }

        /// <summary>
        /// Spawning happens only when a new game is created, not on load, so saved games keep the
        /// heroes where they were.
        /// </summary>
        public void HandleNewGameCreatedEvent3() {
            CreateWanderer();
        }

        /// <summary>
        /// Save keys must stay as written, or older saves lose their values on load. Each ref field
        /// is written on save and overwritten on load.
        /// </summary>
        public override void SyncData(IDataStore dataStore) {
            // An exception from any SyncValue call skips the remaining keys and is discarded, so
            // later fields keep their in-memory values.
            try {
                ADDataStore.SyncValue(dataStore, "ArmsDealerStoryStageZhangSan", ref StoryStageZhangSan);
                ADDataStore.SyncValue(dataStore, "ArmsDealerIsEatDanZhangSan", ref IsEatDan);
                ADDataStore.SyncValue(dataStore, "ArmsDealerHasConversationVillage", ref HasConversationVillage);
                ADDataStore.SyncValue(dataStore, "ArmsDealerHasConversationPeasant", ref HasConversationPeasant);
                ADDataStore.SyncValue(dataStore, "ArmsDealerHasConversationCaravan", ref HasConversationCaravan);
            } catch (Exception) { }
        }

        /// <summary>
        /// Order matters here. The recruit lines are blocked before the story lines are added, and
        /// each Add*Dialog call also blocks or wraps stock sentences through BlockSentences.
        /// </summary>
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter) {
            BlockRecruitDialog(campaignGameStarter);
            AddZhangSanDialog(campaignGameStarter);
            AddYuenvDialog(campaignGameStarter);
        }

        #region 一些类型
        /// <summary>
        /// Hides the stock wanderer recruit responses for both story heroes so that only their
        /// custom opening lines from AddZhangSanDialog1 and AddYuenvDialog appear.
        /// </summary>
        private void BlockRecruitDialog(CampaignGameStarter campaignGameStarter) {
            var ids = new List<string> { "lord_ad_npc_zhangsan", "lord_ad_npc_yuenv" };
            // The condition returns false when the conversation partner's id is in the list; that
            // false short-circuits the stock sentence's own condition in BlockSentences.
            BlockSentences(campaignGameStarter,
                () => ids.Contains(Hero.OneToOneConversationHero.StringId) ? false : true,
                "wanderer_meet_player_response1",
                "wanderer_meet_player_response2");
        }

        /// <summary>
        /// Wraps each named sentence's condition so that it shows only when the extra condition
        /// holds as well. Sentences are found by id through GetSentence, and a missing one is
        /// retried once later.
        /// </summary>
        public void BlockSentences(CampaignGameStarter gameInitializer,
            Func<bool> condition, params string[] sentenceIds) {
            foreach (var sentenceId in sentenceIds) {
                var sentence = GetSentence(gameInitializer, sentenceId);

                if (sentence != null) {
                    // The previous condition is captured before replacing it; without this capture
                    // the new lambda would call itself. Calling BlockSentences twice on one id
                    // chains both conditions.
                    var sentenceCondition = sentence.OnCondition;
                    // The new condition runs first, so when it returns false the stock condition
                    // is never invoked. A sentence that had no condition (null) counts as true.
                    // For example, with the stock condition true, the sentence shows only if
                    // condition() is true.
                    sentence.OnCondition = () => condition() && (sentenceCondition?.Invoke() ?? true);
                } else {
                    // A sentence that is not registered yet is looked up again about five seconds
                    // later, on a campaign tick. If it is still absent at that point, it is
                    // left unchanged.
                    var retryAt = DateTime.Now.AddSeconds(5);
                    // Guards the retry to a single lookup; the tick listener stays attached
                    // afterwards but returns at once on each tick.
                    var retried = false;
                    // The lambda assigns to the loop's local sentence, and each iteration has its
                    // own copy, so retries for different ids do not interfere.
                    CampaignEvents.TickEvent.AddNonSerializedListener(this, (float dt) => {
                        if (retried || DateTime.Now < retryAt) return;
                        retried = true;
                        sentence = GetSentence(gameInitializer, sentenceId);
                        if (sentence != null) {
                            var sentenceCondition = sentence.OnCondition;
                            sentence.OnCondition = () => condition() && (sentenceCondition?.Invoke() ?? true);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reaches the campaign starter's private conversation manager and its private sentence
        /// list by reflection, because the starter exposes no lookup by id.
        /// </summary>
        public ConversationSentence GetSentence(CampaignGameStarter gameInitializer, string id) {
            // Uses the field names _conversationManager and _sentences as they are in the game
            // assembly; if either is renamed, the lookup no longer finds it.
            var contextManager = AccessTools.Field(
                typeof(CampaignGameStarter), "_conversationManager").GetValue(gameInitializer) as ConversationManager;

            // Returns the first sentence whose Id matches, or null when none is registered yet,
            // which is the case BlockSentences retries.
            return (AccessTools.Field(
                    typeof(ConversationManager), "_sentences").GetValue(contextManager) as List<ConversationSentence>)
                .FirstOrDefault(l => l.Id == id);
        }
        #endregion

        /// <summary>
        /// Advances the story once per in-game day. If the lord_ad_npc_zhangsan hero is a free (not
        /// imprisoned) companion at stage 1, 3 or 4, he is dismissed, placed in a random town and
        /// the stage moves on.
        /// </summary>
        public void OnAfterDailyTick() {
            var zhangsan = Hero.MainHero.Clan.Companions.FirstOrDefault(l => l.StringId == "lord_ad_npc_zhangsan");
            // An imprisoned companion is left alone until a later day on which he is free.
            if (zhangsan != null && !zhangsan.IsPrisoner) {
                // Only stage 1 (or lower) reaches this branch. He gets here by being recruited
                // through NPCJoinIn in the first dialog, which does not change the stage.
                if (StoryStageZhangSan < 2) {
                    // Firing removes him from the clan, and entering a town places him where the
                    // stage-2 dialog (hero_main_options) can find him.
                    RemoveCompanionAction.ApplyByFire(Hero.MainHero.Clan, zhangsan);
                    EnterSettlementAction.ApplyForCharacterOnly(zhangsan,
                        Helpers.SettlementHelper.FindRandomSettlement(
                            (Settlement settlement) => { return settlement.IsTown; }));
                    // Setting stage 2 here also keeps the stage 3/4 check below from matching on
                    // the same tick.
                    StoryStageZhangSan = 2;
                    string colloquy = new TextObject("{=adInquiryTextGamblingDebt}").ToString();
                    string mainQuery = new TextObject("{=adInquiryGamblingDebt}").ToString();
                    // Both inquiry buttons have null actions; the popup is only a notice.
                    InformationManager.ShowInquiry(new InquiryData(
                        mainQuery,
                        colloquy,
                        true,
                        true,
                        new TextObject("{=adInquiryFuck}").ToString(),
                        new TextObject("{=adInquiryInteresting}").ToString(),
                        null,
                        null, ""
                    ), true);
                }

                // Stage 3 or 4 means he was recruited through ZhangSanRecruit2; this second
                // dismissal adds a gold penalty.
                if (StoryStageZhangSan == 3 || StoryStageZhangSan == 4) {
                    RemoveCompanionAction.ApplyByFire(Hero.MainHero.Clan, zhangsan);
                    EnterSettlementAction.ApplyForCharacterOnly(zhangsan,
                        Helpers.SettlementHelper.FindRandomSettlement(
                            (Settlement settlement) => { return settlement.IsTown; }));
                    // Keeps the old stage, because it is needed for the text choice after
                    // StoryStageZhangSan is overwritten.
                    short previousStage = StoryStageZhangSan;
                    StoryStageZhangSan = 5;
                    // Takes a flat 10000, or everything if less is held. For example, 7500 gold
                    // becomes 0 and 25000 becomes 15000.
                    if (Hero.MainHero.Gold < 10000) {
                        Hero.MainHero.Gold = 0;
                        ADInfo.Display("{=str_ad_zhangsan_story_recruit_lose_all_money}", "");
                    } else {
                        Hero.MainHero.Gold -= 10000;
                        ADInfo.Display("{=str_ad_zhangsan_story_recruit_lose_money}", "10000");
                    }
                    string colloquy = "";
                    if (previousStage == 3) {
                        colloquy = new TextObject("{=adInquiryTextEscapeEatDan}").ToString();
                    } else {
                        colloquy = new TextObject("{=adInquiryTextEscape}").ToString();
                    }
                    string mainQuery = new TextObject("{=adInquiryEscape}").ToString();
                    InformationManager.ShowInquiry(new InquiryData(
                        mainQuery,
                        colloquy,
                        true,
                        true,
                        new TextObject("{=adInquiryFuck}").ToString(),
                        new TextObject("{=adInquiryExpected}").ToString(),
                        null,
                        null, ""
                    ), true);
                }
            }
        }

        #region NPC自动入住城镇
        /// <summary>
        /// Activates the two story heroes at new-game creation and puts each in a random town of
        /// its own culture.
        /// </summary>
        public void CreateWanderer() {
            MBReadOnlyList<CharacterObject> charList = Game.Current.ObjectManager.GetObjectTypeList<CharacterObject>();
            var idList = new List<string>
            {
                "lord_ad_npc_zhangsan",
                "lord_ad_npc_yuenv"
            };

            // Removing a matched id from the list means only the first hero found with that id is
            // handled; later duplicates are skipped.
            foreach (Hero hero in Hero.All) {
                if (idList.Contains(hero.StringId)) {
                    idList.Remove(hero.StringId);
                    // Only heroes still NotSpawned are changed; an already active hero is left
                    // where it is.
                    if (hero.HeroState == Hero.CharacterStates.NotSpawned) {
                        hero.ChangeState(Hero.CharacterStates.Active);
                        // Birth settlement, home settlement and current location are all set to
                        // the same town, and the last-seen location is then set from it.
                        var bornSettlement = Helpers.SettlementHelper.FindRandomSettlement((Settlement x) => x.IsTown && x.Culture == hero.Culture);
                        hero.BornSettlement = bornSettlement;
                        hero.UpdateHomeSettlement();
                        EnterSettlementAction.ApplyForCharacterOnly(hero, bornSettlement);
                        HeroHelper.SetLastSeenLocation(hero, true);
                    }
                }
            }
        }
        #endregion

        #region 超长对话
        #region 张三剧情
        #region 背景对话1
        /// <summary>
        /// First meeting with lord_ad_npc_zhangsan, reached from the stock wanderer greeting. The
        /// player hears the backstory and may recruit him, which leaves the stage at 1 so that the
        /// daily tick fires him the next day.
        /// </summary>
        private void AddZhangSanDialog1(CampaignGameStarter campaignGameStarter) {
            // Shown only at stage 1, only if he is not already a player companion, and only to
            // him.
            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_1",
                "wanderer_meet_player_response",
                "ad_zhangsan_story_recruit_1_option_1_out",
                "{=ad_prebackstory_in_zhangsan}",
                () => {
                    if (StoryStageZhangSan == 1 && !Hero.OneToOneConversationHero.IsPlayerCompanion
                        && Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan") {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                100,
                null,
                null);

            // Leave option shown whenever the partner is lord_ad_npc_zhangsan, with no stage
            // check, so the player can always exit the greeting.
            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_-1",
                "wanderer_meet_player_response",
                "close_window",
                "{=ad_prebackstory_out_zhangsan}",
                () => {
                    if (Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan") {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                100,
                null,
                null);

            // The three NPC lines chain through their _out states with no conditions, so the
            // backstory always plays in order once it starts.
            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_1_reply_1",
                "ad_zhangsan_story_recruit_1_option_1_out",
                "ad_zhangsan_story_recruit_1_reply_1_out",
                "{=ad_backstory_a_zhangsan}",
                null, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_1_reply_2",
                "ad_zhangsan_story_recruit_1_reply_1_out",
                "ad_zhangsan_story_recruit_1_reply_2_out",
                "{=ad_backstory_b_zhangsan}",
                null, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_1_reply_3",
                "ad_zhangsan_story_recruit_1_reply_2_out",
                "ad_zhangsan_story_recruit_1_reply_3_out",
                "{=ad_backstory_c_zhangsan}",
                null, null, 100, null);

            // Both player responses lead to the same output state, so the choice changes only the
            // text, not the path.
            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_2",
                "ad_zhangsan_story_recruit_1_reply_3_out",
                "ad_zhangsan_story_recruit_1_option_2_out",
                "{=ad_response_1_zhangsan}",
                null,
                null, 100, null);

            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_3",
                "ad_zhangsan_story_recruit_1_reply_3_out",
                "ad_zhangsan_story_recruit_1_option_2_out",
                "{=ad_response_2_zhangsan}",
                null,
                null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_1_reply_4",
                "ad_zhangsan_story_recruit_1_option_2_out",
                "ad_zhangsan_story_recruit_1_reply_4_out",
                "{=ad_backstory_d_zhangsan}",
                null, null, 100, null);

            // Recruit option; it needs a free companion slot. NPCJoinIn adds him to the party and
            // clan without touching StoryStageZhangSan.
            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_4",
                "ad_zhangsan_story_recruit_1_reply_4_out",
                "close_window",
                "{=ad_backstory_d_zhangsan_option1}",
                () => {
                    if (Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit) {
                        return true;
                    } else {
                        return false;
                    }
                },
                NPCJoinIn,
                100);

            // Declines while there is room. It shares the slot condition with the recruit line, so
            // exactly one of the two sets (options 4 and 5, or option 6) is offered.
            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_5",
                "ad_zhangsan_story_recruit_1_reply_4_out",
                "close_window",
                "{=ad_backstory_d_zhangsan_option2}",
                () => {
                    if (Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit) {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                100);

            // Offered only when the companion count has reached the limit, so a full clan cannot
            // recruit and gets only this exit.
            campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_1_option_6",
                "ad_zhangsan_story_recruit_1_reply_4_out",
                "close_window",
                "{=ad_backstory_d_zhangsan_option3}",
                () => {
                    if (Hero.MainHero.Clan.Companions.Count >= Hero.MainHero.Clan.CompanionLimit) {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                100);

        }
        #endregion 背景对话1

        #region 背景对话2
        /// <summary>
        /// Second recruitment at stage 2, after the first firing. Every path ends in
        /// ZhangSanRecruit2, which sets stage 3 if the player chose the IsEatDan option and stage 4
        /// otherwise.
        /// </summary>
        private void AddZhangSanDialog2(CampaignGameStarter campaignGameStarter) {
            // Entry line in the ordinary hero conversation menu, limited to lord_ad_npc_zhangsan
            // at stage 2.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2",
                "hero_main_options",
                "ad_zhangsan_story_recruit_2_output",
                "{=str_ad_zhangsan_story_recruit_2}",
                () => {
                    if (Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan" && StoryStageZhangSan == 2) {
                        return true;
                    } else {
                        return false;
                    }
                }, null, 100);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_2_reply",
                "ad_zhangsan_story_recruit_2_output",
                "ad_zhangsan_story_recruit_2_reply_output",
                "{=str_ad_zhangsan_story_recruit_2_reply}",
                null, null, 100, null);

            // The three choices share one id and one output state, so whichever is picked, the
            // talk continues at the same NPC reply.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_option_1",
                "ad_zhangsan_story_recruit_2_reply_output",
                "ad_zhangsan_story_recruit_2_output_1",
                "{=str_ad_zhangsan_story_recruit_2_reply_option_1}",
                null, null, 100, null);
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_option_1",
                "ad_zhangsan_story_recruit_2_reply_output",
                "ad_zhangsan_story_recruit_2_output_1",
                "{=str_ad_zhangsan_story_recruit_2_reply_option_2}",
                null, null, 100, null);
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_option_1",
                "ad_zhangsan_story_recruit_2_reply_output",
                "ad_zhangsan_story_recruit_2_output_1",
                "{=str_ad_zhangsan_story_recruit_2_reply_option_3}",
                null, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_2_reply_1",
                "ad_zhangsan_story_recruit_2_output_1",
                "ad_zhangsan_story_recruit_2_output_2",
                "{=str_ad_zhangsan_story_recruit_2_reply_1}",
                null, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_2_reply_2",
                "ad_zhangsan_story_recruit_2_output_2",
                "ad_zhangsan_story_recruit_2_output_3",
                "{=str_ad_zhangsan_story_recruit_2_reply_2}",
                null, null, 100, null);

            IsEatDan = false;

            // The only line that sets IsEatDan. It also sends the talk to output_4, while the
            // other choice goes to output_5.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_2_option_1",
                "ad_zhangsan_story_recruit_2_output_3",
                "ad_zhangsan_story_recruit_2_output_4",
                "{=str_ad_zhangsan_story_recruit_2_reply_2_option_1}",
                null,
                () => {
                    IsEatDan = true;
                    ADInfo.Display("{=str_ad_zhangsan_eat_dan}", "");
                },
                100, null);
            // This branch leaves IsEatDan as it was and follows the output_5, reply_5, output_9
            // path to the recruit.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_2_option_2",
                "ad_zhangsan_story_recruit_2_output_3",
                "ad_zhangsan_story_recruit_2_output_5",
                "{=str_ad_zhangsan_story_recruit_2_reply_2_option_2}",
                null, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_2_reply_3",
                "ad_zhangsan_story_recruit_2_output_4",
                "ad_zhangsan_story_recruit_2_output_6",
                "{=str_ad_zhangsan_story_recruit_2_reply_3}",
                null, null, 100, null);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_3_option_1",
                "ad_zhangsan_story_recruit_2_output_6",
                "ad_zhangsan_story_recruit_2_output_7",
                "{=str_ad_zhangsan_story_recruit_2_reply_3_option_1}",
                null, null, 100, null);

            // A shortcut that recruits straight from output_6 and skips the reply_4 exchange.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_3_option_2",
                "ad_zhangsan_story_recruit_2_output_6",
                "close_window",
                "{=str_ad_zhangsan_story_recruit_2_reply_3_option_2}",
                null,
                ZhangSanRecruit2,
                100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_2_reply_4",
                "ad_zhangsan_story_recruit_2_output_7",
                "ad_zhangsan_story_recruit_2_output_8",
                "{=str_ad_zhangsan_story_recruit_2_reply_4}",
                null, null, 100, null);

            // End of the longer IsEatDan branch; it recruits through the same ZhangSanRecruit2 as
            // the other endings.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_4_option_1",
                "ad_zhangsan_story_recruit_2_output_8",
                "close_window",
                "{=str_ad_zhangsan_story_recruit_2_reply_4_option_1}",
                null,
                ZhangSanRecruit2,
                100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_2_reply_5",
                "ad_zhangsan_story_recruit_2_output_5",
                "ad_zhangsan_story_recruit_2_output_9",
                "{=str_ad_zhangsan_story_recruit_2_reply_5}",
                null, null, 100, null);

            // End of the non-IsEatDan branch, where ZhangSanRecruit2 will set stage 4 unless
            // IsEatDan is still true.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_2_reply_5_option_1",
                "ad_zhangsan_story_recruit_2_output_9",
                "close_window",
                "{=str_ad_zhangsan_story_recruit_2_reply_5_option_1}",
                null,
                ZhangSanRecruit2,
                100, null);
        }
        #endregion 背景对话2

        #region 背景对话3
        /// <summary>
        /// Final recruitment at stage 5, after the second firing. Both branches call
        /// ZhangSanRecruit3, which sets stage 6, the stage at which the daily tick stops dismissing
        /// him.
        /// </summary>
        private void AddZhangSanDialog3(CampaignGameStarter campaignGameStarter) {
            // Entry in the ordinary hero menu, limited to lord_ad_npc_zhangsan at stage 5.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_3",
                "hero_main_options",
                "ad_zhangsan_story_recruit_3_output",
                "{=str_ad_zhangsan_story_recruit_3}",
                () => {
                    if (Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan" && StoryStageZhangSan == 5) {
                        return true;
                    } else {
                        return false;
                    }
                }, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_3_reply",
                "ad_zhangsan_story_recruit_3_output",
                "ad_zhangsan_story_recruit_3_reply_output",
                "{=str_ad_zhangsan_story_recruit_3_reply}",
                null, null, 100, null);

            // Both openers lead to the same NPC reply, so only the later choice at output_2 splits
            // the path.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_3_reply_option_1",
                "ad_zhangsan_story_recruit_3_reply_output",
                "ad_zhangsan_story_recruit_3_output_1",
                "{=str_ad_zhangsan_story_recruit_3_reply_option_1}",
                null, null, 100, null);
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_3_reply_option_2",
                "ad_zhangsan_story_recruit_3_reply_output",
                "ad_zhangsan_story_recruit_3_output_1",
                "{=str_ad_zhangsan_story_recruit_3_reply_option_2}",
                null, null, 100, null);

            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_3_reply_1",
                "ad_zhangsan_story_recruit_3_output_1",
                "ad_zhangsan_story_recruit_3_output_2",
                "{=str_ad_zhangsan_story_recruit_3_reply_1}",
                null, null, 100, null);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_3_reply_1_option_1",
                "ad_zhangsan_story_recruit_3_output_2",
                "ad_zhangsan_story_recruit_3_output_3",
                "{=str_ad_zhangsan_story_recruit_3_reply_1_option_1}",
                null, null, 100, null);
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_3_reply_1_option_2",
                "ad_zhangsan_story_recruit_3_output_2",
                "ad_zhangsan_story_recruit_3_output_4",
                "{=str_ad_zhangsan_story_recruit_3_reply_1_option_2}",
                null, null, 100, null);

            // The recruit runs as this NPC line's consequence, before the player's closing line,
            // so he has joined by the time the window closes.
            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_3_reply_2",
                "ad_zhangsan_story_recruit_3_output_3",
                "ad_zhangsan_story_recruit_3_output_5",
                "{=str_ad_zhangsan_story_recruit_3_reply_2}",
                null, ZhangSanRecruit3, 100, null);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_story_recruit_3_reply_2_option_1",
                "ad_zhangsan_story_recruit_3_output_5",
                "close_window",
                "{=str_ad_zhangsan_story_recruit_3_reply_2_option_1}",
                null, null, 100, null);

            // The other branch recruits on this NPC line, which closes the window directly with no
            // player reply.
            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_story_recruit_3_reply_3",
                "ad_zhangsan_story_recruit_3_output_4",
                "close_window",
                "{=str_ad_zhangsan_story_recruit_3_reply_3}",
                null, ZhangSanRecruit3, 100, null);
        }
        #endregion 背景对话3

        #region 可刷新的对话

        #region 对话1
        /// <summary>
        /// A conversation that he opens after a village raid. At priority 120 on the start state it
        /// is taken ahead of the lines registered here at 100, whenever TalkReasonZhangSan is 1.
        /// </summary>
        private void AddVillageRaidedDialog(CampaignGameStarter campaignGameStarter) {
            // The null check matters here because start-state lines are also tested in
            // conversations with non-hero characters.
            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_after_raided_village",
                "start",
                "ad_zhangsan_after_raided_village_share",
                "{=str_ad_zhangsan_village_raided}",
                () => {
                    if (TalkReasonZhangSan == 1
                        && Hero.OneToOneConversationHero != null
                        && Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan") {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                120);

            // Either answer clears the trigger and records that the village talk has happened, so
            // the opener does not fire again until the reason is set anew.
            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_after_raided_village_option_1",
                "ad_zhangsan_after_raided_village_share",
                "close_window",
                "{=str_ad_zhangsan_village_raided_optoin_1}",
                null,
                () => {
                    TalkReasonZhangSan = 0;
                    HasConversationVillage = true;
                },
                100);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_after_raided_village_option_1",
                "ad_zhangsan_after_raided_village_share",
                "close_window",
                "{=str_ad_zhangsan_village_raided_optoin_2}",
                null,
                () => {
                    TalkReasonZhangSan = 0;
                    HasConversationVillage = true;
                },
                100);
        }
        #endregion 对话1

        #region 对话2
        /// <summary>
        /// Same pattern as the village talk, keyed to TalkReasonZhangSan 2; both answers reset it
        /// and set HasConversationPeasant.
        /// </summary>
        private void AddPeasantRaidedDialog(CampaignGameStarter campaignGameStarter) {
            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_after_raided_peasant",
                "start",
                "ad_zhangsan_after_raided_peasant_share",
                "{=str_ad_zhangsan_peasant_raided}",
                () => {
                    if (TalkReasonZhangSan == 2
                        && Hero.OneToOneConversationHero != null
                        && Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan") {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                120);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_after_raided_peasant_option_1",
                "ad_zhangsan_after_raided_peasant_share",
                "close_window",
                "{=str_ad_zhangsan_peasant_raided_optoin_1}",
                null,
                () => {
                    TalkReasonZhangSan = 0;
                    HasConversationPeasant = true;
                },
                100);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_after_raided_peasant_option_1",
                "ad_zhangsan_after_raided_peasant_share",
                "close_window",
                "{=str_ad_zhangsan_peasant_raided_optoin_2}",
                null,
                () => {
                    TalkReasonZhangSan = 0;
                    HasConversationPeasant = true;
                },
                100);
        }
        #endregion 对话2

        #region 对话3
        /// <summary>
        /// Same pattern keyed to TalkReasonZhangSan 3; both answers reset it and set
        /// HasConversationCaravan.
        /// </summary>
        private void AddCaravanRaidedDialog(CampaignGameStarter campaignGameStarter) {
            campaignGameStarter.AddDialogLine(
                "ad_zhangsan_after_raided_caravan",
                "start",
                "ad_zhangsan_after_raided_caravan_share",
                "{=str_ad_zhangsan_caravan_raided}",
                () => {
                    if (TalkReasonZhangSan == 3
                        && Hero.OneToOneConversationHero != null
                        && Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan") {
                        return true;
                    } else {
                        return false;
                    }
                },
                null,
                120);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_after_raided_caravan_option_1",
                "ad_zhangsan_after_raided_caravan_share",
                "close_window",
                "{=str_ad_zhangsan_caravan_raided_optoin_1}",
                null,
                () => {
                    TalkReasonZhangSan = 0;
                    HasConversationCaravan = true;
                },
                100);

            campaignGameStarter.AddPlayerLine(
                "ad_zhangsan_after_raided_caravan_option_1",
                "ad_zhangsan_after_raided_caravan_share",
                "close_window",
                "{=str_ad_zhangsan_caravan_raided_optoin_2}",
                null,
                () => {
                    TalkReasonZhangSan = 0;
                    HasConversationCaravan = true;
                },
                100);
        }
        #endregion 对话3

        #endregion 可刷新的对话

        #region 添加对话
        /// <summary>
        /// Registers the three story stages, hides the stock cheat and hire options for him
        /// mid-story, then adds the raid talks.
        /// </summary>
        private void AddZhangSanDialog(CampaignGameStarter campaignGameStarter) {
            AddZhangSanDialog1(campaignGameStarter);
            AddZhangSanDialog2(campaignGameStarter);
            AddZhangSanDialog3(campaignGameStarter);
            // Blocks cheat_choice and main_option_faction_hire only for stages 2 to 5. At stage 1
            // and from stage 6 on, the stock options follow their own conditions.
            BlockSentences(campaignGameStarter, () => {
                if (Hero.OneToOneConversationHero.StringId == "lord_ad_npc_zhangsan"
                        && StoryStageZhangSan > 1 && StoryStageZhangSan < 6) {
                    return false;
                } else {
                    return true;
                }
            }, "cheat_choice", "main_option_faction_hire");

            AddVillageRaidedDialog(campaignGameStarter);
            AddPeasantRaidedDialog(campaignGameStarter);
            AddCaravanRaidedDialog(campaignGameStarter);
        }

        /// <summary>
        /// Joins the conversation partner to the main party and the clan, then locks the story at
        /// stage 6.
        /// </summary>
        public void ZhangSanRecruit3() {
            AddHeroToPartyAction.Apply(Hero.OneToOneConversationHero, MobileParty.MainParty, true);
            AddCompanionAction.Apply(Hero.MainHero.Clan, Hero.OneToOneConversationHero);
            ADInfo.Display("{=str_ad_join_party}", Hero.OneToOneConversationHero.Name.ToString());
            StoryStageZhangSan = 6;
        }

        /// <summary>
        /// Joins him like NPCJoinIn, then records the IsEatDan choice in the stage: 3 if set, 4 if
        /// not. The daily tick reads this to pick the escape text.
        /// </summary>
        public void ZhangSanRecruit2() {
            AddHeroToPartyAction.Apply(Hero.OneToOneConversationHero, MobileParty.MainParty, true);
            AddCompanionAction.Apply(Hero.MainHero.Clan, Hero.OneToOneConversationHero);
            ADInfo.Display("{=str_ad_join_party}", Hero.OneToOneConversationHero.Name.ToString());
            if (IsEatDan) {
                StoryStageZhangSan = 3;
            } else {
                StoryStageZhangSan = 4;
            }
        }

        /// <summary>
        /// Recruit without story effects, used by both heroes' first recruit options; the stage is
        /// left unchanged.
        /// </summary>
        public void NPCJoinIn() {
            AddHeroToPartyAction.Apply(Hero.OneToOneConversationHero, MobileParty.MainParty, true);
            AddCompanionAction.Apply(Hero.MainHero.Clan, Hero.OneToOneConversationHero);
            ADInfo.Display("{=str_ad_join_party}", Hero.OneToOneConversationHero.Name.ToString());
        }
        #endregion 添加对话
        #endregion 张三剧情

        #region 院长剧情
        /// <summary>
        /// Recruitment dialog for lord_ad_npc_yuenv. It hides the stock hire option, paid options
        /// cost 100 gold to move the talk on, and agreeing at the end recruits her through
        /// NPCJoinIn, which makes OnNewCompanionAdded start the yanyang war.
        /// </summary>
        private void AddYuenvDialog(CampaignGameStarter campaignGameStarter) {
            // Unlike the zhangsan block, this one hides main_option_faction_hire for her at every
            // stage.
            BlockSentences(campaignGameStarter,
                () => Hero.OneToOneConversationHero.StringId == "lord_ad_npc_yuenv" ? false : true,
                "main_option_faction_hire");

            // ADDialog wraps the starter. Each Simple line is followed by lines whose input state
            // is its id with _out appended, which is how the chain below links.
            var ad = new ADDialog(campaignGameStarter);

            #region NPC入队对话
            // Entry from the stock wanderer greeting when she is not yet a player companion.
            ad.AddPlayerLine(
                "ad_yuenv_story_recruit_start",
                "wanderer_meet_player_response",
                "ad_yuenv_story_recruit_start_out",
                "{=ad_yuenv_story_recruit_start}",
                () => {
                    if (!Hero.OneToOneConversationHero.IsPlayerCompanion && Hero.OneToOneConversationHero.StringId == "lord_ad_npc_yuenv") return
                             true;
                    else return false;
                }, null, 100, null, null);
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_end", "wanderer_meet_player_response", "{=ad_yuenv_story_recruit_end}",
                () => {
                    if (Hero.OneToOneConversationHero.StringId == "lord_ad_npc_yuenv") return true;
                    else return false;
                }, null);
            // Second entry from the hero menu. It needs her to be a gang-leader hero who is not
            // imprisoned, not in any party and not a companion, so she can be recruited after the
            // first greeting was left.
            ad.AddPlayerLine("ad_yuenv_story_recruit_start_1", "hero_main_options",
                "ad_yuenv_story_recruit_start_out", "{=ad_yuenv_story_recruit_start}",
                () => {
                    if (Hero.OneToOneConversationHero != null && !Hero.OneToOneConversationHero.IsPlayerCompanion && CharacterObject.OneToOneConversationCharacter != null &&
                        CharacterObject.OneToOneConversationCharacter.IsHero && CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.GangLeader &&
                        CharacterObject.OneToOneConversationCharacter.HeroObject.HeroState != Hero.CharacterStates.Prisoner && Hero.OneToOneConversationHero.PartyBelongedTo == null &&
                        Hero.OneToOneConversationHero.StringId == "lord_ad_npc_yuenv")
                        return true;
                    return false;
                }, null, 100, null, null);
            #endregion NPC入队对话


            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_prev", "ad_yuenv_story_recruit_start_out");
            // The gold check is strictly greater than 100 while the cost is exactly 100, so 100
            // gold hides the option and 101 leaves 1. The unconditioned close line below is always
            // offered.
            ad.AddPlayerLine("ad_yuenv_story_recruit_prev_option_1", "ad_yuenv_story_recruit_prev_out", "ad_yuenv_story_recruit_prev_option_1_out",
                "{=ad_yuenv_story_recruit_prev_option_1}",
                () => {
                    if (Hero.MainHero.Gold > 100) return true;
                    else return false;
                },
                () => {
                    Hero.MainHero.ChangeHeroGold(-100);
                    ADInfo.Display("{=adBuyWineForAlianna}", Colors.Green, "");
                }, 100, null, null);
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_prev_option_2", "ad_yuenv_story_recruit_prev_out", "{=ad_yuenv_story_recruit_nomoney}", null, null);


            // Three background questions branch to bg_1, bg_2 and bg_3. Only bg_3 ends the talk;
            // the other two lead back to bg_5.
            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg", "ad_yuenv_story_recruit_prev_option_1_out");
            ad.AddSimplePlayerLine("ad_yuenv_story_recruit_bg_option_1", "ad_yuenv_story_recruit_bg_out");
            ad.AddSimplePlayerLine("ad_yuenv_story_recruit_bg_option_2", "ad_yuenv_story_recruit_bg_out");
            ad.AddSimplePlayerLine("ad_yuenv_story_recruit_bg_option_3", "ad_yuenv_story_recruit_bg_out");
            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_1", "ad_yuenv_story_recruit_bg_option_1_out");
            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_2", "ad_yuenv_story_recruit_bg_option_2_out");
            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_3", "ad_yuenv_story_recruit_bg_option_3_out");
            // The bg_1 path goes straight to bg_5_in, with no further payment.
            ad.AddPlayerLine("ad_yuenv_story_recruit_bg_1_option_1", "ad_yuenv_story_recruit_bg_1_out",
                            "ad_yuenv_story_recruit_bg_5_in", "{=ad_yuenv_story_recruit_bg_1_option}", null, null, 100, null, null);
            // The bg_2 path detours through bg_4, where a second 100-gold payment is needed to
            // continue.
            ad.AddPlayerLine("ad_yuenv_story_recruit_bg_1_option_2", "ad_yuenv_story_recruit_bg_2_out",
                            "ad_yuenv_story_recruit_bg_1_option_2_out", "{=ad_yuenv_story_recruit_bg_1_option}", null, null, 100, null, null);

            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_4", "ad_yuenv_story_recruit_bg_1_option_2_out");
            // The same strict-greater check and 100-gold cost as the first wine purchase; without
            // enough gold only the close line remains.
            ad.AddPlayerLine("ad_yuenv_story_recruit_bg_4_option_1", "ad_yuenv_story_recruit_bg_4_out",
                "ad_yuenv_story_recruit_bg_5_in", "{=ad_yuenv_story_recruit_bg_4_option_1}",
                () => {
                    if (Hero.MainHero.Gold > 100) return true;
                    else return false;
                },
                () => {
                    Hero.MainHero.ChangeHeroGold(-100);
                    ADInfo.Display("{=adBuyWineForAlianna}", Colors.Green, "");
                }, 100, null, null);
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_bg_4_option_2", "ad_yuenv_story_recruit_bg_4_out", "{=ad_yuenv_story_recruit_nomoney}", null, null);
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_bg_3_option_1", "ad_yuenv_story_recruit_bg_3_out", "{=ad_yuenv_story_recruit_close_1}", null, null);

            // Join point of the paid paths; option 1 leads to the recruit offer and option 2 to a
            // closing line.
            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_5", "ad_yuenv_story_recruit_bg_5_in");
            ad.AddSimplePlayerLine("ad_yuenv_story_recruit_bg_5_option_1", "ad_yuenv_story_recruit_bg_5_out");
            ad.AddSimplePlayerLine("ad_yuenv_story_recruit_bg_5_option_2", "ad_yuenv_story_recruit_bg_5_out");

            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_6", "ad_yuenv_story_recruit_bg_5_option_1_out");
            // Agree and refuse both need a free companion slot, while the full line needs the
            // limit reached, so one set or the other is offered.
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_bg_6_option_agree", "ad_yuenv_story_recruit_bg_6_out",
                "{=ad_yuenv_story_recruit_bg_6_option_agree}", () => {
                    if (Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit) return true;
                    else return false;
                }, NPCJoinIn);
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_bg_6_option_refuse", "ad_yuenv_story_recruit_bg_6_out",
                "{=ad_yuenv_story_recruit_bg_6_option_refuse}", () => {
                    if (Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit) return true;
                    else return false;
                }, null);
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_bg_6_option_full", "ad_yuenv_story_recruit_bg_6_out",
                "{=ad_yuenv_story_recruit_bg_6_option_full}", () => {
                    if (Hero.MainHero.Clan.Companions.Count >= Hero.MainHero.Clan.CompanionLimit) return true;
                    else return false;
                }, null);
            // The second bg_5 choice ends the talk without any recruit option.
            ad.AddSimpleNPCLine("ad_yuenv_story_recruit_bg_7", "ad_yuenv_story_recruit_bg_5_option_2_out");
            ad.AddPlayerCloseLine("ad_yuenv_story_recruit_bg_7_option_1", "ad_yuenv_story_recruit_bg_7_out", "{=ad_yuenv_story_recruit_close_1}", null, null);
        }
        #endregion 院长剧情
        #endregion 超长对话
    }
}
