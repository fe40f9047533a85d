/*
 * Adds two scripted wanderer stories to the campaign. One is a recruit-and-betrayal arc for the
 * hero with id lord_ad_npc_zhangsan, and the other is a pay-for-a-story recruitment for
 * lord_ad_npc_yuenv. When a session launches, it registers dialog lines and wraps the conditions
 * of existing game sentences so that generic wanderer and hire options are hidden for these two
 * heroes. StoryStageZhangSan is the shared state: dialog conditions read it, while dialog
 * consequences and the daily tick advance it through 1, 2, then 3 or 4, then 5 and 6. Adding Yuenv
 * as a companion puts the player at war with the faction whose id is ad_minor_clan_yanyang. Most
 * story fields are carried across saves by SyncData.
 */
using HarmonyLib;
using Helpers;
using SandBox.ViewModelCollection.Nameplate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.Utils;


namespace ArmsDealer.Behaviors;



/// <summary>
/// Campaign behavior whose public fields survive saving only through the keys written in SyncData.
/// A renamed key is not found in existing save data, so the field falls back to its initializer.
/// </summary>
public class AdWandererBehavior : CampaignBehaviorBase
{
    /// <summary>
    /// These ids are matched against StringId with FirstOrDefault, so an id that no game object
    /// carries makes each lookup return null, and the related story branch silently does nothing.
    /// </summary>
    private const string ZhangSanId = "lord_ad_npc_zhangsan";
    private const string YuenvId = "lord_ad_npc_yuenv";
    private const string YanYangFactionId = "ad_minor_clan_yanyang";
    /// <summary>
    /// Upper bound on the gold taken in HandleZhangSanEscape. A player holding less than this loses
    /// everything instead.
    /// </summary>
    private const int GoldLossOnEscape = 10000;
    /// <summary>
    /// Used as the threshold in the buy-wine conditions, as the trailing argument of most dialog
    /// lines and as the amount subtracted from the Yanyang leader's relation. The wine consequences
    /// themselves subtract a literal 100.
    /// </summary>
    private const int GoldCostForYuenv = 100;

    /// <summary>
    /// Stage meanings as the code uses them: 1 means first meeting or first recruitment, 2 means he
    /// left over gambling debts, 3 means he rejoined after the pill, 4 means he rejoined without
    /// it, 5 means he fled with gold, and 6 means he was recruited for good.
    /// </summary>
    public short StoryStageZhangSan = 1;
    /// <summary>
    /// Set to true when the player hands over the pill in dialog 2. ZhangSanRecruit2 reads it to
    /// choose stage 3 or 4, and nothing in this class sets it back to false.
    /// </summary>
    public bool IsEatDan;
    /// <summary>
    /// Picks which post-raid line Zhang San opens a conversation with: 1 for village, 2 for
    /// peasant, 3 for caravan, and 0 for none. This class only resets it to 0, and SyncData does
    /// not write it.
    /// </summary>
    public short TalkReasonZhangSan;
    /// <summary>
    /// Each of these three flags becomes true once the player answers the matching post-raid line
    /// from AddRaidDialog.
    /// </summary>
    public bool HasConversationVillage;
    public bool HasConversationPeasant;
    public bool HasConversationCaravan;

    public override void RegisterEvents()
    {
        // Listeners are non-serialized, so nothing about them is stored in the save; they are
        // attached again whenever RegisterEvents runs.
        CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        CampaignEvents.NewCompanionAdded.AddNonSerializedListener(this, OnNewCompanionAdded);
        CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnAfterDailyTick);
    }

    /// <summary>
    /// The blocking calls need the target game sentences to exist already. Any that are not
    /// registered yet fall back to the delayed retry inside BlockSentences.
    /// </summary>
    private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
    {
        BlockRecruitDialog(campaignGameStarter);
        AddZhangSanDialog(campaignGameStarter);
        AddYuenvDialog(campaignGameStarter);
    }

    /// <summary>
    /// Makes two independent reactions to any hero being added as a companion: a remark from Zhang
    /// San, and a war consequence that applies only to Yuenv.
    /// </summary>
    private void OnNewCompanionAdded(Hero hero)
    {
        var zhangSan = Hero.MainHero.Clan.Companions.FirstOrDefault(h => h.StringId == ZhangSanId);
        // This fires for any female companion, Yuenv included, as long as Zhang San is already in
        // the player clan's companion list.
        if (hero.IsFemale && zhangSan != null)
        {
            ADInfo.Display("{=str_ad_zhangsan_story_add_female}Hulunbei'er · Zhang San: Boss, women are never reliable, especially when they're your teammates. Of course, you're the leader, and you call the shots. I'll keep an eye on her for you.");
        }
        if (hero.StringId != YuenvId) return;
        var yanyangFaction = Campaign.Current.Factions.FirstOrDefault(f => f.StringId == YanYangFactionId);
        // The war and the relation change happen only if the faction exists, is still alive and is
        // not already at war with the player clan.
        if (yanyangFaction == null || yanyangFaction.IsEliminated || yanyangFaction.IsAtWarWith(Clan.PlayerClan)) return;
        DeclareWarAction.ApplyByDefault(yanyangFaction, Clan.PlayerClan);
        // Passes the leader's current relation minus 100. For example, a relation of 20 is passed
        // as 20 - 100 = -80.
        LogicArms.Instance.ArmDealerChangeRelation((int)yanyangFaction.Leader.GetRelationWithPlayer()-GoldCostForYuenv, yanyangFaction.Leader);
    }

    public override void SyncData(IDataStore dataStore)
    {
        // The first exception stops the remaining keys from syncing and is only shown as a
        // message. Fields after the failing key keep whatever values they held in memory.
        try
        {
            // The key strings are the save identity of each field and must stay unchanged for
            // existing saves to load the values.
            ADDataStore.SyncValue(dataStore, "ArmsDealerStoryStageZhangSan", ref StoryStageZhangSan);
            ADDataStore.SyncValue(dataStore, "ArmsDealerIsEatDanZhangSan", ref IsEatDan);
            ADDataStore.SyncValue(dataStore, "ArmsDealerHasConversationVillage", ref HasConversationVillage);
            ADDataStore.SyncValue(dataStore, "ArmsDealerHasConversationPeasant", ref HasConversationPeasant);
            ADDataStore.SyncValue(dataStore, "ArmsDealerHasConversationCaravan", ref HasConversationCaravan);
        }
        catch (Exception ex)
        {
            ADInfo.Display($"Error syncing data: {ex.Message}");
        }
    }

    #region Block Other Wanderer's Dialog

    /// <summary>
    /// Hides the two stock wanderer replies for Zhang San and Yuenv so that their own story lines
    /// under the same token are offered instead.
    /// </summary>
    private void BlockRecruitDialog(CampaignGameStarter campaignGameStarter)
    {
        var wandererIds = new HashSet<string> { ZhangSanId, YuenvId };
        // With no conversation hero, the id is null and Contains returns false, so the stock lines
        // stay visible.
        BlockSentences(campaignGameStarter, () => !wandererIds.Contains(Hero.OneToOneConversationHero?.StringId),
            "wanderer_meet_player_response1", "wanderer_meet_player_response2");
    }

    #endregion

    #region Zhang San Story

    #region Sentence Blocking

    /// <summary>
    /// Replaces each named sentence's condition with the new condition ANDed with the old one,
    /// where a null old condition counts as true. Applying it twice to the same id stacks both
    /// checks. For example, main_option_faction_hire is wrapped here and in AddYuenvDialog, so it
    /// hides for Yuenv always and for Zhang San outside stages 2 to 5.
    /// </summary>
    private void BlockSentences(CampaignGameStarter gameInitializer, Func<bool> condition, params string[] sentenceIds)
    {
        foreach (var sentenceId in sentenceIds)
        {
            var sentence = GetSentence(gameInitializer, sentenceId);
            if (sentence != null)
            {
                // The old delegate is captured before the assignment so the new lambda calls it
                // rather than calling itself recursively.
                var originalCondition = sentence.OnCondition;
                sentence.OnCondition = () => condition() && (originalCondition?.Invoke() ?? true);
            }
            else
            {
                // If the sentence is not registered yet, this retries once, five seconds later, on
                // a campaign tick. If it is still missing then, the block is never applied
                // for that id.
                var retryAt = DateTime.Now.AddSeconds(5);
                var retried = false;
                // The listener belongs to this behavior and stays attached after its single
                // attempt. Each later tick just returns at the first check.
                CampaignEvents.TickEvent.AddNonSerializedListener(this, (float dt) =>
                {
                    if (retried || DateTime.Now < retryAt) return;
                    // The flag is set before the lookup, so a sentence that is still missing is
                    // not searched for again on every tick.
                    retried = true;
                    var delayedSentence = GetSentence(gameInitializer, sentenceId);
                    if (delayedSentence != null)
                    {
                        var originalCondition = delayedSentence.OnCondition;
                        delayedSentence.OnCondition = () => condition() && (originalCondition?.Invoke() ?? true);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Reads the private _conversationManager and _sentences fields through Harmony's AccessTools,
    /// so it depends on those field names in the game assembly. It returns the first sentence whose
    /// Id matches, or null when the list is null or holds no match.
    /// </summary>
    private ConversationSentence GetSentence(CampaignGameStarter gameInitializer, string id)
    {
        var conversationManager = AccessTools.Field(typeof(CampaignGameStarter), "_conversationManager").GetValue(gameInitializer) as ConversationManager;
        var sentences = AccessTools.Field(typeof(ConversationManager), "_sentences").GetValue(conversationManager) as List<ConversationSentence>;
        return sentences?.FirstOrDefault(s => s.Id == id);
    }

    #endregion


    /// <summary>
    /// Acts only while Zhang San is among the player clan's companions and is not a prisoner.
    /// Stages 2, 5 and 6 do nothing here. For example, recruiting him at stage 1 through NPCJoinIn
    /// leaves the stage at 1, so the next daily tick dismisses him.
    /// </summary>
    private void OnAfterDailyTick()
    {
        var zhangSan = Hero.MainHero.Clan.Companions.FirstOrDefault(h => h.StringId == ZhangSanId);
        if (zhangSan == null || zhangSan.IsPrisoner) return;

        switch (StoryStageZhangSan)
        {
            case 1: // Gambling debts
                HandleZhangSanGamblingDebt(zhangSan);
                break;
            case 3: // Took the pill
            case 4: // Did not take the pill
                HandleZhangSanEscape(zhangSan);
                break;
        }
    }

    /// <summary>
    /// Dismisses him, moves him to a random town and moves the stage from 1 to 2, which makes
    /// dialog 2 available when the player finds him. Both inquiry buttons have null actions, so the
    /// popup only informs.
    /// </summary>
    private void HandleZhangSanGamblingDebt(Hero zhangSan)
    {
        RemoveCompanionAction.ApplyByFire(Hero.MainHero.Clan, zhangSan);
        // The predicate limits the random pick to towns, so Zhang San is always placed in a town.
        zhangSan.HeroGoToSettlement(SettlementHelper.FindRandomSettlement(s => s.IsTown));
        this.StoryStageZhangSan += 1;// 1-2
        var text = new TextObject("{=adInquiryTextGamblingDebt}Zhang San said he was going to use the money to pay off his gambling debt and asked you to wait for him here for a while. However, he never came back.").ToString();
        var inq = new InquiryData(
                new TextObject("{=adInquiryGamblingDebt}Pay off gambling debts").ToString(),  text,
                true, true,
                new TextObject("{=adInquiryFuck}Fuck").ToString(),
                new TextObject("{=adInquiryInteresting}That's interesting!").ToString(),
                null, null, "", 0f);
        InformationManager.ShowInquiry(inq, true);
    }

    /// <summary>
    /// Dismisses him again, takes gold and always ends at stage 5, whether the stage was 3 or 4.
    /// Stage 5 unlocks dialog 3.
    /// </summary>
    private void HandleZhangSanEscape(Hero zhangSan)
    {
        RemoveCompanionAction.ApplyByFire(Hero.MainHero.Clan, zhangSan);
        zhangSan.HeroGoToSettlement(SettlementHelper.FindRandomSettlement(s => s.IsTown));
        // The pill outcome is read before the stage is overwritten on the next line; otherwise it
        // would always test against 5.
        var ateDan = this.StoryStageZhangSan == 3;
        this.StoryStageZhangSan = 5;
        // Takes the smaller of current gold and 10000. For example, 25000 gold loses 10000 and
        // leaves 15000, while 4000 gold loses all 4000 and leaves 0.
        var lostGold = Hero.MainHero.Gold < GoldLossOnEscape ? Hero.MainHero.Gold : GoldLossOnEscape;
        Hero.MainHero.Gold -= lostGold;

        // The choice depends on the gold left after the loss. A player holding exactly 10000 also
        // gets the all-money-gone message.
        var display = Hero.MainHero.Gold == 0 
            ? "{=str_ad_zhangsan_story_recruit_lose_all_money}All your money is gone."
            : "{=str_ad_zhangsan_story_recruit_lose_money}You lose {AD_VALUE}{GOLD_ICON}";

        // The amount actually taken is passed as the AD_VALUE text in the message.
        ADInfo.Display(display, $"{lostGold}");

        // Only the stage-3 path mentions the elixir left behind; the gold loss is the same on both
        // paths.
        var text = (ateDan
            ? new TextObject("{=adInquiryTextEscapeEatDan}After receiving your salary as usual, you go to check your storage box and find a large sum of money missing, but there's a Three Corpses Brain Elixir instead. Meanwhile, Zhang San has disappeared once again.").ToString()
            : new TextObject("{=adInquiryTextEscape}After receiving your salary as usual, you go to check your storage box and find a large sum of money is missing. Meanwhile, Zhang San has disappeared once again.").ToString());
        var inq = new InquiryData(
                new TextObject("{=adInquiryEscape}Vanished without a trace").ToString(), text,
                true, true,
                new TextObject("{=adInquiryFuck}Fuck").ToString(),
                new TextObject("{=adInquiryExpected}As expected").ToString(),
                null, null, "", 0f);
        InformationManager.ShowInquiry(inq, true);
    }

    /// <summary>
    /// Registers all of Zhang San's story dialogs, then hides the cheat and hire options for him
    /// outside the active story stages.
    /// </summary>
    private void AddZhangSanDialog(CampaignGameStarter campaignGameStarter)
    {
        AddZhangSanDialog1(campaignGameStarter);
        AddZhangSanDialog2(campaignGameStarter);
        AddZhangSanDialog3(campaignGameStarter);
        AddRaidDialogs(campaignGameStarter);

        // For Zhang San at stage 1 or 6, both options are hidden. Any other hero passes the first
        // test and keeps the original condition.
        BlockSentences(campaignGameStarter, 
            () => Hero.OneToOneConversationHero?.StringId != ZhangSanId || StoryStageZhangSan is > 1 and < 6, // For Zhang San, only available while the story is in progress
            "cheat_choice", "main_option_faction_hire");// Block "I need you to choose a cheat." and hire dialog.
    }

    #region Zhang san Dialog 1
    private void AddZhangSanDialog1(CampaignGameStarter campaignGameStarter)
    {
        // This entry appears only at stage 1 and only while he is not already the player's
        // companion, so the backstory cannot restart after recruitment.
        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_1",
            "wanderer_meet_player_response", "ad_zhangsan_story_recruit_1_option_1",
            "{=ad_prebackstory_in_zhangsan}You look like someone with many stories to tell.",
            () => StoryStageZhangSan == 1 && !Hero.OneToOneConversationHero.IsPlayerCompanion && Hero.OneToOneConversationHero.StringId == ZhangSanId,
            null, GoldCostForYuenv);

        // The goodbye has no stage check, so it is offered for Zhang San at every stage.
        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_-1",
            "wanderer_meet_player_response", "close_window",
            "{=ad_prebackstory_out_zhangsan}I should be going.",
            () => Hero.OneToOneConversationHero.StringId == ZhangSanId,
            null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine(
            "ad_zhangsan_story_recruit_1_reply_1",
            "ad_zhangsan_story_recruit_1_option_1", "ad_zhangsan_story_recruit_1_reply_1",
            "{=ad_backstory_a_zhangsan}I used to be a happy bachelor, loving life, working hard, and treating people sincerely. Everyone in the village spoke highly of me.",
            null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine(
            "ad_zhangsan_story_recruit_1_reply_2",
            "ad_zhangsan_story_recruit_1_reply_1", "ad_zhangsan_story_recruit_1_reply_2",
            "{=ad_backstory_b_zhangsan}Later, I fell in love with the most beautiful woman in the village! To marry her, I worked three jobs, tirelessly saving up a large sum of money, and we got married.",
            null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine(
            "ad_zhangsan_story_recruit_1_reply_3",
            "ad_zhangsan_story_recruit_1_reply_2", "ad_zhangsan_story_recruit_1_reply_3",
            "{=ad_backstory_c_zhangsan}I thought my happy days had arrived, until the third day after our wedding when I came home and found her in bed with the village chief’s son.",
            null, null, GoldCostForYuenv);

        // Both player replies lead to the same token, so the choice changes only the text shown,
        // not the outcome.
        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_2",
            "ad_zhangsan_story_recruit_1_reply_3", "ad_zhangsan_story_recruit_1_option_2",
            "{=ad_response_1_zhangsan}Tell me you left that wretch!",
            null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_3",
            "ad_zhangsan_story_recruit_1_reply_3", "ad_zhangsan_story_recruit_1_option_2",
            "{=ad_response_2_zhangsan}As long as life goes on, a little betrayal is bearable.",
            null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine(
            "ad_zhangsan_story_recruit_1_reply_4",
            "ad_zhangsan_story_recruit_1_option_2", "ad_zhangsan_story_recruit_1_reply_4",
            "{=ad_backstory_d_zhangsan}Later, they went where they deserved to go, and I left for good, ending up here as a mercenary. If you help me clear my gambling debts and bar tab, I’ll join you. My blade is swift, and I’m good at dirty work.",
            null, null, GoldCostForYuenv);

        // NPCJoinIn does not change the stage. The stage-1 daily tick therefore dismisses him the
        // next day, which starts the gambling-debt branch.
        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_4",
            "ad_zhangsan_story_recruit_1_reply_4",
            "close_window",
            "{=ad_backstory_d_zhangsan_option1}My team could use someone like you.",
            () => Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit, // Not full
            () => NPCJoinIn(), GoldCostForYuenv);

        // The accept and refuse lines share the below-limit test, and the full line uses the
        // opposite test, so each visit offers either the pair or the single line. For example,
        // with 5 companions and a limit of 5, only "my team is full" shows.
        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_5",
            "ad_zhangsan_story_recruit_1_reply_4",
            "close_window",
            "{=ad_backstory_d_zhangsan_option2}That won’t do. Goodbye.",
            () => Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit, // Not full
            null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine(
            "ad_zhangsan_story_recruit_1_option_6",
            "ad_zhangsan_story_recruit_1_reply_4",
            "close_window",
            "{=ad_backstory_d_zhangsan_option3}I’m sorry, but my team is full.",
            () => Hero.MainHero.Clan.Companions.Count >= Hero.MainHero.Clan.CompanionLimit, // Full
            null, GoldCostForYuenv);
    }
    #endregion

    #region Zhang san Dialog 2

    private void AddZhangSanDialog2(CampaignGameStarter campaignGameStarter)
    {
        // Available only at stage 2, from the main options in a normal conversation with Zhang San
        // after he has left.
        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2", "hero_main_options", "ad_zhangsan_story_recruit_2put", "{=str_ad_zhangsan_story_recruit_2}Hey, you still recognize me, Zhang San?", () => Hero.OneToOneConversationHero.StringId == ZhangSanId && StoryStageZhangSan == 2, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_2_reply", "ad_zhangsan_story_recruit_2put", "ad_zhangsan_story_recruit_2_replyput", "{=str_ad_zhangsan_story_recruit_2_reply}My lord, how could Zhang San ever fail to recognize you?", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_option_1", "ad_zhangsan_story_recruit_2_replyput", "ad_zhangsan_story_recruit_2put_1", "{=str_ad_zhangsan_story_recruit_2_reply_option_1}Still pretending, huh? Think you can scam my money and run?", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_option_2", "ad_zhangsan_story_recruit_2_replyput", "ad_zhangsan_story_recruit_2put_1", "{=str_ad_zhangsan_story_recruit_2_reply_option_2}Keep acting, you’re making me laugh. I might only break one of your legs today!", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_option_3", "ad_zhangsan_story_recruit_2_replyput", "ad_zhangsan_story_recruit_2put_1", "{=str_ad_zhangsan_story_recruit_2_reply_option_3}Oh?", null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_2_reply_1", "ad_zhangsan_story_recruit_2put_1", "ad_zhangsan_story_recruit_2put_2", "{=str_ad_zhangsan_story_recruit_2_reply_1}My lord, I think there’s been a misunderstanding. That day, I was on my way to repay a debt when a group of Black Flag Restoration Society members ambushed me. It took all my strength to escape.", null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_2_reply_2", "ad_zhangsan_story_recruit_2put_2", "ad_zhangsan_story_recruit_2put_3", "{=str_ad_zhangsan_story_recruit_2_reply_2}After escaping, I felt I had betrayed your trust and was too ashamed to face you or return to the team. The Black Flag members are still hunting me, so I’ve been hiding here.", null, null, GoldCostForYuenv);

        // Offering the pill sets IsEatDan. Taking the antidote path later does not clear it, so
        // that path still ends at stage 3.
        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_2_option_1", "ad_zhangsan_story_recruit_2put_3", "ad_zhangsan_story_recruit_2put_4", "{=str_ad_zhangsan_story_recruit_2_reply_2_option_1}I believe you! Here, take this Three Corpse Brain Pill. Swallow it, and we’ll be brothers again.", null, () => { IsEatDan = true; ADInfo.Display("{=str_ad_zhangsan_eat_dan}Zhang San has taken the Three Corpse Brain Pill"); }, GoldCostForYuenv);

        // This branch leaves IsEatDan unchanged. When it is still false, the recruitment at the
        // end sets stage 4.
        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_2_option_2", "ad_zhangsan_story_recruit_2put_3", "ad_zhangsan_story_recruit_2put_5", "{=str_ad_zhangsan_story_recruit_2_reply_2_option_2}Brother, I misunderstood you. You must have suffered greatly while hiding all this time.", null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_2_reply_3", "ad_zhangsan_story_recruit_2put_4", "ad_zhangsan_story_recruit_2put_6", "{=str_ad_zhangsan_story_recruit_2_reply_3}I don’t blame you for doubting me, my lord. I’m a rough man, frustrated but unsure how to explain myself. (Zhang San takes the Three Corpse Brain Pill and swallows it.)", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_3_option_1", "ad_zhangsan_story_recruit_2put_6", "ad_zhangsan_story_recruit_2put_7", "{=str_ad_zhangsan_story_recruit_2_reply_3_option_1}No need for this. I was only testing you. Here’s the antidote—take it quickly.", null, null, GoldCostForYuenv);

        // Recruits from the pill branch right away, without the antidote exchange.
        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_3_option_2", "ad_zhangsan_story_recruit_2put_6", "close_window", "{=str_ad_zhangsan_story_recruit_2_reply_3_option_2}You’ve suffered enough, brother. Rejoin the team at once!", null, ZhangSanRecruit2, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_2_reply_4", "ad_zhangsan_story_recruit_2put_7", "ad_zhangsan_story_recruit_2put_8", "{=str_ad_zhangsan_story_recruit_2_reply_4}You doubted me, my lord, but how could I not trust you? I won’t need the antidote. I only ask that you never doubt me again!", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_4_option_1", "ad_zhangsan_story_recruit_2put_8", "close_window", "{=str_ad_zhangsan_story_recruit_2_reply_4_option_1}Very well. From now on, we’ll trust each other completely, with no more suspicions.", null, ZhangSanRecruit2, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_2_reply_5", "ad_zhangsan_story_recruit_2put_5", "ad_zhangsan_story_recruit_2put_9", "{=str_ad_zhangsan_story_recruit_2_reply_5}I’m ashamed, my lord, for failing your trust. From this day forward, I’ll serve you with unwavering loyalty, even at the cost of my life!", null, null, GoldCostForYuenv);

        // Ends the no-pill branch. ZhangSanRecruit2 then picks stage 3 or 4 from IsEatDan.
        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_2_reply_5_option_1", "ad_zhangsan_story_recruit_2put_9", "close_window", "{=str_ad_zhangsan_story_recruit_2_reply_5_option_1}You’ve suffered enough, brother. Rejoin the team at once!", null, ZhangSanRecruit2, GoldCostForYuenv);

    }
    #endregion

    #region Zhang san Dialog 3

    private void AddZhangSanDialog3(CampaignGameStarter campaignGameStarter)
    {
        // Available only at stage 5, after he has fled with the gold.
        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_3", "hero_main_options", "ad_zhangsan_story_recruit_3put", "{=str_ad_zhangsan_story_recruit_3}I’ve scoured all of Calradia and finally caught you, you swindler!", () => Hero.OneToOneConversationHero.StringId == ZhangSanId && StoryStageZhangSan == 5, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_3_reply", "ad_zhangsan_story_recruit_3put", "ad_zhangsan_story_recruit_3_replyput", "{=str_ad_zhangsan_story_recruit_3_reply}My lord, I was merely helping you gain a deeper understanding of Calradia’s underbelly. I used your money to support the women in Calradia’s taverns. If this had been a real scam, you’d have lost more than just coin.", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_3_reply_option_1", "ad_zhangsan_story_recruit_3_replyput", "ad_zhangsan_story_recruit_3put_1", "{=str_ad_zhangsan_story_recruit_3_reply_option_1}So I’m supposed to thank you for that, you bastard?", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_3_reply_option_2", "ad_zhangsan_story_recruit_3_replyput", "ad_zhangsan_story_recruit_3put_1", "{=str_ad_zhangsan_story_recruit_3_reply_option_2}You know, you’re not entirely wrong!", null, null, GoldCostForYuenv);

        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_3_reply_1", "ad_zhangsan_story_recruit_3put_1", "ad_zhangsan_story_recruit_3put_2", "{=str_ad_zhangsan_story_recruit_3_reply_1}By now, my lord must know my talents. I only wanted to see if you were worth following. Now, I have one question: how do you plan to deal with me?", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_3_reply_1_option_1", "ad_zhangsan_story_recruit_3put_2", "ad_zhangsan_story_recruit_3put_3", "{=str_ad_zhangsan_story_recruit_3_reply_1_option_1}Pay me back, then get lost!", null, null, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_3_reply_1_option_2", "ad_zhangsan_story_recruit_3put_2", "ad_zhangsan_story_recruit_3put_4", "{=str_ad_zhangsan_story_recruit_3_reply_1_option_2}My team could use someone like you!", null, null, GoldCostForYuenv);

        // The recruitment is the consequence of this NPC line, so the "pay me back" path also ends
        // with him recruited and stage 6.
        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_3_reply_2", "ad_zhangsan_story_recruit_3put_3", "ad_zhangsan_story_recruit_3put_5", "{=str_ad_zhangsan_story_recruit_3_reply_2}Repaying you is out of the question. I can only offer myself to you, my lord, and follow you for food and drink. Of course, you’ll still need to pay my wages.", null, ZhangSanRecruit3, GoldCostForYuenv);

        campaignGameStarter.AddPlayerLine("ad_zhangsan_story_recruit_3_reply_2_option_1", "ad_zhangsan_story_recruit_3put_5", "close_window", "{=str_ad_zhangsan_story_recruit_3_reply_2_option_1}Holy crap, I’m shocked (╯°Д°)╯, I’m freaking out!!!", null, null, GoldCostForYuenv);

        // The other branch recruits him the same way, so every route through dialog 3 reaches
        // stage 6.
        campaignGameStarter.AddDialogLine("ad_zhangsan_story_recruit_3_reply_3", "ad_zhangsan_story_recruit_3put_4", "close_window", "{=str_ad_zhangsan_story_recruit_3_reply_3}Excellent. From now on, I’ll follow you for food and drink.", null, ZhangSanRecruit3, GoldCostForYuenv);
    }
    #endregion

    #region After Raided
    /// <summary>
    /// Registers one opener and two answers for each raid type. The number passed with each type is
    /// the TalkReasonZhangSan value that enables its opener.
    /// </summary>
    private void AddRaidDialogs(CampaignGameStarter campaignGameStarter)
    {
        AddRaidDialog(campaignGameStarter, "village", 1,
            dialogText: "{=str_ad_zhangsan_village_raided}Boss, this job’s a thrill! We never dared raid villages before. What about the women in the village? You set the rules!",
            option1Text: "{=str_ad_zhangsan_village_raided_optoin_1}Do whatever you think is best!",
            option2Text: "{=str_ad_zhangsan_village_raided_optoin_2}Even thieves have principles—take the goods, but leave the women!",
            onConsequence: () => HasConversationVillage = true);

        AddRaidDialog(campaignGameStarter, "peasant", 2,
            dialogText: "{=str_ad_zhangsan_peasant_raided}Boss, back when I was a steppe bandit, I rarely robbed peasants. Our crew’s standards are a bit too low, don’t you think? Besides, there’s hardly any coin to be had here!",
            option1Text: "{=str_ad_zhangsan_peasant_raided_optoin_1}Every little bit counts—how else are we going to pay your wages?",
            option2Text: "{=str_ad_zhangsan_peasant_raided_optoin_2}Alright, we’ll stop raiding them, as you say!",
            onConsequence: () => HasConversationPeasant = true);
            
        AddRaidDialog(campaignGameStarter, "caravan", 3,
            dialogText: "{=str_ad_zhangsan_caravan_raided}Boss, robbing caravans? That’s my old trade, I’m an expert! Our crew’s clearly green at this. These sly merchants are the trickiest—they hide their coin in their shoe soles. Good thing I had the lads check every sole just now!",
            option1Text: "{=str_ad_zhangsan_caravan_raided_optoin_1}Well done! Teach them a thing or two next time!",
            option2Text: "{=str_ad_zhangsan_caravan_raided_optoin_2}We’re just doing this for a quick score—don’t get carried away!",
            onConsequence: () => HasConversationCaravan = true);
    }

    /// <summary>
    /// Builds one post-raid exchange. The NPC opener sits on the "start" token, so it can open any
    /// conversation with Zhang San while TalkReasonZhangSan equals talkReason.
    /// </summary>
    private void AddRaidDialog(
    CampaignGameStarter campaignGameStarter,
    string type,
    short talkReason,
    string dialogText,
    string option1Text,
    string option2Text,
    Action onConsequence)
    {
        // The trailing 120 is higher than the 100 used by the other lines here, so this opener is
        // tried ahead of them on the shared start token.
        campaignGameStarter.AddDialogLine(
            $"ad_zhangsan_after_raided_{type}",
            "start",
            $"ad_zhangsan_after_raided_{type}_share",
            dialogText,
            () => TalkReasonZhangSan == talkReason && Hero.OneToOneConversationHero?.StringId == ZhangSanId,
            null, 120);

        // Both answers get the same id and the same consequence; only their text differs.
        foreach (var option in new[] { option1Text, option2Text })
        {
            campaignGameStarter.AddPlayerLine(
                $"ad_zhangsan_after_raided_{type}_option",
                $"ad_zhangsan_after_raided_{type}_share",
                "close_window",
                option,
                null,
                () =>
                {
                    // The reason is cleared before the consequence runs, so the same opener does
                    // not fire again in the next conversation.
                    TalkReasonZhangSan = 0;
                    onConsequence();
                }, GoldCostForYuenv);
        }
    }

    #endregion
    #endregion

    #region Yuenv Story

    private void AddYuenvDialog(CampaignGameStarter campaignGameStarter)
    {
        // Hides the stock hire option for Yuenv only; other heroes keep their original condition.
        BlockSentences(campaignGameStarter,
            () => Hero.OneToOneConversationHero?.StringId != YuenvId, // The requirements must be from yuenv
           "main_option_faction_hire"); // Block hire dialog.

        // Each simple line's id is reused as the input token of the next step below. The chain
        // depends on those strings matching exactly.
        var helper = new ADDialog(campaignGameStarter);

        // First-meeting entry, offered only while she is not yet a companion.
        helper.AddPlayerLine(
            "ad_yuenv_story_recruit_start",
            "wanderer_meet_player_response", "ad_yuenv_story_recruit_start",
            "{=ad_yuenv_story_recruit_start}I want to hear your story.",
            () => !Hero.OneToOneConversationHero.IsPlayerCompanion && Hero.OneToOneConversationHero.StringId == YuenvId,
            null, GoldCostForYuenv);

        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_end",
            "wanderer_meet_player_response",
            "{=ad_yuenv_story_recruit_end}I should be going",
            () => Hero.OneToOneConversationHero.StringId == YuenvId);

        // A second entry from the main options, so a later, ordinary conversation can still start
        // the story. It requires her to be a wanderer hero who is not a fugitive and belongs to no
        // party.
        helper.AddPlayerLine(
            "ad_yuenv_story_recruit_start_1",
            "hero_main_options", "ad_yuenv_story_recruit_start",
            "{=ad_yuenv_story_recruit_start}I want to hear your story.",
            () => Hero.OneToOneConversationHero != null && !Hero.OneToOneConversationHero.IsPlayerCompanion &&
                    CharacterObject.OneToOneConversationCharacter is { IsHero: true, Occupation: Occupation.Wanderer } &&
                    Hero.OneToOneConversationHero.HeroState != Hero.CharacterStates.Fugitive &&
                    Hero.OneToOneConversationHero.PartyBelongedTo == null &&
                    Hero.OneToOneConversationHero.StringId == YuenvId,
            null, GoldCostForYuenv);

        // Every path to recruiting her goes through the wine purchase that follows.
        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_prev",
            "ad_yuenv_story_recruit_start",
            "{=ad_yuenv_story_recruit_prev}I’m a person without a story, but I’m great at telling stories. Want to hear one? Only if you buy me a glass of wine first.");

        // The test is strictly greater than 100, so a player holding exactly 100 gold cannot buy.
        // The consequence subtracts a literal 100 rather than the constant.
        helper.AddPlayerLine(
            "ad_yuenv_story_recruit_prev_option_1",
            "ad_yuenv_story_recruit_prev", "ad_yuenv_story_recruit_prev_option_1",
            "{=ad_yuenv_story_recruit_prev_option_1}Buy her a glass of wine",
            () => Hero.MainHero.Gold > GoldCostForYuenv,
            () =>
            {
                Hero.MainHero.ChangeHeroGold(-100);
                ADInfo.Display("{=adBuyWineForAlianna}You spent 100{GOLD_ICON} to buy a glass of wine for Alianna", Colors.Green);
            },
            GoldCostForYuenv);

        // No condition is given, so this exit is offered alongside the buy option even when the
        // player can afford the wine.
        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_prev_option_2",
            "ad_yuenv_story_recruit_prev",
            "{=ad_yuenv_story_recruit_nomoney}Sorry, I’m out of money");

        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg",
            "ad_yuenv_story_recruit_prev_option_1",
            "{=ad_yuenv_story_recruit_bg}Alright, here’s the story. You might’ve heard of the Yanyang Church. Their scripture, the Yanyang Sutra, has a saying: 'Radiant Great Sun, shine upon my body. Banish the darkness, forever guard the blazing sun.' But then, a girl rewrote it: 'Goddess of the Night, grant me fine wine. Silver moon rises, equal to the sun.'");

        // Each of the three answers leads to the NPC line with the matching suffix: 1 goes to
        // bg_1, 2 goes to bg_2 and 3 goes to bg_3.
        helper.AddSimplePlayerLine(
            "ad_yuenv_story_recruit_bg_option_1",
            "ad_yuenv_story_recruit_bg",
            "{=ad_yuenv_story_recruit_bg_option_1}Well rewritten");

        helper.AddSimplePlayerLine(
            "ad_yuenv_story_recruit_bg_option_2",
            "ad_yuenv_story_recruit_bg",
            "{=ad_yuenv_story_recruit_bg_option_2}Not a great rewrite");

        // This answer ends the story at bg_3 with only a closing line, so she cannot be recruited
        // on this path.
        helper.AddSimplePlayerLine(
            "ad_yuenv_story_recruit_bg_option_3",
            "ad_yuenv_story_recruit_bg",
            "{=ad_yuenv_story_recruit_bg_option_3}I’m a Yanyang believer, and I feel offended");

        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_1",
            "ad_yuenv_story_recruit_bg_option_1",
            "{=ad_yuenv_story_recruit_bg_1}I think so too, but the Yanyang Church didn’t agree, because that girl was their saintess.");

        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_2",
            "ad_yuenv_story_recruit_bg_option_2",
            "{=ad_yuenv_story_recruit_bg_2}Maybe, but I think the silver moon pairs better with the wine in my hand. Still, the Yanyang Church felt offended, because that girl was their saintess.");

        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_3",
            "ad_yuenv_story_recruit_bg_option_3",
            "{=ad_yuenv_story_recruit_bg_3}No, you’re not, or I’d be facing a scythe instead of wine. But now Alianna doesn’t feel like telling stories anymore. Goodbye!");

        // After bg_1, "And then?" jumps straight to bg_5, so this branch costs only one glass of
        // wine.
        helper.AddPlayerLine(
            "ad_yuenv_story_recruit_bg_1_option_1",
            "ad_yuenv_story_recruit_bg_1", "ad_yuenv_story_recruit_bg_5",
            "{=ad_yuenv_story_recruit_bg_1_option}And then?",
            null, null, GoldCostForYuenv);

        // After bg_2, "And then?" passes through bg_4, which asks for a second glass before bg_5.
        helper.AddPlayerLine(
            "ad_yuenv_story_recruit_bg_1_option_2",
            "ad_yuenv_story_recruit_bg_2", "ad_yuenv_story_recruit_bg_1_option_2",
            "{=ad_yuenv_story_recruit_bg_1_option}And then?",
            null, null, GoldCostForYuenv);

        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_4",
            "ad_yuenv_story_recruit_bg_1_option_2",
            "{=ad_yuenv_story_recruit_bg_4}Then Alianna’s feeling a bit upset today and needs another glass of wine, or she’ll only tell you half the story.");

        // Same strict greater-than-100 test and literal 100 charge as the first glass.
        helper.AddPlayerLine(
            "ad_yuenv_story_recruit_bg_4_option_1",
            "ad_yuenv_story_recruit_bg_4", "ad_yuenv_story_recruit_bg_5",
            "{=ad_yuenv_story_recruit_bg_4_option_1}Buy her another glass of wine",
            () => Hero.MainHero.Gold > GoldCostForYuenv,
            () =>
            {
                Hero.MainHero.ChangeHeroGold(-100);
                ADInfo.Display("{=adBuyWineForAlianna}You spent 100{GOLD_ICON} to buy a glass of wine for Alianna", Colors.Green);
            }, GoldCostForYuenv);

        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_bg_4_option_2",
            "ad_yuenv_story_recruit_bg_4",
            "{=ad_yuenv_story_recruit_nomoney}Sorry, I’m out of money");

        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_bg_3_option_1",
            "ad_yuenv_story_recruit_bg_3",
            "{=ad_yuenv_story_recruit_close_1}Alright...");

        // The guess that follows decides the outcome: answer 1 leads to the recruitment offer, and
        // answer 2 ends the talk.
        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_5",
            "ad_yuenv_story_recruit_bg_5",
            "{=ad_yuenv_story_recruit_bg_5}Later, the Yanyang Saintess was sentenced by the church to return to the embrace of the gods, but a group of loyal Sun Chasers helped her escape and revered her as the Daughter of the Moon. She didn’t want to bear such a burden, so she disbanded the Sun Chasers. Guess where she is now?");

        helper.AddSimplePlayerLine(
            "ad_yuenv_story_recruit_bg_5_option_1",
            "ad_yuenv_story_recruit_bg_5",
            "{=ad_yuenv_story_recruit_bg_5_option_1}She’s here, hustling for wine");

        helper.AddSimplePlayerLine(
            "ad_yuenv_story_recruit_bg_5_option_2",
            "ad_yuenv_story_recruit_bg_5",
            "{=ad_yuenv_story_recruit_bg_5_option_2}In the embrace of the gods");

        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_6",
            "ad_yuenv_story_recruit_bg_5_option_1",
            "{=ad_yuenv_story_recruit_bg_6}I wouldn’t call it hustling for wine—at least it’s a good story. Alianna’s feeling a bit happy today. Maybe your team could use someone to manage the wine? As long as you’re not afraid of the Yanyang Church hunting you down.");

        // OnNewCompanionAdded handles the war with the Yanyang faction when a companion with her
        // id is added.
        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_bg_6_option_agree",
            "ad_yuenv_story_recruit_bg_6",
            "{=ad_yuenv_story_recruit_bg_6_option_agree}Great. From now on, you’re in charge of the team’s wine",
            () => Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit,
            NPCJoinIn);

        // The refuse line shares the below-limit test with the accept line, and the full line
        // takes the opposite case.
        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_bg_6_option_refuse",
            "ad_yuenv_story_recruit_bg_6",
            "{=ad_yuenv_story_recruit_bg_6_option_refuse}I don’t want to stir up trouble",
            () => Hero.MainHero.Clan.Companions.Count < Hero.MainHero.Clan.CompanionLimit);

        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_bg_6_option_full",
            "ad_yuenv_story_recruit_bg_6",
            "{=ad_yuenv_story_recruit_bg_6_option_full}Sorry, my team is full",
            () => Hero.MainHero.Clan.Companions.Count >= Hero.MainHero.Clan.CompanionLimit);

        // The wrong guess ends at a closing line, with no way to recruit her on this path.
        helper.AddSimpleNPCLine(
            "ad_yuenv_story_recruit_bg_7",
            "ad_yuenv_story_recruit_bg_5_option_2",
            "{=ad_yuenv_story_recruit_bg_7}I like that ending, but sadly, you guessed wrong. Alianna’s not happy, Alianna’s going to sleep. Goodbye!");

        helper.AddPlayerCloseLine(
            "ad_yuenv_story_recruit_bg_7_option_1",
            "ad_yuenv_story_recruit_bg_7",
            "{=ad_yuenv_story_recruit_close_1}Alright...");
    }
    #endregion

    #region Common


    /// <summary>
    /// Stage 6 is final, since OnAfterDailyTick has no case for it, so after this he stays a
    /// companion.
    /// </summary>
    private void ZhangSanRecruit3()
    {
        AddHeroToPartyAction.Apply(Hero.OneToOneConversationHero, MobileParty.MainParty, true);
        AddCompanionAction.Apply(Hero.MainHero.Clan, Hero.OneToOneConversationHero);
        ADInfo.Display("{=str_ad_join_party}{AD_VALUE} joined the party",$"{Hero.OneToOneConversationHero.Name}");
        this.StoryStageZhangSan = 6;
    }

    /// <summary>
    /// Moves the stage from 2 to 3 or 4, and OnAfterDailyTick then makes him flee with gold on the
    /// next daily tick.
    /// </summary>
    private void ZhangSanRecruit2()
    {
        AddHeroToPartyAction.Apply(Hero.OneToOneConversationHero, MobileParty.MainParty, true);
        AddCompanionAction.Apply(Hero.MainHero.Clan, Hero.OneToOneConversationHero);
        ADInfo.Display("{=str_ad_join_party}{AD_VALUE} joined the party", $"{Hero.OneToOneConversationHero.Name}");
        this.StoryStageZhangSan = (short)(IsEatDan ? 3 : 4);
    }

    /// <summary>
    /// Adds the conversation hero to the main party and the clan's companions without touching
    /// StoryStageZhangSan. It is used for Zhang San's first recruitment and for Yuenv.
    /// </summary>
    private void NPCJoinIn()
    {
        AddHeroToPartyAction.Apply(Hero.OneToOneConversationHero, MobileParty.MainParty, true);
        AddCompanionAction.Apply(Hero.MainHero.Clan, Hero.OneToOneConversationHero);
        ADInfo.Display("{=str_ad_join_party}{AD_VALUE} joined the party", $"{Hero.OneToOneConversationHero.Name}");
    }
    #endregion
}
