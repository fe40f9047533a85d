/*
 * Lets the player, from the pigeon company menu, pay 100 gold to reach a living hero by name and
 * talk to them without travelling. FindPerson asks for a name. FindConsequence resolves it to one
 * hero, either directly or through a pick list. The player then sits through a three hour wait
 * menu whose tick handler opens the finish menu. StartTalk saves the current player encounter and
 * settlement, raises _isMeeting and starts the meeting; OnConversationEnded restores both and
 * lowers the flag. While _isMeeting is set, the dialogue lines in BlockedSentenceIds are hidden by
 * their wrapped conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.Utils;

namespace ArmsDealer.Behaviors
{
    internal class TalkIgnoreDistanceBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// True only from StartTalk to the end of that conversation, and only for heroes that are
        /// not party-less wanderers. It drives both the sentence blocking and the restore in
        /// OnConversationEnded.
        /// </summary>
        private bool _isMeeting;
        private Hero _meetingHero;
        /// <summary>
        /// Game hours gathered in the wait menu. It is reset to 0 each time a hero is chosen, and
        /// the talk opens once it reaches 3.
        /// </summary>
        private double _waitTime;
        /// <summary>
        /// Encounter and settlement captured in StartTalk and written back when the conversation
        /// ends; null outside a meeting.
        /// </summary>
        private TaleWorlds.CampaignSystem.Encounters.PlayerEncounter _encounter;
        private Settlement _settlement;
        /// <summary>
        /// Sentence ids whose conditions BlockSentences wraps so they fail while a pigeon meeting
        /// runs; ids not present in the conversation manager are skipped.
        /// </summary>
        private static readonly string[] BlockedSentenceIds = new string[]
        {
            "main_option_discussions_1",
            "hero_give_issue",
            "hero_task_given",
            "caravan_create_conversation_1",
            "main_option_discussions_2",
            "clan_member_manage_troops",  //Troops
            "cheat_choice"  //Cheats
        };

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.ConversationEnded.AddNonSerializedListener(this, OnConversationEnded);
        }

        private void OnSessionLaunched(CampaignGameStarter starter)
        {
            // Without the LogicArms singleton no menus are registered, since StartTalk calls
            // LogicArms.Instance.StartMeeting.
            if (LogicArms.Instance == null)
                return;

            var menu = new ADMenu(starter);
            AddConversationMenuOption(menu);
            AddWaitMenu(menu);
            AddFinishTalkMenu(menu);
            BlockConversationSentences(starter);
        }

        private void AddConversationMenuOption(ADMenu menu)
        {
            menu.AddConditionOption("ad_menu_pigeon_company", "send_message",
                new TextObject("{=addMenuSendMail}Talk To Someone").ToString(),
                GameMenuOption.LeaveType.Conversation,
                args =>
                {
                    var disableDetails = new TextObject("{=AD_Disabled}Disabled");
                    // The gate matches the 100 gold taken by the selection steps. With 99 gold the
                    // option stays visible but is disabled with the gold message.
                    var isEnabled = Hero.MainHero.Gold >= 100;
                    if (!isEnabled)
                    {
                        disableDetails = new TextObject("{=AD_InsufficientGold}You don't have enough gold");
                    }
                    return MenuHelper.SetOptionProperties(args, isEnabled, true, disableDetails);
                },
                FindPerson);
            menu.AddResumeOption("ad_menu_pigeon_company", "ad_menu_business_street");
        }

        private void AddWaitMenu(ADMenu menu)
        {
            menu.campaignGameStarter.AddWaitGameMenu("ad_menu_wait_talk",
                new TextObject("{=adMenuTextWaitTalk}Cost 3 hours").ToString(),
                null,
                (args) =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                    // Sets a 3 hour target with zero starting progress; SendLetterCostTime then
                    // drives the real progress from _waitTime.
                    args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(3f, 0f);
                    return true;
                },
                null,
                SendLetterCostTime,
                GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption,
                GameMenu.MenuOverlayType.SettlementWithBoth,
                3f,
                GameMenu.MenuFlags.None
            );
            menu.AddBasicOption("ad_menu_wait_talk", "end_talk",
                new TextObject("{=addMenuStopSendMail}Stop Send Mail").ToString(),
                GameMenuOption.LeaveType.Leave,
                a =>
                {
                    // Leaving goes back to the pigeon company menu; _waitTime keeps its value
                    // until the next hero is chosen and resets it.
                    GameMenu.SwitchToMenu("ad_menu_pigeon_company");
                });
        }

        private void AddFinishTalkMenu(ADMenu menu)
        {
            menu.Add("ad_menu_finish_talk", new TextObject("{=adMenuTextCanStartTalk}The letter has arrived, and a two-way communication channel has been established through the local pigeon company.").ToString());
            menu.AddBasicOption("ad_menu_finish_talk", "continue",
                new TextObject("{=adMenuContinue}Continue").ToString(),
                GameMenuOption.LeaveType.Conversation,
                StartTalk
                );
            menu.AddResumeOption("ad_menu_finish_talk", "ad_menu_pigeon_company");
        }

        private void BlockConversationSentences(CampaignGameStarter starter)
        {
            // The wrapped condition reads the field on every evaluation, so hidden lines show
            // again as soon as _isMeeting is false.
            BlockSentences(starter, () => !_isMeeting, BlockedSentenceIds);
        }

        private void OnConversationEnded(IEnumerable<CharacterObject> conversationCharacters)
        {
            // Runs after every conversation, but only pigeon meetings have state to restore.
            if (_isMeeting)
            {
                _isMeeting = false;
                // Sets Campaign.PlayerEncounter through reflection (AccessTools) to the encounter
                // saved in StartTalk, which may be null if none was active then.
                AccessTools.Property(typeof(Campaign), "PlayerEncounter")
                           .SetValue(Campaign.Current, _encounter);

                _encounter = null;
                // Puts the main party back in the settlement it was in when the meeting began,
                // then clears the saved value.
                Hero.MainHero.PartyBelongedTo.CurrentSettlement = _settlement;
                _settlement = null;
            }
        }

        private void SendLetterCostTime(MenuCallbackArgs args, CampaignTime dt)
        {
            // Example: ticks of 0.5 hours reach 3 after six ticks, progress becomes 3 / 3 = 1 and
            // the finish menu opens. A tick that overshoots still switches, with progress above 1.
            _waitTime += dt.ToHours;
            args.MenuContext.GameMenu.SetProgressOfWaitingInMenu((float)(_waitTime / 3f));
            if (_waitTime >= 3)
            {
                GameMenu.SwitchToMenu("ad_menu_finish_talk");
            }
        }

        private void StartTalk(MenuCallbackArgs args)
        {
            // Switching first makes the pigeon company menu the active menu while the talk runs
            // and after it.
            GameMenu.SwitchToMenu("ad_menu_pigeon_company");
            if (_meetingHero != null)
            {
                var party = _meetingHero.PartyBelongedTo?.Party;
                // A wanderer with no party starts the meeting without saving state or raising
                // _isMeeting. The blocked lines therefore stay available and OnConversationEnded
                // restores nothing.
                if (!_meetingHero.IsWanderer || party != null)
                {
                    _encounter = PlayerEncounter.Current;
                    _settlement = Hero.MainHero.PartyBelongedTo.CurrentSettlement;
                    _isMeeting = true;
                }
                LogicArms.Instance.StartMeeting(_meetingHero);
            }
        }

        private void FindPerson(MenuCallbackArgs args)
        {
            // The entered name goes to FindConsequence; no cancel button is shown.
            InformationManager.ShowTextInquiry(new TextInquiryData(
                new TextObject("{=adInquiryInputPersonName}Please Input Hero Name").ToString(), "",
                true, false,
                new TextObject("{=adConfirm}Confirm").ToString(), "",
                FindConsequence, null));
        }

        /// <summary>
        /// Names are compared in full, ignoring case, so a partial name matches nobody.
        /// </summary>
        private void FindConsequence(string name)
        {
            //  1. FindHeroByName
            var matches = Hero.AllAliveHeroes
                .Where(h => h.Name?.ToString().Equals(name, StringComparison.OrdinalIgnoreCase) == true)
                .Select(h => CreateInquiryElement(h))
                .ToList();

            //  2. Not Find Hero
            if (matches.Count == 0)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strNotFindPerson}Not Find this hero").ToString(), Colors.Red));
                return;
            }

            // 3. Show matching heroes by inquiry list.
            if (matches.Count > 1)
            {
                // With several matches the 100 gold goes to the current settlement's party before
                // the list appears, so the fee is taken even if no hero is picked afterwards.
                GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);
                ShowPersonSelectionInquiry(matches, name);
                return;
            }

            // 4. Handle single match.
            HandleSingleMatch(matches[0], name);
        }

        /// <summary>
        /// The global text variables are set for this hero just before its strings are built,
        /// because the next hero overwrites them. Heroes failing CanTalkTo are listed but disabled,
        /// with the reason text attached.
        /// </summary>
        private InquiryElement CreateInquiryElement(Hero hero)
        {
            var heroKingdom = hero.Clan?.Kingdom?.Name.ToString() ?? "";
            var heroClan = hero.Clan?.Name.ToString() ?? "";

            MBTextManager.SetTextVariable("AD_Find_Person_Kingdom", heroKingdom, false);
            MBTextManager.SetTextVariable("AD_Find_Person_Clan", heroClan, false);
            MBTextManager.SetTextVariable("AD_VALUE", hero.Name.ToString(), false);

            var canTalk = CanTalkTo(hero);
            string reason = canTalk ? "" : new TextObject("{=strCannotTalkToPerson}Can not Talk To Person {AD_VALUE}").ToString();

            return new InquiryElement(
                hero.StringId,
                new TextObject("{=adInquiryFindInfo}From {AD_Find_Person_Kingdom}'s {AD_Find_Person_Clan}").ToString(),
                 new CharacterImageIdentifier(CampaignUIHelper.GetCharacterCode(hero.CharacterObject))
                 ,canTalk,reason);
        }

        private void ShowPersonSelectionInquiry(List<InquiryElement> matches, string name)
        {
            MBTextManager.SetTextVariable("AD_VALUE", name, false);
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    new TextObject("{=adInquiryChooseAPerson}{AD_VALUE}Choose A Person").ToString(), "",
                    matches, true, 1, 1,
                    new TextObject("{=Giblfhdx}DONE").ToString(), "",
                    ConversationConsequence, null)
            );
        }

        private void HandleSingleMatch(InquiryElement match, string name)
        {
            // The identifier is the hero StringId set in CreateInquiryElement. Looking it up again
            // covers a hero who died while the dialog was open.
            _meetingHero = Hero.AllAliveHeroes.FirstOrDefault(h => h.StringId == match.Identifier.ToString());
            // Handle Hero was dead between dialog.
            if (_meetingHero == null)
                return;

            // Handle zhangsan stage;
            if (_meetingHero.StringId == "lord_ad_npc_zhangsan")
            {
                // Null when AdWandererBehavior is not registered; the stage test then fails and
                // the normal check runs.
                short? storyStageZhangSan = Campaign.Current.CampaignBehaviorManager.GetBehavior<AdWandererBehavior>()?.StoryStageZhangSan;
                // Stages 2 to 5 refuse the talk but still take the 100 gold; stage 1 or 6 and
                // above continue normally.
                if (storyStageZhangSan is > 1 and < 6)
                {
                    GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);
                    //  ZhangSan Story Stage: PIGEON_REFUSE
                    ADInfo.Display("{=str_ad_zhangsan_story_refuse_pigeon}Can not Talk To ZhangSan", Colors.Red, _meetingHero.Name.ToString());
                    return;
                }
            }

            if (CanTalkTo(_meetingHero))
            {
                // Gold is taken only when the talk can go ahead. The counter is reset so the 3
                // hour wait starts from zero.
                GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);
                _waitTime = 0;
                GameMenu.SwitchToMenu("ad_menu_wait_talk");
            }
            else
            {
                ADInfo.Display("{=strCannotTalkToPerson}Can not Talk To Person", Colors.Red, _meetingHero.Name.ToString());
            }
        }

        private void ConversationConsequence(List<InquiryElement> selected)
        {
            // Only the first selected element is used. CanTalkTo is not checked again here,
            // because heroes who failed it were disabled in the list.
            if (selected != null && selected.Any())
            {
                // The identifier holds the hero StringId; a hero gone since the list was built
                // leaves _meetingHero null and the menu unchanged.
                var heroId = selected[0].Identifier as string;
                _meetingHero = Hero.AllAliveHeroes.FirstOrDefault(h => h.StringId == heroId);
                if (_meetingHero != null)
                {
                    _waitTime = 0;
                    GameMenu.SwitchToMenu("ad_menu_wait_talk");
                }
            }
        }

        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // Only the chosen hero persists across saves. The meeting flag, saved encounter,
                // settlement and wait time start from their defaults after loading.
                ADDataStore.SyncValue(dataStore, "ArmsDealerTalkHero", ref _meetingHero);
            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new InformationMessage(
                    "Failed to sync talk hero data: " + ex.Message, Colors.Red));
            }
        }

        /// <summary>
        /// Every condition must hold: a living, active hero other than the player, in a party, not
        /// a prisoner and not in a bandit clan. A hero with no clan passes the clan test.
        /// </summary>
        public bool CanTalkTo(Hero hero)
         => hero != null
            && hero != Hero.MainHero
            && hero.IsAlive
            && hero.IsActive
            && hero.PartyBelongedTo != null
            && (hero.Clan == null || !hero.Clan.IsBanditFaction)
            && !hero.IsPrisoner;

        public void BlockSentences(CampaignGameStarter starter, Func<bool> condition, params string[] sentenceIds)
        {
            // Reaches the private _conversationManager and its _sentences list by reflection; a
            // null sentence list leaves every sentence untouched.
            var manager = AccessTools.Field(typeof(CampaignGameStarter), "_conversationManager").GetValue(starter) as ConversationManager;
            var sentences = AccessTools.Field(typeof(ConversationManager), "_sentences").GetValue(manager) as List<ConversationSentence>;

            foreach (var id in sentenceIds)
            {
                var sentence = sentences?.FirstOrDefault(s => s.Id == id);
                if (sentence != null)
                {
                    var orig = sentence.OnCondition;
                    // The original condition is captured so it still runs, but the new check comes
                    // first, so the original is not called while condition() is false. A sentence
                    // with no original condition passes whenever condition() is true. Calling this
                    // twice for the same id stacks the wrappers.
                    sentence.OnCondition = () => condition() && (orig?.Invoke() ?? true);
                }
            }
        }
    }
}
