/*
 * Runs an in-game bank and a bank job for the player's hero. It keeps deposit, loan, rank and
 * performance state, builds the bank game menus when a session launches, and reacts to hourly,
 * weekly, war and kingdom-change campaign events. Menu options open text inquiries whose handlers
 * parse the typed amount and move gold between the hero and the stored balances. A shift runs
 * through the working wait menu, may raise a performance quiz after four in-game hours, and ends
 * in GetOffWork, while HandleStartWorkTips enforces the daily schedule. A legacy quest is started
 * or cancelled from a config toggle, and claiming the legacy adds to the deposit and raises
 * GetLegacySuccess.
 */
using System;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.GameMenus;
using ArmsDealer.Utils;
using TaleWorlds.SaveSystem;
using SandBox;
using StoryMode;
using ArmsDealer.GUI;

namespace ArmsDealer
{

    public class BankCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Whole denars. In this class it grows only through DepositMoney, the weekly interest and
        /// GetLegacy, and it shrinks only through DrawMoney.
        /// </summary>
        public int BankDeposit = 0; // 存款
        /// <summary>
        /// Zero means nothing is owed, and that decides whether the lending menu offers Loan or
        /// Pay. Interest that the hero cannot pay is added to this balance.
        /// </summary>
        public int BankLoan = 0; // 借款
        /// <summary>
        /// Recomputed from the clan tier each time the lending menu opens and not synced, so
        /// LoanMoney relies on HandleInitBankLendingMenu having run first.
        /// </summary>
        public int BankMaxLoan = 0; // 最高借款金额

        public bool HasGetLegacy = false; // 是否已经获得遗产

        public bool IsEndWork = false; // 是否已经下班了
        /// <summary>
        /// 0 means not employed. Ranks 1 to 4 have daily hours, an attendance penalty and quizzes.
        /// Rank 5 only collects a wage at 22:00 and can open the manage menu.
        /// </summary>
        public short BankJobLevel = 0; //  职业等级
        /// <summary>
        /// Hours worked in the current shift. The working menu's init resets it to zero, and each
        /// wait tick adds to it.
        /// </summary>
        public float waitTime = 0f;
        /// <summary>
        /// Set to 5 on joining. It rises and falls in rank-sized units from GetPerformanceUnit and
        /// also sets pay: performance × 10 per shift, or × 20 daily at rank 5.
        /// </summary>
        public short performance = 5; // 绩效

        /// <summary>
        /// StringId of the settlement where the player joined. The Bank Work option and the 7:00 Go
        /// To Work button act only there.
        /// </summary>
        public string WorkSettlementID = ""; // 工作地点ID

        /// <summary>
        /// Set when the mid-shift quiz fires so that it fires once per shift. GetOffWork clears it.
        /// </summary>
        public bool IsArisePerformanceEvent = false; // 是否出现了绩效相关事件

        /// <summary>
        /// These two daily flags stop the hourly handler from repeating the 7:00 prompt and the
        /// 22:00 check. Both are cleared at hour 0 and are not saved by SyncData.
        /// </summary>
        public bool IsRemind = false; // 是否已经提醒过上班了
        public bool IsFinalWork = false; // 是否已经提醒过下班了

        /// <summary>
        /// Holds the instance whose handler is attached to the static
        /// ConfigMenuVM.SaveConfigAction, so that a later instance can detach it before attaching
        /// its own.
        /// </summary>
        private static BankCampaignBehavior _configSubscriber;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, HandleBankWeeklyTickEvent);
            StoryMode.StoryModeEvents.OnStoryModeTutorialEndedEvent.AddNonSerializedListener(this, ActionForLegacyIssue);
            // The config event is static and outlives any single behavior instance. Removing the
            // previous instance's handler first keeps earlier instances from also responding to
            // every later config save.
            if (_configSubscriber != null)
            {
                ConfigMenuVM.SaveConfigAction -= _configSubscriber.ActionForLegacyIssue;
            }
            _configSubscriber = this;
            ConfigMenuVM.SaveConfigAction += ActionForLegacyIssue;
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, HandleStartWorkTips);

            CampaignEvents.WarDeclared.AddNonSerializedListener(this, HandleWarDeclared);
            CampaignEvents.ClanChangedKingdom.AddNonSerializedListener(this, HandleClanChangedKingdom);
            CampaignEvents.MercenaryClanChangedKingdom.AddNonSerializedListener(this, HandleMercenaryClanChangedKingdom);
        }

        public override void SyncData(IDataStore dataStore)
        {
            // Each value is stored under a fixed key, and renaming a key means values in saves
            // written under the old name are no longer read back. BankMaxLoan, waitTime, IsRemind
            // and IsFinalWork are not passed through here.
            ADDataStore.SyncValue<int>(dataStore, "ArmsDealerBankDepositMoney", ref BankDeposit);
            ADDataStore.SyncValue<int>(dataStore, "ArmsDealerBankLoanMoney", ref BankLoan);
            ADDataStore.SyncValue<bool>(dataStore, "ArmsDealerHasGetLegacy", ref HasGetLegacy);
            ADDataStore.SyncValue<bool>(dataStore, "ArmsDealerBankIsEndWork", ref IsEndWork);
            ADDataStore.SyncValue<short>(dataStore, "ArmsDealerBankJobLevel", ref BankJobLevel);
            ADDataStore.SyncValue<short>(dataStore, "ArmsDealerBankPerformance", ref performance);
            ADDataStore.SyncValue<string>(dataStore, "ArmsDealerBankWorkSettlementID", ref WorkSettlementID);
            ADDataStore.SyncValue<bool>(dataStore, "ArmsDealerBankIsArisePerformanceEvent", ref IsArisePerformanceEvent);
        }

        // 监听玩家是否脱离了佣兵集团
        private void HandleMercenaryClanChangedKingdom(Clan clan, Kingdom oldKingdom, Kingdom newKingdom)
        {
            // Matches the clan by reference. Any kingdom change of the player's mercenary clan
            // while employed ends the job, whether it joins or leaves.
            if (clan == Hero.MainHero.Clan && IsBankStaff())
            {
                ADInfo.Display("{=adBankWorkWarFired}", Colors.Red);
                performance = 0;
                BankJobLevel = 0;
            }
        }

        // 监听玩家是否脱离了王国
        private void HandleClanChangedKingdom(Clan clan, Kingdom oldKingdom, Kingdom newKingdom, bool byRebellion, bool showNotification)
        {
            // Matches the clan by StringId. Any kingdom change of the player clan resets rank and
            // performance to 0, the same state that resigning and FireMainHeroByPerformance leave.
            if (clan.StringId == Clan.PlayerClan.StringId && IsBankStaff())
            {
                ADInfo.Display("{=adBankWorkWarFired}", Colors.Red);
                performance = 0;
                BankJobLevel = 0;
            }
        }


        // 监听战争声明事件
        public void HandleWarDeclared(IFaction faction1, IFaction faction2)
        {
            if (IsBankStaff())
            {
                // Only a war in which the hero's own map faction is one side counts. A war between
                // two other factions leaves the job alone.
                if (Hero.MainHero.MapFaction.StringId == faction1.StringId || Hero.MainHero.MapFaction.StringId == faction2.StringId)
                {
                    ADInfo.Display("{=adBankWorkWarFired}", Colors.Red);
                    performance = 0;
                    BankJobLevel = 0;
                }
            }
        }


        // 判断是否是银行员工
        public bool IsBankStaff()
        {
            // Every firing, resignation and fail path sets BankJobLevel to 0, so this one test
            // decides employment. Performance is not checked here.
            return BankJobLevel != 0;
        }

        /// <summary>
        /// Runs on every in-game hour but acts only when the hour of day is 0, 7 or 22. The flags
        /// keep each of those actions to one run per day.
        /// </summary>
        public void HandleStartWorkTips()
        {
            if (IsBankStaff())
            {
                // Ranks 1 to 4 follow a daily cycle: the flags reset at midnight, the work prompt
                // comes at 7:00 and the attendance check at 22:00.
                if (BankJobLevel < 5) // 基层员工上班时间是早上7点到晚上22点
                {
                    int hour = CampaignTime.Now.GetHourOfDay;
                    if (hour == 0)
                    {
                        // Clearing IsEndWork at midnight marks today's shift as still owed. If no
                        // shift is finished before 22:00, the penalty below applies.
                        IsEndWork = false;
                        IsRemind = false;
                        IsFinalWork = false;
                    }
                    else if (hour == 7) // 上班时间提醒和不工作会有绩效扣罚
                    {
                        if (!IsRemind)
                        {
                            IsRemind = true;
                            // The accept button switches to the working menu only when the hero is
                            // in the work settlement. Elsewhere, or on Wait For Work, the prompt
                            // just closes and the shift must be started from the Bank Work menu.
                            InquiryData inquiryData = new InquiryData(new TextObject("{=adInquiryTimeForGoToWork}Time For Go To Work").ToString(),
                                                        new TextObject("{=adInquiryTextTimeForGoToWork}").ToString(),
                                                        true, true,
                                                        new TextObject("{=adInquiryGoToWork}Go To Work").ToString(),
                                                        new TextObject("{=adInquiryWaitForWork}Wait For Work").ToString(),
                                                        delegate ()
                                                        {
                                                            if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement.StringId == WorkSettlementID)
                                                            {
                                                                GameMenu.SwitchToMenu("ad_menu_bank_working");
                                                            }
                                                        }, null);
                            InformationManager.ShowInquiry(inquiryData, true);
                        }
                    }
                    else if (hour == 22) // 下班提醒
                    {
                        if (!IsFinalWork)
                        {
                            IsFinalWork = true;
                            // IsEndWork is set only by GetOffWork or on joining, so leaving the
                            // working menu early still counts as absence. Example: a rank 2 clerk
                            // with performance 3 drops to 1, and a rank 1 clerk with performance 1
                            // drops to 0 and is fired.
                            if (!IsEndWork)
                            {
                                performance -= GetPerformanceUnit(BankJobLevel);
                                ADInfo.Display("{=adBankWorkNoPerformance}", Colors.Red);
                                FireMainHeroByPerformance();
                            }
                        }
                    }
                }
                else
                {
                    // Rank 5 has no attendance rule. Only a nightly wage is paid, and nothing
                    // resets IsEndWork or IsRemind in this branch.
                    int hour = CampaignTime.Now.GetHourOfDay;
                    if (hour == 0)
                    {
                        IsFinalWork = false;
                    }
                    else if (hour == 22) // 下班提醒
                    {
                        if (!IsFinalWork)
                        {
                            IsFinalWork = true;
                            // The wage is performance × 20. For example, performance 30 pays 600
                            // gold at 22:00 with no shift worked.
                            int num = performance * 10 * 2;
                            Hero.MainHero.ChangeHeroGold(num);
                            ADInfo.Display("{=adBankWorkGetOff}", Colors.Green, num.ToString());
                        }
                    }
                }
            }
        }

        public void ActionForLegacyIssue()
        {
            // This also runs on config saves, which may happen with no campaign loaded. Returning
            // early avoids reading the quest manager of a missing campaign.
            if (Campaign.Current == null)
            {
                return;
            }
            // 如果配置了要开启传说简单任务
            if (ConfigManager.Instance.Config.ToggleLegacyTask)
            {
                // 如果还没完成
                if (!HasGetLegacy)
                {
                    // 检查有没有这个任务
                    bool hasLegacyQuest = false;
                    // Scans for the quest id before starting one, so repeated config saves or the
                    // tutorial-end event do not start a second copy.
                    foreach (QuestBase quest in Campaign.Current.QuestManager.Quests)
                    {
                        if (quest.StringId == "ad_issue_legacy")
                        {
                            hasLegacyQuest = true; // 已经有这个任务了
                            break;
                        }
                    }
                    // 如果没有
                    if (!hasLegacyQuest)
                    {
                        // 则增加一个任务
                        new StoryLegacyIssueQuest(Hero.MainHero).StartQuest();
                    }
                }
            }
            else
            {
                // Turning the toggle off cancels a running legacy quest whether or not the legacy
                // was already claimed.
                CancelLegacy();
            }
        }

        // 取消传说简单任务
        public void CancelLegacy()
        {
            // Stops at the first quest with this id. A quest that is already finalized is left as
            // it is.
            foreach (QuestBase quest in Campaign.Current.QuestManager.Quests)
            {
                if (quest.StringId == "ad_issue_legacy")
                {
                    // 还没完成就取消
                    if (!quest.IsFinalized)
                    {
                        quest.CompleteQuestWithCancel();
                    }
                    break;
                }
            }
        }

        private void ShowComfirDialog(TextObject tip, Action action)
        {
            // The cancel delegate is empty, so cancelling only closes the dialog and the action
            // runs only on confirm.
            InformationManager.ShowInquiry(new InquiryData(tip.ToString(), string.Empty, true, true, GameTexts.FindText("str_done", null).ToString(), GameTexts.FindText("str_cancel", null).ToString(), action, delegate ()
            {
            }, null), false);
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // Menu ids are plain strings shared between Add, the option targets and every
            // SwitchToMenu call in this class. Renaming one means changing all of its uses.
            ADMenu newCampaignGameMenu = new ADMenu(campaignGameStarter);
            newCampaignGameMenu.Add("ad_menu_bank", "{=adMenuTextBank}{AD_TOWN_NAME}Welcome to business street", this.HandleInitBankMenu);

            // 存款、贷款选项
            newCampaignGameMenu.AddContinueOption("ad_menu_bank", "saving_business", "{=adMenuSavingBusiness}Saving Business", "ad_menu_bank_saving", GameMenuOption.LeaveType.Continue);
            // These two continue options always show. The condition options below decide their own
            // visibility per visit.
            newCampaignGameMenu.AddContinueOption("ad_menu_bank", "lending_business", "{=adMenuLendingBusiness}Lending Business", "ad_menu_bank_lending", GameMenuOption.LeaveType.Continue);

            // 加入银行选项
            newCampaignGameMenu.AddConditionOption("ad_menu_bank", "join_bank", "{=adMenuJoinBank}Join Bank", GameMenuOption.LeaveType.Conversation, JoinBankCondition, delegate (MenuCallbackArgs args)
            {
                // JoinBankCondition both hides this option and, while the player's own faction is
                // at war, shows it disabled with a tip.
                ADInfo.Display("{=adBankWorkJoinInfo}", Colors.Green);
                GameMenu.SwitchToMenu("ad_menu_join_bank");
            });

            // 银行工作选项
            newCampaignGameMenu.AddConditionOption("ad_menu_bank", "bank_work", "{=adMenuBankWork}Bank Work", GameMenuOption.LeaveType.Continue, BankWorkCondition, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("ad_menu_bank_work");
            });

            // 领取传说选项
            newCampaignGameMenu.AddConditionOption("ad_menu_bank", "get_legacy", "{=adMenuGetLegacy}Get Legacy", GameMenuOption.LeaveType.Conversation, GetLegacyCondition, openPasswordModal);

            // 返回主菜单
            newCampaignGameMenu.AddResumeOption("ad_menu_bank", "ad_menu_business_street");

            // 存款操作
            newCampaignGameMenu.Add("ad_menu_bank_saving", "{=adMenuTextBankSaving}{AD_SAVING_VALUE}Saving Business", this.HandleInitBankSavingMenu);

            // 存款
            newCampaignGameMenu.AddBasicOption("ad_menu_bank_saving", "deposit", "{=adMenuSavingBusinessDeposit}Deposit Money", GameMenuOption.LeaveType.Trade, delegate (MenuCallbackArgs args)
            {
                // The raw input text goes to DepositMoney, and all validation happens there rather
                // than in the inquiry.
                TextInquiryData textInquiryData = new TextInquiryData(new TextObject("{=adInquiryBankDepositMoneyNum}Input Money").ToString(),
                                                     new TextObject("{=adInquiryTextBankInputMoney}Input Money").ToString(),
                                                     true, true,
                                                     new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                     new Action<string>(DepositMoney), null);
                InformationManager.ShowTextInquiry(textInquiryData);
            });

            // 提款
            newCampaignGameMenu.AddBasicOption("ad_menu_bank_saving", "draw", "{=adMenuSavingBusinessDraw}Draw Money", GameMenuOption.LeaveType.Trade, delegate (MenuCallbackArgs args)
            {
                TextInquiryData textInquiryData = new TextInquiryData(new TextObject("{=adInquiryBankDrawMoneyNum}Input Money").ToString(),
                                                     new TextObject("{=adInquiryTextBankInputMoney}Input Money").ToString(),
                                                     true, false,
                                                     new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                     new Action<string>(DrawMoney), null);
                InformationManager.ShowTextInquiry(textInquiryData);
            });

            // 返回主菜单
            newCampaignGameMenu.AddResumeOption("ad_menu_bank_saving", "ad_menu_bank");


            // 借款操作
            newCampaignGameMenu.Add("ad_menu_bank_lending", "{=adMenuTextBankLending}{AD_LENDING_VALUE}Lending Business", this.HandleInitBankLendingMenu);

            // 借款
            newCampaignGameMenu.AddConditionOption("ad_menu_bank_lending", "loan", "{=adMenuLendingBusinessLoan}Loan Money", GameMenuOption.LeaveType.Trade, args => BankLoan == 0, delegate (MenuCallbackArgs args)
            {
                // This option and the Pay option test opposite conditions on BankLoan, so exactly
                // one of them is offered. A new loan is possible only when nothing is owed.
                TextInquiryData textInquiryData = new TextInquiryData(new TextObject("{=adInquiryBankLoanMoneyNum}Input Money").ToString(),
                                                     new TextObject("{=adInquiryTextBankInputMoney}Input Money").ToString(),
                                                     true, false,
                                                     new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                     new Action<string>(LoanMoney), null);
                InformationManager.ShowTextInquiry(textInquiryData);
            });

            // 还款
            newCampaignGameMenu.AddConditionOption("ad_menu_bank_lending", "pay", "{=adMenuLendingBusinessPay}Pay Money", GameMenuOption.LeaveType.Trade, args => BankLoan != 0, delegate (MenuCallbackArgs args)
            {
                TextInquiryData textInquiryData = new TextInquiryData(new TextObject("{=adInquiryBankPayMoneyNum}Input Money").ToString(),
                                                     new TextObject("{=adInquiryTextBankInputMoney}Input Money").ToString(),
                                                     true, false,
                                                     new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                     new Action<string>(PayMoney), null);
                InformationManager.ShowTextInquiry(textInquiryData);
            });

            // 返回主菜单
            newCampaignGameMenu.AddResumeOption("ad_menu_bank_lending", "ad_menu_bank");

            // 加入银行操作
            newCampaignGameMenu.Add("ad_menu_join_bank", "{=adMenuTextJoinBank}Welcome Join Bank", null);

            // 知道了
            newCampaignGameMenu.AddBasicOption("ad_menu_join_bank", "konw_bank", "{=adMenuKnowBank}", GameMenuOption.LeaveType.Conversation, delegate (MenuCallbackArgs args)
            {
                // Joining sets rank 1 and performance 5 and binds the job to this settlement. It
                // also marks today's shift as done, so neither a work start nor a 22:00 penalty
                // happens until midnight clears IsEndWork.
                BankJobLevel = 1;
                performance = 5;
                WorkSettlementID = Settlement.CurrentSettlement.StringId;
                IsEndWork = true;
                GameMenu.SwitchToMenu("ad_menu_bank");
            });

            // 上班操作
            newCampaignGameMenu.Add("ad_menu_bank_work", "{=adMenuTextBankWork}Welcome Work For Bank", delegate (MenuCallbackArgs args)
            {
                // The job title key is built from the rank. For example, rank 3 reads the key
                // adBankWorkJob3.
                MBTextManager.SetTextVariable("AD_JOB_LEVEL_NAME", new TextObject("{=adBankWorkJob" + BankJobLevel + "}").ToString());
                MBTextManager.SetTextVariable("AD_PERFORMANCE_VALUE", performance);
            });

            // 开始上班
            newCampaignGameMenu.AddConditionOption("ad_menu_bank_work", "start_work", "{=adMenuStartWork}", GameMenuOption.LeaveType.Continue, StartWorkCondition, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("ad_menu_bank_working");
            });

            // 管理银行
            newCampaignGameMenu.AddConditionOption("ad_menu_bank_work", "manage_bank", "{=adMenuManageBank}", GameMenuOption.LeaveType.Continue, ManageBankCondition, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("ad_menu_bank_manage");
            });

            // 晋升
            newCampaignGameMenu.AddConditionOption("ad_menu_bank_work", "promotion_rank", "{=adMenuPromotionRank}", GameMenuOption.LeaveType.Recruit, PromotionRankCondition, delegate (MenuCallbackArgs args)
            {
                // Performance is not reduced on promotion, so the same score carries toward the
                // next rank's larger threshold. Reaching 5 shows a different message that names
                // the settlement.
                BankJobLevel++;
                if (BankJobLevel == 5)
                {
                    MBTextManager.SetTextVariable("AD_Settlement_Name", Settlement.CurrentSettlement.Name);
                    InquiryData inquiryData = new InquiryData(new TextObject("{=adInquiryBankPromotionRank}").ToString(),
                                                        new TextObject("{=adInquiryTextBankPromotionRank2}").ToString(),
                                                        true, false,
                                                        new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                        delegate ()
                                                        {
                                                            GameMenu.SwitchToMenu("ad_menu_bank_work");
                                                        }, null);
                    InformationManager.ShowInquiry(inquiryData, true);
                }
                else
                {
                    InquiryData inquiryData = new InquiryData(new TextObject("{=adInquiryBankPromotionRank}").ToString(),
                                                      new TextObject("{=adInquiryTextBankPromotionRank}").ToString(),
                                                      true, false,
                                                      new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                      delegate ()
                                                      {
                                                          GameMenu.SwitchToMenu("ad_menu_bank_work");
                                                      }, null);
                    InformationManager.ShowInquiry(inquiryData, true);
                }
            });

            // 辞职
            newCampaignGameMenu.AddBasicOption("ad_menu_bank_work", "resign", "{=adMenuResign}", GameMenuOption.LeaveType.Conversation, delegate (MenuCallbackArgs args)
            {
                // Resigning clears the job the same way a firing does. WorkSettlementID and
                // IsEndWork keep their values until the next join overwrites them.
                performance = 0;
                BankJobLevel = 0;
                ADInfo.Display("{=adBankWorkResignInfo}", Colors.Red);
                GameMenu.SwitchToMenu("ad_menu_bank");
            });

            // 返回主菜单
            newCampaignGameMenu.AddResumeOption("ad_menu_bank_work", "ad_menu_bank");

            // 工作中
            campaignGameStarter.AddWaitGameMenu("ad_menu_bank_working", "{=adMenuTextBankWorking}", delegate (MenuCallbackArgs args)
            {
                // Each time the working menu opens, the shift clock restarts from zero.
                waitTime = 0f;
            }, delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.AllowWaitingAutomatically();
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                // Runs when the wait completes. Pay is given only after the following dialog is
                // confirmed.
                CompleteBankWork();
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is hours worked over 8; for example, 2 hours gives 0.25. Once more than
                // 4 hours have passed, the quiz fires, and the flag keeps later ticks from firing
                // it again.
                waitTime += (float)dt.ToHours;
                if (waitTime > 4 && !IsArisePerformanceEvent)
                {
                    IsArisePerformanceEvent = true;
                    HandleArisePerformanceEvent();
                }
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(waitTime / 8);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, TaleWorlds.CampaignSystem.Overlay.GameOverlays.MenuOverlayType.SettlementWithBoth, 8f, GameMenu.MenuFlags.None, null);
            // Leaving through this option skips GetOffWork, so IsEndWork stays false, no pay is
            // given and the 22:00 check still applies.
            newCampaignGameMenu.AddBasicOption("ad_menu_bank_working", "stop", "{=adMenuBankWorkAbsenteeism}", GameMenuOption.LeaveType.Leave, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("ad_menu_bank");
            });

            // 管理银行操作
            newCampaignGameMenu.Add("ad_menu_bank_manage", "{=adMenuTextBankManage}Manage Bank", null);



            // 返回主菜单
            newCampaignGameMenu.AddResumeOption("ad_menu_bank_manage", "ad_menu_bank");
        }


        /// <summary>
        /// Shared by all quiz ranks. The player types an answer, and onConfirm receives the raw
        /// text.
        /// </summary>
        public void ShowBankWorkInquiry(string title, string text, Action<string> onConfirm)
        {
            TextInquiryData textInquiryData = new TextInquiryData(new TextObject(title).ToString(),
                                                     new TextObject(text).ToString(),
                                                     true, false,
                                                     new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                     onConfirm, null);
            InformationManager.ShowTextInquiry(textInquiryData, true);
        }

        // 处理工作中出现的绩效事件
        public void HandleArisePerformanceEvent()
        {
            // Each rank poses a different arithmetic task with random numbers, placed into text
            // variables for the prompt. The typed answer must equal result.ToString() exactly, so
            // added spaces, separators or leading zeros count as wrong.
            if (BankJobLevel == 1)
            {
                Random rand = new Random();
                int value = rand.Next(1000, 5000);
                // The upper bound of Next is exclusive and value is at least 1000, so value1 stays
                // below value and the answer is positive. Example: value 3000 and value1 450 give
                // the answer 2550.
                int value1 = rand.Next(10, value);
                MBTextManager.SetTextVariable("EVENT_MAN_NAME", Settlement.CurrentSettlement.Notables.GetRandomElement().Name);
                MBTextManager.SetTextVariable("AD_VALUE", value);
                MBTextManager.SetTextVariable("AD_VALUE1", value1);

                int result = value - value1;

                ShowBankWorkInquiry("{=adInquiryBankWorkEvent1}", "{=adInquiryTextBankWorkEvent1}", (string numStr) =>
                {
                    if (numStr == result.ToString())
                    {
                        // A correct answer adds the rank's unit, 1 here, and a wrong one costs
                        // nothing. Trade XP worth one level step is granted only while the skill
                        // is below this rank's cap of 50.
                        performance += GetPerformanceUnit(BankJobLevel);
                        ADInfo.Display("{=adBankWorkEventSuccessInfo}", Colors.Green);
                        if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < 50)
                        {
                            Hero.MainHero.AddSkillXp(DefaultSkills.Trade, (float)Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(
                                Hero.MainHero, DefaultSkills.Trade, 1));
                        }
                    }
                    else
                    {
                        ADInfo.Display("{=adBankWorkEventFailInfo}", Colors.Red);
                    }
                });
            }
            else if (BankJobLevel == 2)
            {
                Random rand = new Random();
                int value = rand.Next(1000, 5000);
                // value1 is 1 to 6 and value2 is 3 or 4, so the exponent runs from 4 to 10.
                int value1 = rand.Next(1, 7);
                int value2 = rand.Next(3, 5);
                int value3 = value1 + value2;
                // A level 2 task is compound growth at 0.25% per period over value1 + value2
                // periods, both shown in the prompt, truncated to an int. Example: 2000 × 1.0025⁴ ≈
                // 2020.08, which becomes 2020.
                int result = (int)(value * Math.Pow(1.0025, value3));
                MBTextManager.SetTextVariable("EVENT_MAN_NAME", Settlement.CurrentSettlement.Notables.GetRandomElement().Name);
                // Here AD_VALUE carries the period count and AD_VALUE1 carries the principal, the
                // reverse of the roles these variables have at ranks 1 and 3.
                MBTextManager.SetTextVariable("AD_VALUE", value1);
                MBTextManager.SetTextVariable("AD_VALUE1", value);
                MBTextManager.SetTextVariable("AD_VALUE2", value2);

                ShowBankWorkInquiry("{=adInquiryBankWorkEvent2}", "{=adInquiryTextBankWorkEvent2}", (string numStr) =>
                {
                    if (numStr == result.ToString())
                    {
                        performance += GetPerformanceUnit(BankJobLevel);
                        ADInfo.Display("{=adBankWorkEventSuccessInfo}", Colors.Green);
                        if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < 100)
                        {
                            Hero.MainHero.AddSkillXp(DefaultSkills.Trade, (float)Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(
                                Hero.MainHero, DefaultSkills.Trade, 1));
                        }
                    }
                    else
                    {
                        ADInfo.Display("{=adBankWorkEventFailInfo}", Colors.Red);
                    }
                });
            }
            else if (BankJobLevel == 3)
            {
                Random rand = new Random();
                int value = rand.Next(10000, 50000);
                int value1 = rand.Next(6, 12);
                // Compounds at 0.4% over 6 to 11 periods and truncates. Example: 20000 × 1.004⁸ ≈
                // 20649.03, so the answer is 20649.
                int result = (int)(value * Math.Pow(1.004, value1));
                MBTextManager.SetTextVariable("EVENT_MAN_NAME", Settlement.CurrentSettlement.Notables.GetRandomElement().Name);
                MBTextManager.SetTextVariable("AD_VALUE", value);
                MBTextManager.SetTextVariable("AD_VALUE1", value1);

                ShowBankWorkInquiry("{=adInquiryBankWorkEvent3}", "{=adInquiryTextBankWorkEvent3}", (string numStr) =>
                {
                    if (numStr == result.ToString())
                    {
                        performance += GetPerformanceUnit(BankJobLevel);
                        ADInfo.Display("{=adBankWorkEventSuccessInfo}", Colors.Green);
                        if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < 150)
                        {
                            Hero.MainHero.AddSkillXp(DefaultSkills.Trade, (float)Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(
                                Hero.MainHero, DefaultSkills.Trade, 1));
                        }
                    }
                    else
                    {
                        ADInfo.Display("{=adBankWorkEventFailInfo}", Colors.Red);
                    }
                });
            }
            else if (BankJobLevel == 4)
            {
                Random rand = new Random();
                int value = rand.Next(10, 20);
                int value1 = rand.Next(1, 7);
                int value2 = rand.Next(10000, 50000);
                // The answer is value1 × 5000 + value2, capped at value × 5000. Example: 12, 3 and
                // 20000 give 35000, under the 60000 cap. With 10, 6 and 45000 the sum is 75000, so
                // it is capped to 50000.
                int result = value1 * 5000 + value2;
                if (result > value * 5000)
                {
                    result = value * 5000;
                }
                MBTextManager.SetTextVariable("AD_VALUE", value);
                MBTextManager.SetTextVariable("AD_VALUE1", value1);
                MBTextManager.SetTextVariable("AD_VALUE2", value2);
                // Rank 4 names the settlement owner instead of a random notable.
                MBTextManager.SetTextVariable("HERO_NAME", Settlement.CurrentSettlement.Party.Owner.Name, false);
                MBTextManager.SetTextVariable("AD_Settlement_Name", Settlement.CurrentSettlement.Name);

                ShowBankWorkInquiry("{=adInquiryBankWorkEvent4}", "{=adInquiryTextBankWorkEvent4}", (string numStr) =>
                {
                    if (numStr == result.ToString())
                    {
                        performance += GetPerformanceUnit(BankJobLevel);
                        ADInfo.Display("{=adBankWorkEventSuccessInfo}", Colors.Green);
                        if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < 200)
                        {
                            Hero.MainHero.AddSkillXp(DefaultSkills.Trade, (float)Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(
                                Hero.MainHero, DefaultSkills.Trade, 1));
                        }
                    }
                    else
                    {
                        ADInfo.Display("{=adBankWorkEventFailInfo}", Colors.Red);
                    }
                });
            }
        }


        // 根据绩效判断玩家职位
        public void FireMainHeroByPerformance()
        {
            // Fires at zero or below and clamps performance to 0. In this class it is called after
            // the 22:00 penalty, the only place where performance is reduced by a unit.
            if (performance <= 0)
            {
                performance = 0;
                BankJobLevel = 0;
                ADInfo.Display("{=adBankWorkNoPerformanceFired}", Colors.Red);
            }
        }

        // 银行菜单开始交互的时候
        public void HandleInitBankMenu(MenuCallbackArgs args)
        {
            MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name, false);
        }

        // 存款菜单开始交互的时候
        public void HandleInitBankSavingMenu(MenuCallbackArgs args)
        {
            // Reads the current deposit each time the saving menu opens. DepositMoney and
            // DrawMoney switch back to this menu, so the shown value refreshes after each change.
            MBTextManager.SetTextVariable("AD_SAVING_VALUE", BankDeposit);
        }

        // 借款菜单开始交互的时候
        public void HandleInitBankLendingMenu(MenuCallbackArgs args)
        {
            // The limit grows with clan tier: tier 0 allows 5000 and tier 3 allows 35000. It is
            // stored so that LoanMoney, reached from this menu, can check against it.
            BankMaxLoan = 5000 + 10000 * Hero.MainHero.Clan.Tier;
            MBTextManager.SetTextVariable("AD_LENDING_VALUE", BankLoan);
            MBTextManager.SetTextVariable("AD_LENDING_MAX_VALUE", BankMaxLoan);
        }

        // 存款
        public void DepositMoney(string inputText)
        {
            // ADUtils.IsInteger screens the text first. int.TryParse then also rejects a value too
            // large for an int, such as a 12-digit number, before any balance changes.
            if (!ADUtils.IsInteger(inputText))
            {
                ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
            }
            else
            {
                int depositMoney = 0;
                if (!int.TryParse(inputText, out depositMoney) || depositMoney < 0)
                {
                    ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
                    return;
                }
                // Negative amounts are rejected above as invalid numbers. The upper limit is the
                // hero's gold.
                if (depositMoney > Hero.MainHero.Gold)
                {
                    ADInfo.Display("{=adBankNotEnoughMoney}", Colors.Red);
                    return;
                }
                // Both balances change by the same validated amount. Zero is accepted and leaves
                // everything as it was.
                BankDeposit += depositMoney;
                Hero.MainHero.ChangeHeroGold(-depositMoney);
                ADInfo.Display("{=adBankDepositMoney}", Colors.Green, depositMoney.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_saving");
            }
        }

        // 提款
        public void DrawMoney(string inputText)
        {
            if (!ADUtils.IsInteger(inputText))
            {
                ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
            }
            else
            {
                int drawMoney = 0;
                if (!int.TryParse(inputText, out drawMoney) || drawMoney < 0)
                {
                    ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
                    return;
                }
                // A withdrawal may take the whole balance but no more.
                if (drawMoney > BankDeposit)
                {
                    ADInfo.Display("{=adBankNotEnoughMoney}", Colors.Red);
                    return;
                }
                BankDeposit -= drawMoney;
                Hero.MainHero.ChangeHeroGold(drawMoney);
                ADInfo.Display("{=adBankDrawMoney}", Colors.Green, drawMoney.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_saving");
            }
        }

        // 借款
        public void LoanMoney(string inputText)
        {
            if (!ADUtils.IsInteger(inputText))
            {
                ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
            }
            else
            {
                int loanMoney = 0;
                if (!int.TryParse(inputText, out loanMoney) || loanMoney < 0)
                {
                    ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
                    return;
                }
                // Past the negative check, only the upper bound is checked. Because the loan option
                // is shown only while BankLoan == 0, this assignment replaces a zero balance rather
                // than adding to an existing one.
                if (loanMoney > BankMaxLoan)
                {
                    ADInfo.Display("{=adBankMoreLoanThanLimit}", Colors.Red);
                    return;
                }
                BankLoan = loanMoney;
                Hero.MainHero.ChangeHeroGold(loanMoney);
                ADInfo.Display("{=adBankLoanMoney}", Colors.Green, loanMoney.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_lending");
            }
        }

        // 还钱
        public void PayMoney(string inputText)
        {
            if (!ADUtils.IsInteger(inputText))
            {
                ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
            }
            else
            {
                int payMoney = 0;
                if (!int.TryParse(inputText, out payMoney) || payMoney < 0)
                {
                    ADInfo.Display("{=adBankEroorNumber}", Colors.Red);
                    return;
                }
                // A payment must fit both the hero's gold and the amount owed. Paying the full
                // amount sets BankLoan to 0, which brings back the Loan option.
                if (payMoney > Hero.MainHero.Gold)
                {
                    ADInfo.Display("{=adBankNotEnoughMoney}", Colors.Red);
                    return;
                }
                if (payMoney > BankLoan)
                {
                    ADInfo.Display("{=adBankMorePayThanLoan}", Colors.Red);
                    return;
                }
                BankLoan -= payMoney;
                Hero.MainHero.ChangeHeroGold(-payMoney);
                ADInfo.Display("{=adBankPayMoney}", Colors.Green, payMoney.ToString());
                GameMenu.SwitchToMenu("ad_menu_bank_lending");
            }
        }



        // 每周计算一次利息
        public void HandleBankWeeklyTickEvent()
        {
            // 先计算存款利息
            if (BankDeposit != 0)
            {
                // Weekly rate of 0.0625%, truncated. Example: 100000 earns 62. Any deposit below
                // 1600 earns 0, and the check below then skips both the change and the message.
                int addMoney = (int)(BankDeposit * 0.000625f);
                if (addMoney > 0)
                {
                    BankDeposit += addMoney;
                    ADInfo.Display("{=adBankAddSavingRateMoney}", Colors.Green, addMoney.ToString());
                }
            }
            if (BankLoan != 0)
            {
                // Weekly rate of 0.1%, truncated: 50000 owed costs 50, and a loan under 1000 costs
                // nothing. Interest is paid from gold without lowering the principal. If gold is
                // short, the interest is added to the loan, so next week's interest is charged on
                // the larger amount.
                int reduceMoney = (int)(BankLoan * 0.001f);
                if (reduceMoney > 0)
                {
                    if (Hero.MainHero.Gold >= reduceMoney)
                    {
                        Hero.MainHero.ChangeHeroGold(-reduceMoney);
                        ADInfo.Display("{=adBankReduceLendingRateMoney}", Colors.Red, reduceMoney.ToString());
                    }
                    else
                    {
                        BankLoan += reduceMoney;
                        ADInfo.Display("{=adBankReduceLendingRateMoneyNotEnough}", Colors.Green, reduceMoney.ToString());
                    }
                }
            }
        }

        // 判断是否满足获取传说的条件
        public bool GetLegacyCondition(MenuCallbackArgs args)
        {
            // 如果配置里开启了新手任务且还没领取则显示
            if (ConfigManager.Instance.Config.ToggleLegacyTask && !HasGetLegacy)
            {
                return true;
            }
            return false;
        }

        // 弹窗确认是否要结束工作
        public void CompleteBankWork()
        {
            // Only a confirm button is offered, so accepting this dialog always ends the shift
            // through GetOffWork.
            InquiryData inquiryData = new InquiryData(new TextObject("{=adInquiryFinishWork}Finish Work").ToString(),
                                                      new TextObject("{=adInquiryTextFinishWork}Finish Work").ToString(),
                                                      true, false,
                                                      new TextObject("{=adInquiryGetOffWork}Get Off Work").ToString(), "",
                                                      GetOffWork, null);
            InformationManager.ShowInquiry(inquiryData);
        }

        // 下班
        public void GetOffWork()
        {
            // Pay is performance × 10; for example, performance 7 pays 70 gold. Setting IsEndWork
            // avoids the 22:00 penalty, and clearing IsArisePerformanceEvent lets the next shift's
            // quiz fire.
            int worth = performance * 10;
            IsEndWork = true;
            Hero.MainHero.ChangeHeroGold(worth);
            ADInfo.Display("{=adBankWorkGetOff}", Colors.Green, worth.ToString());
            IsArisePerformanceEvent = false;
            GameMenu.SwitchToMenu("ad_menu_business_street");
        }

        // 开始工作 7点到12点之间可以工作，再次确认真的要工作
        public bool StartWorkCondition(MenuCallbackArgs args)
        {
            // 是最高等级判断
            if (BankJobLevel == 5)
            {
                // Rank 5 does not work shifts, so the option is hidden rather than shown disabled.
                return false;
            }
            // 判断下班判断条件
            if (IsEndWork)
            {
                // One shift per day: after GetOffWork or joining, the option stays disabled until
                // midnight clears IsEndWork.
                TextObject disabledTextObject = new TextObject("{=adMenuTipsStartBankWork1}");
                return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledTextObject);
            }
            // 判断时间是否合理
            else if (CampaignTime.Now.CurrentHourInDay < 7)
            {
                // Together the two hour checks allow a start only while the hour is from 7 up to
                // 11. Outside that range the option is shown disabled with a tip.
                TextObject disabledTextObject = new TextObject("{=adMenuTipsStartBankWork2}");
                return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledTextObject);
            }
            else if (CampaignTime.Now.CurrentHourInDay > 11)
            {
                TextObject disabledTextObject = new TextObject("{=adMenuTipsStartBankWork3}");
                return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledTextObject);
            }
            return true;
        }

        // 管理银行判断条件
        public bool ManageBankCondition(MenuCallbackArgs args)
        {
            return BankJobLevel == 5;
        }

        // 获取当前职员的晋升绩效要求
        public int GetNeedPerformance(int bankLevel)
        {
            // Thresholds are 10, 20, 50 and 100 for ranks 1 to 4, and any other value returns 0.
            if (bankLevel == 1)
            {
                return 10;
            }
            else if (bankLevel == 2)
            {
                return 20;
            }
            else if (bankLevel == 3)
            {
                return 50;
            }
            else if (bankLevel == 4)
            {
                return 100;
            }
            return 0;
        }

        // 获取当前工作职级绩效单位
        public short GetPerformanceUnit(int bankLevel)
        {
            // The units 1, 2, 5 and 10 are both the quiz reward and the missed-shift penalty at
            // that rank. Any other rank returns 0.
            if (bankLevel == 1)
            {
                return 1;
            }
            else if (bankLevel == 2)
            {
                return 2;
            }
            else if (bankLevel == 3)
            {
                return 5;
            }
            else if (bankLevel == 4)
            {
                return 10;
            }
            return 0;
        }

        // 晋升
        public bool PromotionRankCondition(MenuCallbackArgs args)
        {
            // 是最高等级判断
            if (BankJobLevel == 5)
            {
                return false;
            }
            // 判断晋升条件
            int needPerformance = GetNeedPerformance(BankJobLevel);
            // Example: rank 2 with performance 15 is below 20, so the option is shown disabled
            // along with the needed value.
            if (performance < needPerformance)
            {
                MBTextManager.SetTextVariable("AD_NEED_PERFORMANCE_VALUE", needPerformance);
                TextObject disabledTextObject = new TextObject("{=adMenuTipsNeedMorePerformance}");
                return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledTextObject);
            }
            return true;
        }

        // 工作选项判断条件
        public bool BankWorkCondition(MenuCallbackArgs args)
        {
            // Employment and location must both match, so an employee visiting another town's bank
            // sees no work option.
            return IsBankStaff() && Settlement.CurrentSettlement.StringId == WorkSettlementID;
        }

        // 加入银行
        public bool JoinBankCondition(MenuCallbackArgs args)
        {
            if (IsBankStaff())
            {
                return false;
            }
            // 没有家族势力就可以
            if (Hero.MainHero.MapFaction == null)
            {
                return true;
            }
            // 有家族势力，且家族势力是自封，且没有领地
            if (Hero.MainHero.MapFaction.StringId == "player_faction" && Hero.MainHero.MapFaction.Settlements.IsEmpty())
            {
                // Any kingdom at war with the player's own faction disables the option with a tip.
                // Without such a war, joining is allowed.
                foreach (Kingdom kingdom in Kingdom.All)
                {
                    // 如果给其他王国宣战了，且暂时没有领地，暂时没法加入银行，因为还没领到地呢，没领地进不了。
                    if (kingdom.IsAtWarWith(Hero.MainHero.MapFaction))
                    {
                        TextObject disabledTextObject = new TextObject("{=adMenuTipsJoinBank}");
                        return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledTextObject);
                    }
                }
                return true;
            }
            // A hero in any other faction, such as an existing kingdom, cannot join.
            return false;
        }

        public void openPasswordModal(MenuCallbackArgs args)
        {
            // The dialog has only a confirm button, and confirming calls GetLegacy.
            InquiryData inquiryData = new InquiryData(new TextObject("{=adInquiryFortuneCode}Fortune Code").ToString(),
                                                      new TextObject("{=adInquiryTextFortuneCode}Input Code").ToString(),
                                                      true, false,
                                                      new TextObject("{=adConfirm}Confirm").ToString(), "",
                                                      GetLegacy, null);
            InformationManager.ShowInquiry(inquiryData);
        }

        // 领取传说 1千万第纳尔
        public void GetLegacy()
        {
            // The amount goes into BankDeposit, not the hero's gold. HasGetLegacy then hides the
            // Get Legacy option through GetLegacyCondition and stops ActionForLegacyIssue from
            // starting the quest again.
            int value = 10000000;
            BankDeposit += value;
            HasGetLegacy = true;

            string sound_event_path = "event:/ui/notification/coins_positive";
            // The message text is empty; it serves only to play the coin sound.
            InformationManager.DisplayMessage(new InformationMessage("", sound_event_path));

            ADInfo.Display("{=adBankCongratulations4RightCode}", Colors.Green, value.ToString());
            
            // This raises the static event, which the legacy quest listens to. With no quest (the
            // toggle was already on when the campaign started) there is no listener.
            GetLegacySuccess?.Invoke();

            GameMenu.SwitchToMenu("ad_menu_bank_saving");
        }

        /// <summary>
        /// Static, so subscribers attach without a reference to this behavior instance. In this
        /// class it is raised only from GetLegacy.
        /// </summary>
        public static event Action GetLegacySuccess;
    }
}
