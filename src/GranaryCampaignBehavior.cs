/*
 * Adds a granary menu to towns and castles, where the player can donate food, pay to fill the
 * granary, bribe for grain, or hoard the market's food and sell it back at a profit.
 * OnSessionLaunched registers all the menus and options through ADMenu; each time the granary menu
 * opens, InitAllVar recomputes the fill cost and the text variables that later conditions read.
 * The instance fields hold the fill order and the wait-menu progress, and of these only the last
 * purchase time is saved. Locals captured by the lambdas (foodList, totalPrice, multiple,
 * briberyCost) carry state between the steps of the hoarding chain.
 */
using ArmsDealer.Utils;
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.MountAndBlade;
using static TaleWorlds.CampaignSystem.GameMenus.GameMenu;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.GameMenus.GameMenuOption;

namespace ArmsDealer
{
    class GranaryCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Days spent so far in the hoarding wait menu; it is compared against costTime to drive
        /// the progress bar and the staged penalties.
        /// </summary>
        private double waitTime;
        /// <summary>
        /// Length of the hoarding wait in days. Init sets it to 1 and the second hoarding step sets
        /// it to 4 before the wait menu opens.
        /// </summary>
        private float costTime;
        /// <summary>
        /// Gold needed to fill the granary to its upper limit, set by CalculateCost and checked by
        /// BuyCondition.
        /// </summary>
        private int costMoney;
        /// <summary>
        /// Food units needed to reach the upper limit; FinishBuyFood adds this amount to the town's
        /// stocks.
        /// </summary>
        private float buyFoodNum;
        /// <summary>
        /// When the last granary purchase was made; it drives the buy cooldown and is the only
        /// field saved with the campaign.
        /// </summary>
        private CampaignTime time;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(this.OnSessionLaunched));
        }

        public GranaryCampaignBehavior()
        {
            Init();
        }

        /// <summary>
        /// Resets the purchase and wait fields. It runs on construction and again from InitAllVar
        /// whenever the granary menu opens, so any earlier costTime of 4 goes back to 1.
        /// </summary>
        public void Init()
        {
            this.waitTime = 0;
            this.costTime = 1f;
            this.costMoney = 0;
            this.buyFoodNum = 0;
        }

        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                // Saves and loads the last purchase time under a fixed key, so the buy cooldown
                // survives save and load.
                ADDataStore.SyncValue<CampaignTime>(dataStore, "ArmsDealerBuyFoodTime", ref this.time);
            }
            catch (Exception)
            {
                // The exception is swallowed and only a notice is shown; the time field keeps its
                // current value.
                InformationManager.DisplayMessage(new InformationMessage("First Loading ArmsDealer", Color.FromUint(4282569842U)));
            }
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            ADMenu adMenu = new ADMenu(campaignGameStarter);

            //进入粮仓
            adMenu.AddContinueOption("castle", "go_granary", "{=adMenuGoToGranary}Go To Granary", "ad_menu_granary", LeaveType.Manage);

            //描述粮仓相关信息
            adMenu.Add("ad_menu_granary", "{=adMenuTextGranary}{AD_Town_Food_Description}", delegate (MenuCallbackArgs args)
            {
                // Recomputes costs and text variables each time the menu opens, so the buy option
                // label and the description reflect current stocks and prices.
                InitAllVar();
            });

            //捐粮
            adMenu.AddConditionOption("ad_menu_granary", "denote_food", "{=adMenuDenoteFood}Denote Food", LeaveType.TroopSelection,
            delegate (MenuCallbackArgs args)
            {
                // The donate option is offered only when the player's faction is not at war with
                // the settlement owner's faction.
                return !(Clan.PlayerClan.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.OwnerClan.MapFaction));
            },
            OpenTrade);

            //买粮
            adMenu.AddConditionOption("ad_menu_granary", "buy_food_denote", "{=adMenuBuyFoodToDenote}{AD_Town_Food_Cost}", LeaveType.Wait, BuyCondition, FinishBuyFood);

            //贿粮
            AddBriberyForFoodOption(adMenu);

            //卖食物
            AddStoreForSellFoodOption(adMenu);

            //回到主页面
            adMenu.AddResumeOption("ad_menu_granary", delegate
            {
                // Leaving the granary sends towns to the business street menu and castles back to
                // the castle menu. Any other settlement type does not switch menus.
                if (Settlement.CurrentSettlement.IsTown)
                {
                    GameMenu.SwitchToMenu("ad_menu_business_street");
                }
                else if (Settlement.CurrentSettlement.IsCastle)
                {
                    GameMenu.SwitchToMenu("castle");
                }
            });
        }

        /// <summary>
        /// Sells a fixed 10 grain straight out of the town's food stocks at 1.5 times the grain
        /// market price. briberyCost is captured by both lambdas: the condition sets it every time
        /// the option is evaluated, and the consequence charges whatever value was last computed.
        /// </summary>
        private void AddBriberyForFoodOption(ADMenu adMenu)
        {
            int foodNum = 10;
            int briberyCost = 0;
            adMenu.AddConditionOption("ad_menu_granary", "bribery_for_food", "{=addMenuBriberyForFood}{AD_Bribery_Food_Num}{AD_Bribery_Cost}", GameMenuOption.LeaveType.Wait,
            delegate (MenuCallbackArgs args)
            {
                // The cast applies to FoodPrice() before the multiplication. For example, a grain
                // price of 25 gives FoodPrice 37.5, truncated to 37, for a cost of 370.
                briberyCost = (int)FoodPrice() * foodNum;
                MBTextManager.SetTextVariable("AD_Bribery_Cost", briberyCost);
                TextObject description = new TextObject("禁用", null);
                bool disable = true;
                // Two checks, on stocks below 10 and on gold below the cost, each set the
                // description and change the flag. When both hold, the gold message is the one
                // kept.
                if (((Fief)Settlement.CurrentSettlement.Town).FoodStocks < foodNum)
                {
                    description = new TextObject("城镇食物不足，不能购买", null);
                    disable = false;
                }
                if (Hero.MainHero.Gold < briberyCost)
                {
                    description = new TextObject("您的金钱不足", null);
                    disable = false;
                }
                bool hidden = true;
                return MenuHelper.SetOptionProperties(args, disable, hidden, description);
            },
            delegate (MenuCallbackArgs args) {
                ADInfo.Display("{=adGranaryBriberyForFoodInfo}", Colors.Green, foodNum.ToString());
                GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, briberyCost);
                // Grain is found by its string id among all trade goods. The 10 units go into the
                // party roster and are subtracted from the town's food stocks.
                ItemObject food = ItemObject.AllTradeGoods.FirstOrDefault((ItemObject item)=> item.StringId.ToString() == "grain");
                MobileParty.MainParty.ItemRoster.AddToCounts(food , foodNum);
                Town town = Settlement.CurrentSettlement.Town;
                town.FoodStocks -= foodNum;
                GameMenu.SwitchToMenu("ad_menu_granary");
            });
        }

        /// <summary>
        /// Builds the five-menu hoarding chain. Step 1 buys every food item the market holds, step
        /// 2 confirms, step 3 waits up to four days while security and village hearths fall, and
        /// the player then either sells everything back or stops early. foodList is filled lazily
        /// and reused by every later step and by ChaoFood and SellFood.
        /// </summary>
        private void AddStoreForSellFoodOption(ADMenu adMenu)
        {
            List<ItemObject> foodList = new List<ItemObject>();
            adMenu.AddConditionOption("ad_menu_granary", "store_for_Sell", "{=adMenuStoreForSellFood}", LeaveType.Manage,
            delegate (MenuCallbackArgs args)
            {
                // The option is shown only in towns, so castles never reach the hoarding chain.
                if (!Settlement.CurrentSettlement.Town.IsTown)
                {
                    return false;
                }
                TextObject description = new TextObject("禁用", null);
                bool disable = true;
                // The description and flag change when stocks are above zero or when the owner's
                // relation with the player is negative. With both, the hostility message wins.
                if (Settlement.CurrentSettlement.Town.FoodStocks > 0)
                {
                    description = new TextObject("需要城镇闹饥荒（粮食为0）", null);
                    disable = false;
                }
                if (Settlement.CurrentSettlement.Party.Owner.GetRelationWithPlayer() < 0)
                {
                    description = new TextObject("城镇的领主对你抱有敌意", null);
                    disable = false;
                }
                bool hidden = true;
                return MenuHelper.SetOptionProperties(args, disable, hidden, description);
            },
            delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("ad_menu_store_sell_1");
            });
            int totalPrice = 0;
            adMenu.Add("ad_menu_store_sell_1", "{=adMenuTextStoreForSellStep1}", null);
            adMenu.AddConditionOption("ad_menu_store_sell_1", "continue", "{=adMenuStoreForSellStep1}{AD_Store_Sell_Food_Cost}", LeaveType.Wait,
                        delegate (MenuCallbackArgs args)
                        {
                            // The price is recomputed from zero on every evaluation, so the label
                            // and the gold check follow current market counts and prices.
                            totalPrice = 0;
                            // The food item list is built once from all trade goods and then kept
                            // for the rest of the session.
                            if (foodList.Count == 0)
                            {
                                foreach (ItemObject item in ItemObject.AllTradeGoods)
                                {
                                    if (item.IsFood)
                                    {
                                        foodList.Add(item);
                                    }
                                }
                            }
                            foreach (ItemObject food in foodList)
                            {
                                // The count comes from the item's category in the market, and that
                                // count is multiplied by this item's buy price. For example, 40
                                // units at 12 add 480.
                                int itemNum = Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(food.ItemCategory);
                                if (itemNum == 0)
                                {
                                    continue;
                                }
                                int itemPrice = Settlement.CurrentSettlement.Town.MarketData.GetPrice(food, MobileParty.MainParty, false, null);
                                totalPrice += (itemPrice * itemNum);
                            }
                            MBTextManager.SetTextVariable("AD_Store_Sell_Food_Cost", totalPrice);
                            TextObject description = new TextObject("禁用", null);
                            bool disable = true;
                            if (Hero.MainHero.Gold < totalPrice)
                            {
                                description = new TextObject("您的金钱不足", null);
                                disable = false;
                            }
                            bool hidden = true;
                            return MenuHelper.SetOptionProperties(args, disable, hidden, description);
                        },
                        delegate (MenuCallbackArgs args)
                        {
                            foreach (ItemObject food in foodList)
                            {
                                int itemNum = Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(food.ItemCategory);
                                if (itemNum == 0) { continue; }
                                MBTextManager.SetTextVariable("AD_ITEM_NAME", food.Name);
                                MBTextManager.SetTextVariable("AD_VALUE", itemNum);
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strAddItemCount}{AD_VALUE}{AD_ITEM_NAME}", null).ToString()));
                                // The settlement party sells each food stack to the main party at
                                // the counted amount, which empties the market of food before the
                                // wait begins.
                                SellItemsAction.Apply(Settlement.CurrentSettlement.Party, MobileParty.MainParty.Party, new ItemRosterElement(food, itemNum), itemNum);
                            }
                            GameMenu.SwitchToMenu("ad_menu_store_sell_2");
                        }
            );
            adMenu.AddResumeOption("ad_menu_store_sell_1", "ad_menu_granary");
            adMenu.Add("ad_menu_store_sell_2", "{=adMenuTextStoreForSellStep2}",
            delegate (MenuCallbackArgs args)
            {
                MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
            }
            );
            adMenu.AddBasicOption("ad_menu_store_sell_2", "continue", "{=adMenuStoreForSellStep2}", LeaveType.Leave,
            delegate (MenuCallbackArgs args) {
                GameMenu.SwitchToMenu("ad_menu_store_sell_3");
                // The wait counter is reset and the length is set to four days here, after
                // InitAllVar has already set costTime to 1 on the granary menu.
                waitTime = 0;
                costTime = 4f;
            });
            adMenu.AddResumeOption("ad_menu_store_sell_2", "ad_menu_granary");
            // Shared stage counter for the wait menu. It starts at 1, moves to 2, 3 and 4 as each
            // day passes, and is passed to SellFood if the player stops early.
            int multiple = 1;
            adMenu.campaignGameStarter.AddWaitGameMenu("ad_menu_store_sell_3", "{=adMenuTextStoreForSellStep3}",
            delegate (MenuCallbackArgs args)
            {
                // The stage counter is reset on each entry to the wait menu. waitTime is reset
                // only in the step-2 option.
                multiple = 1;
                MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
            },
            delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.AllowWaitingAutomatically();
                return true;
            }, null, 
            delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                this.waitTime += dt.ToDays;
                // The progress is the fraction of the four days elapsed. For example, 2 days out
                // of 4 gives 0.5.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu((float)this.waitTime / this.costTime);
                // Each stage check also requires the counter to equal the stage number, so each
                // penalty fires once even if a single tick passes several day marks. The tick that
                // crosses day 3 from below day 1 still applies all three stages in order.
                if (this.waitTime >= 1 && multiple == 1)
                {
                    multiple = 2;
                    Settlement.CurrentSettlement.Town.Security -= 20;
                    ADInfo.Display("{=adMenuStoreForSellStepResult1}");
                    ADInfo.Display("{=adMenuStoreForSellStepResultDown}");
                }
                if (this.waitTime >= 2 && multiple == 2)
                {
                    Settlement.CurrentSettlement.Town.Security -= 20;
                    ADInfo.Display("{=adMenuStoreForSellStepResult2}");
                    ADInfo.Display("{=adMenuStoreForSellStepResultDown}");
                    ReduceHearth(5);
                    multiple = 3;
                }
                if (this.waitTime >= 3 && multiple == 3)
                {
                    Settlement.CurrentSettlement.Town.Security -= 20;
                    ADInfo.Display("{=adMenuStoreForSellStepResult3}");
                    ADInfo.Display("{=adMenuStoreForSellStepResultDown}");
                    ReduceHearth(25);
                    multiple = 4;
                }
                // When the full wait ends, SellFood is called with 0, so demand is not raised. For
                // each notable, and for the owner unless it is the player, the current relation
                // minus 50 is passed to ArmDealerChangeRelation.
                if (this.waitTime >= this.costTime)
                {
                    SellFood(foodList, 0);
                    foreach (Hero hero in Settlement.CurrentSettlement.Notables)
                    {
                        LogicArms.instance.ArmDealerChangeRelation((int)hero.GetRelationWithPlayer() - 50, hero);
                    }
                    if (Settlement.CurrentSettlement.Party.Owner != Hero.MainHero)
                    {
                        LogicArms.instance.ArmDealerChangeRelation((int)Settlement.CurrentSettlement.Party.Owner.GetRelationWithPlayer() - 50, Settlement.CurrentSettlement.Party.Owner);
                    }
                    GameMenu.SwitchToMenu("ad_menu_store_sell_5");
                }
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, TaleWorlds.CampaignSystem.Overlay.GameOverlays.MenuOverlayType.SettlementWithBoth, 24f, GameMenu.MenuFlags.None, null);
            adMenu.AddBasicOption("ad_menu_store_sell_3", "stop", "{=adMenuStoreForSellStep3}", LeaveType.Wait,
            delegate (MenuCallbackArgs args)
            {
                // Stopping early first runs ChaoFood, which buys more market food when the player
                // can cover it, and then moves to the sell step.
                ChaoFood(foodList);
                GameMenu.SwitchToMenu("ad_menu_store_sell_4");
            });

            adMenu.Add("ad_menu_store_sell_4", "{=adMenuTextStoreForSellStep4}", null);
            adMenu.AddBasicOption("ad_menu_store_sell_4", "sell", "{=adMenuStoreForSellStep4}", LeaveType.Wait,
            delegate (MenuCallbackArgs args)
            {
                // Sells with the stage counter reached during the wait, so demand rises by
                // multiple × 60 × current demand. For example, stopping after day 2 passes 3. The
                // relation value passed is the current relation minus 10, which is lighter than
                // the 50 used after a full wait.
                SellFood(foodList, multiple);
                foreach (Hero hero in Settlement.CurrentSettlement.Notables)
                {
                    LogicArms.instance.ArmDealerChangeRelation((int)hero.GetRelationWithPlayer() - 10, hero);
                }
                if (Settlement.CurrentSettlement.Party.Owner != Hero.MainHero)
                {
                    LogicArms.instance.ArmDealerChangeRelation((int)Settlement.CurrentSettlement.Party.Owner.GetRelationWithPlayer() - 10, Settlement.CurrentSettlement.Party.Owner);
                }
                GameMenu.SwitchToMenu("ad_menu_store_sell_6");
            });
            adMenu.Add("ad_menu_store_sell_5", "{=adMenuTextStoreForSellStep5}", null);
            adMenu.AddResumeOption("ad_menu_store_sell_5", "ad_menu_granary");
            adMenu.Add("ad_menu_store_sell_6", "{=adMenuTextStoreForSellStep6}", null);
            adMenu.AddResumeOption("ad_menu_store_sell_6", "ad_menu_granary");
        }

        /// <summary>
        /// Lowers each village bound to the current settlement by the given amount, clamped so
        /// hearth never goes below zero. For example, a hearth of 3 with a reduction of 5 drops by
        /// only 3. One message is shown per village.
        /// </summary>
        private void ReduceHearth(float reduceHearth)
        {
            Settlement.CurrentSettlement.BoundVillages.ToList().ForEach(delegate (Village village)
            {
                float reduce = reduceHearth;
                if (village.Hearth <= reduce)
                {
                    reduce = village.Hearth;
                }
                village.Hearth -= reduce;
                MBTextManager.SetTextVariable("AD_VALUE", reduce);
                MBTextManager.SetTextVariable("AD_VALUE1", village.Name);
                ADInfo.Display("{=adStore4SellHearthReduce}");
            });
        }

        /// <summary>
        /// Buys the full market count of each food item again, but only when the player's gold is
        /// above 1.5 times that purchase. For example, 20 units at 10 need more than 300 gold;
        /// items that fail the test are skipped.
        /// </summary>
        private void ChaoFood(List<ItemObject> foodList)
        {
            ADInfo.Display("{=adStore4SellPay4MoreFood}");
            foreach (ItemObject food in foodList)
            {
                int itemNum = Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(food.ItemCategory);
                if (itemNum <= 0) { continue; }
                int itemPrice = Settlement.CurrentSettlement.Town.MarketData.GetPrice(food, MobileParty.MainParty, false, null);
                if (Hero.MainHero.Gold <= (itemPrice * itemNum * 1.5)) { continue; }
                MBTextManager.SetTextVariable("AD_ITEM_NAME", food.Name);
                MBTextManager.SetTextVariable("AD_VALUE", itemNum);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strAddItemCount}{AD_VALUE}{AD_ITEM_NAME}", null).ToString()));
                SellItemsAction.Apply(Settlement.CurrentSettlement.Party, MobileParty.MainParty.Party, new ItemRosterElement(food, itemNum), itemNum);
            }
        }

        /// <summary>
        /// Sells every food stack in the party roster to the settlement party. When multiple is
        /// positive, it first adds multiple × current demand × 60 to each food category's demand.
        /// It then gives Trade XP worth one skill-level change, but only while the skill is below
        /// LogicArms.maxSkillLevel.
        /// </summary>
        private void SellFood(List<ItemObject> foodList, int multiple)
        {
            if (multiple > 0)
            {
                foreach (ItemObject food in foodList)
                {
                    float itemDemand = Settlement.CurrentSettlement.Town.MarketData.GetDemand(food.ItemCategory);
                    Settlement.CurrentSettlement.Town.MarketData.AddDemand(food.ItemCategory, multiple * itemDemand * 60);
                }
            }
            ADInfo.Display("{=adStore4SellSell4MoreFood}");
            // The roster is copied to a list before the loop because SellItemsAction changes the
            // roster being looped over.
            List<ItemRosterElement> itemList = MobileParty.MainParty.ItemRoster.ToList<ItemRosterElement>();
            foreach (ItemRosterElement item in itemList)
            {
                ItemObject tempVar = item.EquipmentElement.Item;
                if (!tempVar.IsFood)
                {
                    continue;
                }

                SellItemsAction.Apply(MobileParty.MainParty.Party, Settlement.CurrentSettlement.Party, item, item.Amount);
            }
            // With demand 1.5 and multiple 2, SellFood adds 180 demand to that category.
            if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < LogicArms.maxSkillLevel)
            {
                Hero.MainHero.AddSkillXp(DefaultSkills.Trade, Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(Hero.MainHero, DefaultSkills.Trade, 1));
            }
        }

        /// <summary>
        /// Opens a stash-style inventory screen with an empty stash on one side and the party
        /// roster on the other, so that food the player moves into the stash is donated. Before
        /// opening, non-food, non-animal trade goods get their ItemType set to Invalid. The done
        /// callback sets these back to Goods, donates the stashed food, returns any non-food stash
        /// items to the party, and recomputes the menu values.
        /// </summary>
        private void OpenTrade(MenuCallbackArgs args)
        {
            // A copy of the party roster is kept so the catch block can put it back if opening the
            // screen fails.
            ItemRoster stashTemp = new ItemRoster(MobileParty.MainParty.ItemRoster);
            ItemRoster stash = new ItemRoster();
            ItemRosterElement[] itemRosterElements = MobileParty.MainParty.ItemRoster.GetCopyOfAllElements();
            List<ItemRosterElement> originItem = new List<ItemRosterElement>();
            try
            {
                foreach (ItemRosterElement itemRosterElement in MobileParty.MainParty.ItemRoster)
                {
                    if (itemRosterElement.Amount > 0 && !itemRosterElement.EquipmentElement.Equals(EquipmentElement.Invalid) && !itemRosterElement.EquipmentElement.Item.IsFood && !itemRosterElement.EquipmentElement.Item.IsAnimal && itemRosterElement.EquipmentElement.Item.IsTradeGood)
                    {
                        // Each trade good that gets its ItemType changed is recorded in originItem
                        // so the done callback can set it back to Goods.
                        LogicArms.SetNotPublicPro(itemRosterElement.EquipmentElement.Item, "ItemType", ItemObject.ItemTypeEnum.Invalid);
                        originItem.Add(itemRosterElement);
                    }
                }

                // The inventory manager's mode and logic are set through LogicArms helpers before
                // the state is pushed. The screen is driven by this custom logic rather than a
                // normal trade.
                LogicArms.SetNotPublicVar(InventoryManager.Instance, "_currentMode", InventoryMode.Stash);
                InventoryLogic inventoryLogic = new InventoryLogic(Campaign.Current, null);
                LogicArms.SetNotPublicVar(InventoryManager.Instance, "_inventoryLogic", inventoryLogic);
                inventoryLogic.Initialize(stash, MobileParty.MainParty.ItemRoster, MobileParty.MainParty.MemberRoster, false, false, CharacterObject.PlayerCharacter, InventoryManager.InventoryCategoryType.HorseCategory, Settlement.CurrentSettlement.Town.MarketData, false, new TextObject("粮仓"));
                inventoryLogic.SetDoneLogicDelegate(delegate ()
                {
                    // 还原物品
                    foreach (ItemRosterElement origin in originItem)
                    {
                        foreach (ItemRosterElement item in MobileParty.MainParty.ItemRoster)
                        {
                            // An original entry is matched by equality against the current party
                            // roster, and the first match has its ItemType set back to Goods.
                            if (origin.Equals(item))
                            {
                                LogicArms.SetNotPublicPro(item.EquipmentElement.Item, "ItemType", ItemObject.ItemTypeEnum.Goods);
                                break;
                            }
                        }
                    }
                    // 施舍食物
                    DonateFoodToTown(stash);
                    // Only non-food stash entries go back to the party. The food in the stash was
                    // already counted by DonateFoodToTown and is not returned.
                    foreach (ItemRosterElement element in stash)
                    {
                        if (element.Amount > 0 && !element.EquipmentElement.Item.IsFood)
                        {
                            MobileParty.MainParty.ItemRoster.AddToCounts(element.EquipmentElement, element.Amount);
                        }
                    }
                    // 初始化
                    InitAllVar();
                });
                InventoryState inventoryState = Game.Current.GameStateManager.CreateState<InventoryState>();
                inventoryState.InitializeLogic(inventoryLogic);
                Game.Current.GameStateManager.PushState(inventoryState, 0);
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage("{=adOpenDonateFail}", Colors.Red));

                if (MobileParty.MainParty.ItemRoster != stashTemp)
                {
                    LogicArms.SetNotPublicPro(MobileParty.MainParty.Party, "ItemRoster", stashTemp);
                }
            }
        }

        /// <summary>
        /// Adds the roster's total food to the town's stocks, capped at FoodStocksUpperLimit. With
        /// stocks 90, a limit of 100 and 30 donated, stocks become 100. The message still reports
        /// 30, followed by a second notice. Renown is 0.1 per food unit donated, so 30 units give 3
        /// renown, even for the part over the cap.
        /// </summary>
        private void DonateFoodToTown(ItemRoster item)
        {
            int donateCount = item.TotalFood;
            if (donateCount <= 0) { return; }
            int foodUpLimit = Settlement.CurrentSettlement.Town.FoodStocksUpperLimit();
            if (Settlement.CurrentSettlement.Town.FoodStocks + donateCount > foodUpLimit)
            {
                Settlement.CurrentSettlement.Town.FoodStocks = foodUpLimit;
                ADInfo.Display("{=adGranaryAddFoodNum}{AD_Settlement_Name}", Colors.Green, donateCount.ToString());
                ADInfo.Display("{=adGranaryAddMoreFood}{AD_Settlement_Name}", Colors.Green);
            }
            else
            {
                Town town = Settlement.CurrentSettlement.Town;
                town.FoodStocks += donateCount;
                ADInfo.Display("{=adGranaryAddFoodNum}{AD_Settlement_Name}", Colors.Green, donateCount.ToString());
            }
            GainRenownAction.Apply(Hero.MainHero, item.TotalFood * 0.1f);
            ADInfo.Display("{=adGranaryGetRenownFromFood}", (item.TotalFood * 0.1f).ToString());
        }

        /// <summary>
        /// Returns false outright during war, which hides the buy option. Otherwise the first
        /// matching reason sets the description and the hidden value: cooldown first, then missing
        /// gold, then a full granary.
        /// </summary>
        private bool BuyCondition(MenuCallbackArgs args)
        {
            // 战争状态粮食不可买
            if (Clan.PlayerClan.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.OwnerClan.MapFaction))
            {
                return false;
            }

            bool disable = true;
            TextObject description = new TextObject("");
            bool hidden = true;
            int foodUpLimit = Settlement.CurrentSettlement.Town.FoodStocksUpperLimit();
            // The cooldown applies only while elapsed hours are non-negative and below
            // LogicArms.instance.buyFoodCooldown. With a cooldown of 24 and 5.5 hours elapsed, it
            // shows ceil(18.5) = 19 hours left.
            if (time.ElapsedHoursUntilNow < LogicArms.instance.buyFoodCooldown && time.ElapsedHoursUntilNow >= 0)
            {
                MBTextManager.SetTextVariable("AD_Remain_hours", Math.Ceiling(LogicArms.instance.buyFoodCooldown - time.ElapsedHoursUntilNow));
                description = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down", null);
                hidden = false;
            }
            else if (Hero.MainHero.Gold < costMoney)
            {
                // Shows the shortfall. For example, a cost of 1200 with 1000 gold shows 200.
                MBTextManager.SetTextVariable("AD_Extra_Cost", costMoney - Hero.MainHero.Gold);
                description = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}", null);
                hidden = false;
            }
            else if (Settlement.CurrentSettlement.Town.FoodStocks >= foodUpLimit)
            {
                description = new TextObject("{=adMenuTipsGranaryIsFull}", null);
                hidden = false;
            }
            // The two flags are passed in the order hidden, disable here, which is the reverse of
            // the order used in the bribery and hoarding conditions.
            return MenuHelper.SetOptionProperties(args, hidden, disable, description);
        }

        private void FinishBuyFood(MenuCallbackArgs args)
        {
            // Pays costMoney with no receiving hero, then adds buyFoodNum to stocks. Both values
            // come from the last CalculateCost run when the menu opened.
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, costMoney);
            Town town = Settlement.CurrentSettlement.Town;
            town.FoodStocks += buyFoodNum;
            if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < LogicArms.maxSkillLevel)
            {
                Hero.MainHero.AddSkillXp(DefaultSkills.Trade, Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(Hero.MainHero, DefaultSkills.Trade, 1));
            }
            GainRenownAction.Apply(Hero.MainHero, 10);
            ADInfo.Display("{=adGranaryGetRenownFromFood}", 10.ToString());
            // Stamping the current time starts the cooldown that BuyCondition checks, and SyncData
            // saves this value.
            time = CampaignTime.Now;
            ADInfo.Display("{=adGranaryAddFoodNum}{AD_Settlement_Name}", Colors.Green, buyFoodNum.ToString());
            GameMenu.SwitchToMenu("ad_menu_granary");
        }

        /// <summary>
        /// Returns 1.5 times the party's buy price for grain. A castle reads the market town of its
        /// first bound village, and a town reads its own market. For example, a price of 20 gives
        /// 30. If grain is not found, or the settlement is neither a town nor a castle, the result
        /// is 0.
        /// </summary>
        private float FoodPrice()
        {
            int goldLimit = 0;
            foreach (var good in ItemObject.AllTradeGoods)
            {
                if (good.StringId.ToString() == "grain")
                {
                    if (Settlement.CurrentSettlement.Town.IsCastle)
                    {
                        goldLimit = Settlement.CurrentSettlement.BoundVillages.ToList().ElementAt(0).MarketTown.MarketData.GetPrice(good, MobileParty.MainParty, false, null);
                    } else if (Settlement.CurrentSettlement.Town.IsTown)
                    {
                        goldLimit = Settlement.CurrentSettlement.Town.MarketData.GetPrice(good, MobileParty.MainParty, false, null);
                    }
                    break;
                }
            }
            return (float)(goldLimit * 1.5);
        }

        /// <summary>
        /// Must run before the granary menu text is shown, because the menu and buy option labels
        /// read the variables set here.
        /// </summary>
        private void InitAllVar()
        {
            Init();
            CalculateCost();
            MBTextManager.SetTextVariable("AD_Town_Food_Description", SetDescriptionForFood(), false);
            MBTextManager.SetTextVariable("AD_Settlement_Name", Settlement.CurrentSettlement.Name.ToString(), false);
        }

        /// <summary>
        /// Computes the gap to the upper limit and its price. For example, a limit of 100 with
        /// stocks of 60 gives 40 units, and at a FoodPrice of 30 that costs 1200 gold.
        /// </summary>
        private void CalculateCost()
        {
            buyFoodNum = Settlement.CurrentSettlement.Town.FoodStocksUpperLimit() - Settlement.CurrentSettlement.Town.FoodStocks;
            costMoney = (int)(buyFoodNum * FoodPrice());
            MBTextManager.SetTextVariable("AD_Town_Food_Cost", costMoney);
        }

        /// <summary>
        /// Estimates the days of food left from the daily change. Stocks of 50 with a change of −4
        /// give ceil(12.5) = 13 days. A zero or positive change leaves the placeholder value of
        /// 99999.
        /// </summary>
        private string SetDescriptionForFood()
        {
            string desc = string.Empty;
            float foodChange = Settlement.CurrentSettlement.Town.FoodChange;
            float foodStocks = Settlement.CurrentSettlement.Town.FoodStocks;
            int remainDays = 99999;
            if (foodChange < 0)
            {
                foodChange = -foodChange;
                remainDays = MathF.Ceiling(foodStocks / foodChange);
            }
            MBTextManager.SetTextVariable("AD_Food_Days", remainDays);
            desc = new TextObject("{=adMenuTextRemainDays}{AD_Food_Days}", null).ToString();
            return desc;
        }
    }
}
