/*
 * Lets the player, from a pigeon company settlement menu, pay 100 gold to find a hero by exact
 * name and talk with them. FindPerson opens a name prompt. FindConsequence matches heroes, charges
 * the fee, and then either offers a choice or goes straight to a three-hour wait menu, whose tick,
 * SendLetterCostTime, opens the finish menu when the time is up. StartTalk saves the current
 * encounter and settlement and sets _isMeeting before LogicArms starts the meeting.
 * OnConversationEnded puts both back and clears the flag. While _isMeeting is set, the listed
 * dialogue lines are hidden by wrapping their conditions.
 */
using HarmonyLib;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.ObjectSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;
using TaleWorlds.Core;
using TaleWorlds.Library;
using ArmsDealer.Utils;

namespace ArmsDealer
{
    class TalkIgnoreDistance : CampaignBehaviorBase
    {
        /// <summary>
        /// True only between StartTalk saving state and OnConversationEnded restoring it; while it
        /// is true, the wrapped sentence conditions return false.
        /// </summary>
        private bool _isMeeting = false;
        /// <summary>
        /// Hero found by name search or chosen from the selection list; it is persisted in SyncData
        /// and passed to StartMeeting.
        /// </summary>
        private Hero _meetingHero = null;
        /// <summary>
        /// Game hours accumulated by the wait menu tick; it is reset to 0 before each wait starts,
        /// never when the wait is stopped.
        /// </summary>
        private double _waitTime = 0.0;
        /// <summary>
        /// Encounter and settlement in effect before the meeting, held until the conversation ends
        /// so they can be put back.
        /// </summary>
        private PlayerEncounter _encounter = null;
        private Settlement _settlement = null;
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.ConversationEnded.AddNonSerializedListener(this, this.OnConversationEnded);
        }
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            if (LogicArms.instance != null)
            {
                ADMenu menus = new ADMenu(campaignGameStarter);
                //增加至筹码街菜单
                menus.AddConditionOption("ad_menu_pigeon_company", "send_message", "{=addMenuSendMail}Talk To Someone", GameMenuOption.LeaveType.Conversation, delegate (MenuCallbackArgs args)
                {
                    TextObject disabledReason = new TextObject("禁用", null);
                    bool disable = true;
                    // Gold below 100, the fee FindConsequence charges, flips the flag passed to
                    // MenuHelper and swaps in the shortage reason.
                    if (Hero.MainHero.Gold < 100)
                    {
                        disabledReason = new TextObject("您的金钱不够", null);
                        disable = false;
                    }
                    bool canBeVisit = true;
                    return MenuHelper.SetOptionProperties(args, disable, canBeVisit, disabledReason);
                }, FindPerson);
                menus.AddResumeOption("ad_menu_pigeon_company", "ad_menu_business_street");

                //等待发送信件和时间
                menus.campaignGameStarter.AddWaitGameMenu("ad_menu_wait_talk", "{=adMenuTextWaitTalk}Cost 3 hours", null, delegate (MenuCallbackArgs args)
                {
                    //不同于GameMenu.AddWaitGameMenu中的默认条件，这里允许快速跳过时间
                    args.MenuContext.GameMenu.AllowWaitingAutomatically();
                    return true;
                }, null, SendLetterCostTime, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.SettlementWithBoth, 3f, GameMenu.MenuFlags.None, null);
                menus.AddBasicOption("ad_menu_wait_talk", "end_talk", "{=addMenuStopSendMail}Stop Send Mail", GameMenuOption.LeaveType.Leave,
                    delegate (MenuCallbackArgs args)
                {
                    // Stopping returns to the company menu; the partial _waitTime stays until the
                    // next search resets it.
                    GameMenu.SwitchToMenu("ad_menu_pigeon_company");
                });
                    
                //可以开始交谈的菜单
                menus.Add("ad_menu_finish_talk","{=adMenuTextCanStartTalk}");
                menus.AddBasicOption("ad_menu_finish_talk","continue", "{=adMenuContinue}", GameMenuOption.LeaveType.Conversation, StartTalk);
                menus.AddResumeOption("ad_menu_finish_talk", "ad_menu_pigeon_company");

                //聊天期间，阻止所有对话
                BlockSentences(campaignGameStarter, () => !_isMeeting, new string[]{
                    "main_option_discussions_1",
                    "hero_give_issue",
                    "hero_task_given",
                    "caravan_create_conversation_1",
                    "main_option_discussions_2",
                    "clan_member_manage_troops",
                    //作弊储存语句
                    "cheat_choice",
                });
            }
        }
        private void OnConversationEnded(CharacterObject obj)
        {
            if(_isMeeting)
            {
                _isMeeting = false;
                // The encounter is written back through reflection on the PlayerEncounter
                // property; it and the settlement are restored before PlayerEncounter.Finish runs,
                // so Finish acts on the pre-meeting encounter.
                HarmonyLib.AccessTools.Property(typeof(Campaign), "PlayerEncounter").SetValue(Campaign.Current, _encounter);
                _encounter = null;
                Hero.MainHero.PartyBelongedTo.CurrentSettlement = _settlement;
                _settlement = null;
                PlayerEncounter.Finish(false);
            }
        }
        /// <summary>
        /// Tick of the wait menu registered with 3 target hours. For example, ticks of 0.5 h give
        /// progress 0.17, 0.33 and so on, and on the sixth tick _waitTime reaches 3.0, progress is
        /// 1.0 and the finish menu opens.
        /// </summary>
        private void SendLetterCostTime(MenuCallbackArgs args, TaleWorlds.CampaignSystem.CampaignTime dt)
        {
            this._waitTime += dt.ToHours;
            args.MenuContext.GameMenu.SetProgressOfWaitingInMenu((float)(this._waitTime / 3.0));
            if (this._waitTime >= 3.0)
            {
                GameMenu.SwitchToMenu("ad_menu_finish_talk");
            }
        }
        private void StartTalk(MenuCallbackArgs args)
        {
            // The menu is switched first, so the finish menu is left whether or not a hero is set.
            GameMenu.SwitchToMenu("ad_menu_pigeon_company");
            if (_meetingHero != null)
            {
                PartyBase party = _meetingHero.PartyBelongedTo?.Party;
                Hero main = Hero.MainHero;
                // State is saved only for a non-wanderer or for a wanderer in a party; a partyless
                // wanderer leaves _isMeeting false, so OnConversationEnded restores nothing.
                if (!_meetingHero.IsWanderer || party != null)
                {
                    _encounter = PlayerEncounter.Current;
                    _settlement = main.PartyBelongedTo.CurrentSettlement;
                    _isMeeting = true;
                }
            }
            LogicArms.instance.StartMeeting(_meetingHero);
        }
        private void FindPerson(MenuCallbackArgs args)
        {
            TextInquiryData data = new TextInquiryData(
                    new TextObject("{=adInquiryInputPersonName}Please Input Person Name", null).ToString(),
                    "", true, false,
                    new TextObject("{=adConfirm}Confirm", null).ToString(), 
                    "", FindConsequence, null, false, null, "", "");
            InformationManager.ShowTextInquiry(data, false);
        }
        private void FindConsequence(string name)
        {
            List<InquiryElement> listElement = new List<InquiryElement>();
            // The match is exact and case-sensitive on the displayed name; every match becomes an
            // entry, and _meetingHero ends as the last match.
            foreach (Hero hero in Hero.All)
            {
                if(hero.Name != null && hero.Name.ToString().Equals(name))
                {
                    _meetingHero = hero;
                    string kingdoms = hero.Clan == null || hero.Clan.Kingdom == null ? "" : hero.Clan.Kingdom.Name.ToString();
                    // Set before this hero's entry text is rendered, so each entry shows its own
                    // kingdom and clan; the list title later sees only the last hero's name in
                    // AD_VALUE.
                    MBTextManager.SetTextVariable("AD_Find_Person_Kingdom", kingdoms, false);
                    MBTextManager.SetTextVariable("AD_Find_Person_Clan", hero.Clan == null ? "" : hero.Clan.Name.ToString(), false);
                    MBTextManager.SetTextVariable("AD_VALUE", hero.Name.ToString(), false);
                    // StringId is the identifier ConversationConsenquence uses to find the hero
                    // again; heroes failing CanTalkTo appear disabled with a reason.
                    listElement.Add(new InquiryElement(hero.StringId, new TextObject("{=adInquiryFindInfo}{AD_Find_Person_Kingdom} {AD_Find_Person_Clan}", null).ToString(), new ImageIdentifier(CharacterCode.CreateFrom(hero.CharacterObject)),
                        CanTalkTo(hero), CanTalkTo(hero) ? "" : new TextObject("{=strCannotTalkToPerson}Can not Talk To Person {AD_VALUE}", null).ToString()));
                }
            }
            if(listElement.Count > 1)
            {
                // With several matches, the 100 gold fee goes to the current settlement before the
                // player chooses.
                GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);
                InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=adInquiryChooseAPerson}{AD_VALUE}Choose A Person", null).ToString(), "", listElement, true, 1,
                    new TextObject("{=Giblfhdx}DONE", null).ToString(), "",
                    ConversationConsenquence, null, ""), false);
            }
            else if(listElement.Count == 1)
            {
                if(_meetingHero.StringId == "lord_ad_npc_zhangsan")
                {
                    ADWandererBehavior behavior = Campaign.Current.CampaignBehaviorManager.GetBehavior<ADWandererBehavior>();
                    // For this hero, story stages 2 to 5 refuse the letter, but the fee is still
                    // charged.
                    if (behavior.StoryStageZhangSan > 1 && behavior.StoryStageZhangSan < 6)
                    {
                        GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);
                        ADInfo.Display("{=str_ad_zhangsan_story_refuse_pigeon}Can not Talk To ZhangSan", Colors.Red, _meetingHero.Name.ToString());
                        return;
                    }
                }
                if (CanTalkTo(_meetingHero))
                {
                    // Fee is charged only when the single match can be talked to; a refused hero
                    // costs nothing.
                    GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);
                    _waitTime = 0.0;
                    GameMenu.SwitchToMenu("ad_menu_wait_talk");
                }
                else
                {
                    ADInfo.Display("{=strCannotTalkToPerson}Can not Talk To Person", Colors.Red, _meetingHero.Name.ToString());
                }
            }
            else
            {
                // No match gives only a message and charges no fee.
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strNotFindPerson}Not Find this person", null).ToString(), Colors.Red));
            }
        }
        private void ConversationConsenquence(List<InquiryElement> obj)
        {
            if (obj == null) return;
            // At most one option is selectable, so only the first chosen element is read; its
            // identifier is compared with every hero's StringId.
            string identifier = obj.First().Identifier as string;
            foreach (var hero in Hero.All)
            {
                if (hero.StringId.Equals(identifier))
                {
                    _meetingHero = hero;
                }
            }
            _waitTime = 0.0;
            GameMenu.SwitchToMenu("ad_menu_wait_talk");
        }
        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // Only _meetingHero is saved; wait progress and meeting state are not, and an
                // exception during sync is ignored, leaving the field as it was.
                ADDataStore.SyncValue(dataStore, "ArmsDealerTalkHero", ref _meetingHero);
            }
            catch (Exception)
            {
            }
        }
        public bool CanTalkTo(Hero hero)
        {
            // Excludes the player, members of bandit clans, dead heroes, heroes occupied by an
            // event, and prisoners.
            return hero != Hero.MainHero && !(hero.Clan != null && hero.Clan.IsBanditFaction) && hero.IsAlive && !hero.IsOccupiedByAnEvent() && !hero.IsPrisoner;
        }
        public ConversationSentence GetSentence(CampaignGameStarter gameInitializer, string id)
        {
            // Reads private fields by reflection: the starter's conversation manager and then its
            // sentence list. SingleOrDefault gives null for an unknown id and throws if two
            // sentences share an id.
            var cm = AccessTools.Field(typeof(CampaignGameStarter), "_conversationManager").GetValue(gameInitializer) as ConversationManager;
            return (AccessTools.Field(typeof(ConversationManager), "_sentences").GetValue(cm) as List<ConversationSentence>).SingleOrDefault(x => x.Id.Equals(id));
        }
        /// <summary>
        /// Called once at session launch; ids with no sentence are skipped.
        /// </summary>
        public void BlockSentences(CampaignGameStarter gameInitializer, System.Func<bool> condition, params string[] sentenceIds)
        {
            foreach (var id in sentenceIds)
            {
                var sentence = this.GetSentence(gameInitializer, id);
                if (sentence != null)
                {
                    // The old condition is captured before replacement so the wrapper can still
                    // call it, and a null original counts as true. For example, with _isMeeting
                    // true the passed lambda returns false, and the sentence is hidden whatever
                    // its own condition says.
                    var sentenceCondition = sentence.OnCondition;
                    sentence.OnCondition = () => condition.Invoke() && (sentenceCondition == null || sentenceCondition.Invoke());
                }
            }
        }
    }
}
