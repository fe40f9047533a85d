/*
 * Adds a granary submenu, entered from the castle menu, where the player can pay gold to fill a
 * town's food stocks, buy 10 grain out of those stocks, or run a staged hoarding sequence on a
 * starving town. Entering the granary menu resets the per-visit state and works out the donation
 * cost; the donation option's condition and consequence both read those stored values.
 * `_lastBuyTime` is the only value saved with the campaign and enforces a cooldown between
 * donations. The hoarding menus share one food item list through their closures, filled the first
 * time it is needed. They also share `_waitTime`/`_costTime`, which drive a timed wait menu whose
 * daily ticks lower security and village hearths before the food is sold back.
 */
using ArmsDealer.Utils;
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.Behaviors {
    internal class GranaryCampaignBehavior : CampaignBehaviorBase {
        /// <summary>
        /// Days passed in the hoarding wait menu; progress is `_waitTime / _costTime`, e.g. 2 days
        /// of 4 gives 0.5.
        /// </summary>
        float _waitTime;
        /// <summary>
        /// Length of the hoarding wait in days; set to 4 when the wait starts and reset to 1 on
        /// each granary visit, so the progress ratio never divides by zero.
        /// </summary>
        float _costTime;

        /// <summary>
        /// Gold needed to fill the granary. It is worked out when the granary menu opens and later
        /// read by both `BuyCondition` and `FinishBuyFood`.
        /// </summary>
        private int _costMoney;
        /// <summary>
        /// Food missing from the granary, worked out together with `_costMoney`; `FinishBuyFood`
        /// adds exactly this amount.
        /// </summary>
        private float _buyFoodNum;
        /// <summary>
        /// Time of the last donation. Unlike the other fields it survives save and load, so the
        /// cooldown carries across sessions.
        /// </summary>
        private CampaignTime _lastBuyTime;

        public GranaryCampaignBehavior() {
            // Gives the fields their defaults before any menu callback runs.
            Initialize();
        }

        public override void RegisterEvents() {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        public override void SyncData(IDataStore dataStore) {
            // Load errors are caught and shown as a message, so bad saved data does not stop the
            // campaign from loading.
            try {
                ADDataStore.SyncValue(dataStore, "ArmsDealerBuyFoodTime", ref _lastBuyTime);
            } catch (Exception ex) {
                InformationManager.DisplayMessage(new InformationMessage("Error loading ArmsDealer data: " + ex.Message, Color.FromUint(4282569842U)));
            }
        }

        void Initialize() {
            _waitTime = 0;
            _costTime = 1;
            _costMoney = 0;
            _buyFoodNum = 0;
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter) {
            ADMenu menu = new ADMenu(campaignGameStarter);
            menu.AddContinueOption("castle", "go_granary", "{=adMenuGoToGranary}Go To Granary", "ad_menu_granary", GameMenuOption.LeaveType.BribeAndEscape, 2);

            // The init callback runs each time the menu is entered, so the cost and the
            // days-remaining text reflect the current stocks and prices.
            menu.Add("ad_menu_granary", "{=adMenuTextGranary}{AD_Town_Food_Description}, your choice is:", (MenuCallbackArgs a) => { InitializeMenuVariables(); });

            // The option is shown or disabled by `BuyCondition`, and `FinishBuyFood` charges the
            // stored cost and adds the stored food.
            menu.AddConditionOption("ad_menu_granary", "buy_food_denote", "{=adMenuBuyFoodToDenote}Bulk purchase food to fill the granary ({AD_Town_Food_Cost}{GOLD_ICON})", GameMenuOption.LeaveType.Wait, BuyCondition, FinishBuyFood);

            AddBriberyForFoodOption(menu);
            AddHoardingPlanOption(menu);

            // 返回上一级
            menu.AddResumeOption("ad_menu_granary", () => {
                SwitchToPreviousMenu();
            });
        }

        private void InitializeMenuVariables() {
            // Must run before `CalculatePurchaseCost`, because `Initialize` zeroes `_costMoney`
            // and `_buyFoodNum`, which the calculation then sets.
            Initialize();
            CalculatePurchaseCost();
            MBTextManager.SetTextVariable("AD_Town_Food_Description", GetFoodStockDescription());
            MBTextManager.SetTextVariable("AD_Settlement_Name", Settlement.CurrentSettlement.Name.ToString());
        }

        private void CalculatePurchaseCost() {
            Town town = Settlement.CurrentSettlement.Town;
            // The deficit, e.g. an upper limit of 300 with 120 in stock gives 180.
            _buyFoodNum = town.FoodStocksUpperLimit() - town.FoodStocks;
            // Truncated to whole gold, e.g. 180 food at 6.0 each gives 1080.
            _costMoney = (int)(_buyFoodNum * GetGrainPrice());
            MBTextManager.SetTextVariable("AD_Town_Food_Cost", _costMoney);
        }

        private float GetGrainPrice() {
            // If there is no grain item, the price is 0, so the donation and bribery costs become
            // 0.
            var grainItem = Items.AllTradeGoods.FirstOrDefault(item => item.StringId == "grain");
            if (grainItem == null) return 0f;

            // Castles have no market of their own, so the first bound village's market is used; a
            // castle with no villages yields a null market and a price of 0.
            var marketData = Settlement.CurrentSettlement.Town.IsCastle
                ? Settlement.CurrentSettlement.BoundVillages.FirstOrDefault()?.MarketData
                : Settlement.CurrentSettlement.Town.MarketData;

            // Charges 1.5 times the market price, e.g. 4 becomes 6.0; `??` turns a missing market
            // into 0.
            return marketData?.GetPrice(grainItem, MobileParty.MainParty, false, null) * 1.5f ?? 0f;
        }

        private string GetFoodStockDescription() {
            var town = Settlement.CurrentSettlement.Town;
            float foodChange = town.FoodChange;
            float foodStock = town.FoodStocks;
            // Days until the stocks run out, rounded up, e.g. 50 stock at -3 per day is 16.67,
            // shown as 17; zero or positive change shows 99999.
            int days = foodChange < 0 ? MathF.Ceiling(foodStock / -foodChange) : 99999;
            MBTextManager.SetTextVariable("AD_Food_Days", days);
            return new TextObject("{=adMenuTextRemainDays}The remaining food in the city can sustain it for approximately {AD_Food_Days} days.").ToString();
        }

        private bool BuyCondition(MenuCallbackArgs args) {
            // When the player is at war with the owner's faction, returning false hides the option
            // instead of disabling it.
            if (Clan.PlayerClan.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.OwnerClan.MapFaction)) return false;

            Town town = Settlement.CurrentSettlement.Town;
            bool canBuy = true;
            // `canPurchase` stays true so the option stays visible; `reason` becomes the tooltip
            // when `canBuy` is false.
            bool canPurchase = true;
            TextObject reason = new TextObject("");

            // Blocks only while the elapsed hours are in [0, cooldown), e.g. a 24-hour cooldown
            // with 10 hours elapsed shows 14 hours left; a negative elapsed value does not block.
            if (_lastBuyTime.ElapsedHoursUntilNow < LogicArms.Instance.BuyFoodCooldown && _lastBuyTime.ElapsedHoursUntilNow >= 0) {
                MBTextManager.SetTextVariable("AD_Remain_hours", Math.Ceiling(LogicArms.Instance.BuyFoodCooldown - _lastBuyTime.ElapsedHoursUntilNow));
                reason = new TextObject("{=strRemainHours}It can be executed in approximately {AD_Remain_hours} hours.");
                canBuy = false;
            } else if (Hero.MainHero.Gold < _costMoney) {
                MBTextManager.SetTextVariable("AD_Extra_Cost", _costMoney - Hero.MainHero.Gold);
                reason = new TextObject("{=strCannotPayMoney}An additional {AD_Extra_Cost}{GOLD_ICON} is required.");
                canBuy = false;
            } else if (town.FoodStocks >= town.FoodStocksUpperLimit()) {
                reason = new TextObject("{=adMenuTipsGranaryIsFull}The granary is full");
                canBuy = false;
            }

            return MenuHelper.SetOptionProperties(args, canBuy, canPurchase, reason);
        }

        private void FinishBuyFood(MenuCallbackArgs args) {
            Town town = Settlement.CurrentSettlement.Town;
            // With no receiving hero, the cost is taken from the player without going to anyone.
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, _costMoney, false);
            // Adds the deficit stored when the menu opened, which fills the stocks to the limit if
            // nothing changed in between.
            town.FoodStocks += _buyFoodNum;

            // Trade XP is granted only below skill 480, in the amount the development model gives
            // for one level.
            if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < 480) {
                Hero.MainHero.AddSkillXp(DefaultSkills.Trade, Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(Hero.MainHero, DefaultSkills.Trade, 1));
            }

            // A flat 10 renown, whatever amount is donated.
            GainRenownAction.Apply(Hero.MainHero, 10f, false);
            ADInfo.Display("{=adGranaryGetRenownFromFood}Donating grain has earned you {AD_VALUE} reputation.", 10.ToString());
            ADInfo.Display("{=adGranaryAddFoodNum}You have donated {AD_VALUE} food to {AD_Settlement_Name}.", Colors.Green, _buyFoodNum.ToString());

            // Starts the cooldown that `BuyCondition` checks and `SyncData` saves.
            _lastBuyTime = CampaignTime.Now;
            // Re-entering the menu runs the init callback again; the deficit is now 0, so the
            // donation option shows as full or on cooldown.
            GameMenu.SwitchToMenu("ad_menu_granary");
        }

        /// <summary>
        /// Buys 10 grain out of the town's food stocks, paying the settlement 10 times the
        /// marked-up grain price.
        /// </summary>
        private void AddBriberyForFoodOption(ADMenu menu) {
            menu.AddConditionOption("ad_menu_granary", "bribery_for_food", "{=addMenuBriberyForFood}Bribe the officials to purchase 10 portions of official grain ({AD_Bribery_Cost}{GOLD_ICON})", GameMenuOption.LeaveType.Wait, 
                args => {
                    // The cost is worked out here for the label and again in the consequence,
                    // rather than stored.
                    int cost = (int)(GetGrainPrice() * 10f);
                    MBTextManager.SetTextVariable("AD_Bribery_Cost", cost);
                    TextObject message = new TextObject("Disabled");
                    bool canBribe = true;

                    // Needing at least 10 in stock means this option alone cannot push the stocks
                    // below zero.
                    if (Settlement.CurrentSettlement.Town.FoodStocks < 10) {
                        message = new TextObject("{=AD_NotEnoughFood}Not enough food in town to purchase");
                        canBribe = false;
                    } else if (Hero.MainHero.Gold < cost) {
                        message = new TextObject("{=AD_NotEnoughGold}Not enough gold");
                        canBribe = false;
                    }

                    return MenuHelper.SetOptionProperties(args, canBribe, true, message);
                }, 
                a => {
                    int cost = (int)(GetGrainPrice() * 10f);
                    ADInfo.Display("{=adGranaryBriberyForFoodInfo}", Colors.Green, 10.ToString());

                    GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, cost, false);
                    ItemObject grainItem = Items.AllTradeGoods.FirstOrDefault(item => item.StringId == "grain");
                    // The town loses 10 food even when no grain item exists to add to the party.
                    if (grainItem != null) {
                        MobileParty.MainParty.ItemRoster.AddToCounts(grainItem, 10);
                    }
                    Settlement.CurrentSettlement.Town.FoodStocks -= 10;
                    GameMenu.SwitchToMenu("ad_menu_granary");
                });
        }

        private void AddHoardingPlanOption(ADMenu menu) {
            // Created once when the session launches and captured by every hoarding closure; it is
            // filled the first time the step-1 condition runs and then reused.
            List<ItemObject> foodItems = new List<ItemObject>();

            menu.AddConditionOption("ad_menu_granary", "store_for_Sell", "{=adMenuStoreForSellFood}Start the hoarding plan", GameMenuOption.LeaveType.Manage, args => {
                // Only towns show the plan; castles return false and hide it.
                if (!Settlement.CurrentSettlement.Town.IsTown) {
                    return false;
                }
                TextObject message = new TextObject("Disabled");
                bool isEnabled = true;
                // Enabled only when stocks are at 0 or below and the owner's relation with the
                // player is not negative.
                if (Settlement.CurrentSettlement.Town.FoodStocks > 0) {
                    message = new TextObject("Town must be starving (food stocks at 0)");
                    isEnabled = false;
                } else if (Settlement.CurrentSettlement.Party.Owner.GetRelationWithPlayer() < 0) {
                    message = new TextObject("Town lord is hostile to you");
                    isEnabled = false;
                }
                return MenuHelper.SetOptionProperties(args, isEnabled, true, message);
            }, a => {
                GameMenu.SwitchToMenu("ad_menu_store_sell_1");
            });

            menu.Add("ad_menu_store_sell_1", "{=adMenuTextStoreForSellStep1}Before aggressively purchasing and hoarding food, you surveyed the prices of all food items in the town and calculated the approximate amount of money needed for the hoarding plan.");
            menu.AddConditionOption("ad_menu_store_sell_1", "continue", "{=adMenuStoreForSellStep1}Start the acquisition, estimated cost: ({AD_Store_Sell_Food_Cost}{GOLD_ICON})", GameMenuOption.LeaveType.Wait, args => {
                // Fills the list on first use only, so later checks do not add duplicates.
                if (!foodItems.Any()) {
                    foodItems.AddRange(Items.AllTradeGoods.Where(item => item.IsFood));
                }
                // Sums price times stock for each food item with stock. The count is per item
                // category, so items in the same category each add the full category count, e.g.
                // price 10 with 50 in the category adds 500.
                int cost = foodItems.Where(item => Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(item.ItemCategory) > 0)
                                     .Sum(item => Settlement.CurrentSettlement.Town.MarketData.GetPrice(item, MobileParty.MainParty, false, null) * Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(item.ItemCategory));
                MBTextManager.SetTextVariable("AD_Store_Sell_Food_Cost", cost);
                TextObject message = new TextObject("{=AD_Disabled}Disabled");
                bool isEnabled = Hero.MainHero.Gold >= cost;
                if (!isEnabled) {
                    message = new TextObject("{=AD_NotEnoughGold}Not enough gold");
                }
                return MenuHelper.SetOptionProperties(args, isEnabled, true, message);
            }, a => {
                // Buys each food item's category count from the town into the party, in the same
                // order as the cost estimate.
                foreach (var item in foodItems) {
                    int count = Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(item.ItemCategory);
                    if (count > 0) {
                        MBTextManager.SetTextVariable("AD_ITEM_NAME", item.Name);
                        MBTextManager.SetTextVariable("AD_VALUE", count);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strAddItemCount}You have acquired {AD_VALUE} {AD_ITEM_NAME}.").ToString()));
                        SellItemsAction.Apply(Settlement.CurrentSettlement.Party, MobileParty.MainParty.Party, new ItemRosterElement(item, count), count);
                    }
                }
                GameMenu.SwitchToMenu("ad_menu_store_sell_2");
            });
            menu.AddResumeOption("ad_menu_store_sell_1", "ad_menu_granary");

            menu.Add("ad_menu_store_sell_2", "{=adMenuTextStoreForSellStep2}You have acquired all the food available in the market and are preparing to send people to rob grain merchants or buy grain at high prices on the trade route to {AD_TOWN_NAME}, then manipulate the grain prices in the city.", (MenuCallbackArgs a) => {
                MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
            });
            // `_costTime` set to 4 makes the wait last four in-game days, measured by
            // `UpdateHoardingProgress`.
            menu.AddBasicOption("ad_menu_store_sell_2", "continue", "{=adMenuStoreForSellStep2}Intercept the trade route and drive up the grain prices", GameMenuOption.LeaveType.Leave, a => {
                GameMenu.SwitchToMenu("ad_menu_store_sell_3");
                _waitTime = 0f;
                _costTime = 4f;
            });
            menu.AddResumeOption("ad_menu_store_sell_2", "ad_menu_granary");

            menu.campaignGameStarter.AddWaitGameMenu("ad_menu_store_sell_3", "{=adMenuTextStoreForSellStep3}You used all your funds to intercept the trade route, continuously acquiring food while driving up the prices. The cost of grain skyrockets. {newline} Meanwhile, the situation in {AD_TOWN_NAME} worsens. People are dying in increasing numbers, and you realize that this method is far more efficient than the sharp edge of a sword...", (MenuCallbackArgs a) => {
                MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
            }, delegate (MenuCallbackArgs args) {
                // Sets a 24-hour target with no initial progress; the displayed progress is then
                // overwritten on each tick from `_waitTime / _costTime`.
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(24f, 0f);
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, null, delegate (MenuCallbackArgs args, CampaignTime dt) {
                // Called each wait tick with the elapsed time; it fires the daily events and ends
                // the wait.
                UpdateHoardingProgress(args, dt, foodItems);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameMenu.MenuOverlayType.SettlementWithBoth, 24f, GameMenu.MenuFlags.None, null);

            // Leaving early buys the remaining market food, then offers the low-penalty sale path.
            menu.AddBasicOption("ad_menu_store_sell_3", "stop", "{=adMenuStoreForSellStep3}Enough is enough. Sell all the food.", GameMenuOption.LeaveType.Wait, a => {
                PurchaseInterceptedGrain(foodItems);
                GameMenu.SwitchToMenu("ad_menu_store_sell_4");
            });
            menu.Add("ad_menu_store_sell_4", "{=adMenuTextStoreForSellStep4}Perhaps out of compassion, or maybe out of caution, you abandoned the plan midway. You paid for the intercepted grain and decided to sell all of it.");
            menu.AddBasicOption("ad_menu_store_sell_4", "sell", "{=adMenuStoreForSellStep4}All the grain has been sold.", GameMenuOption.LeaveType.Wait, a => {
                // Sells with demand boosted (multiplier 1) and a 10-point relation penalty,
                // compared with no boost and 50 points when the wait runs to its end.
                SellHoardedFood(foodItems, 1);
                ApplyReputationPenalty(10);
                GameMenu.SwitchToMenu("ad_menu_store_sell_6");
            });
            // Reached only when `UpdateHoardingProgress` finishes the full wait.
            menu.Add("ad_menu_store_sell_5", "{=adMenuTextStoreForSellStep5}The town officials have discovered that you were hoarding grain and have bought all your stock at the original price. Your reputation has now been tarnished, and word of your actions has spread.");
            menu.AddResumeOption("ad_menu_store_sell_5", "ad_menu_granary");

            menu.Add("ad_menu_store_sell_6", "{=adMenuTextStoreForSellStep6}You sold all the grain. Though there is no concrete evidence, the officials suspect you orchestrated the plan based on the remaining traces. Your bad reputation begins to spread, though only within a small circle for now.");
            menu.AddResumeOption("ad_menu_store_sell_6", "ad_menu_granary");
        }

        private void UpdateHoardingProgress(MenuCallbackArgs args, CampaignTime dt, List<ItemObject> foodItems) {
            // The whole day before this tick, so each day's event fires only when the integer part
            // crosses it, e.g. 0.95 plus 0.1 becomes 1.05, with a previous day of 0 and a current
            // day of 1.
            int previousDay = (int)_waitTime;
            _waitTime += (float)dt.ToDays;
            args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_waitTime / _costTime);
            Town town = Settlement.CurrentSettlement.Town;
            int waitTimeInInt = (int)_waitTime;

            // If one tick jumps past a whole day, e.g. from 0.9 to 2.1, the current day is 2, so
            // day 1's event is skipped and only day 2's fires.
            if (_waitTime >= 1 && waitTimeInInt == 1 && previousDay < 1) {
                town.Security -= 20;
                ADInfo.Display("{=adMenuStoreForSellStepResult1}The price of grain in {AD_TOWN_NAME} has skyrocketed.", "");
                ADInfo.Display("{=adMenuStoreForSellStepResultDown}The public order in {AD_TOWN_NAME} has decreased by 20.", "");
            } else if (_waitTime >= 2 && waitTimeInInt == 2 && previousDay < 2) {
                town.Security -= 20;
                ADInfo.Display("{=adMenuStoreForSellStepResult2}The skyrocketing grain prices in {AD_TOWN_NAME} have begun to cause starvation, and people are dying from hunger.", "");
                ADInfo.Display("{=adMenuStoreForSellStepResultDown}The public order in {AD_TOWN_NAME} has decreased by 20.", "");
                ReduceVillageHearths(5);
            } else if (_waitTime >= 3 && waitTimeInInt == 3 && previousDay < 3) { 
                town.Security -= 20;
                ADInfo.Display("{=adMenuStoreForSellStepResult3}The officials in {AD_TOWN_NAME} have begun searching for those hoarding grain.", "");
                ADInfo.Display("{=adMenuStoreForSellStepResultDown}The public order in {AD_TOWN_NAME} has decreased by 20.", "");
                ReduceVillageHearths(25);
            } else if (_waitTime >= _costTime) {
                SellHoardedFood(foodItems, 0);
                ApplyReputationPenalty(50);
                GameMenu.SwitchToMenu("ad_menu_store_sell_5");
            }
        }

        /// <summary>
        /// Lowers each bound village's hearths by up to `reduction` and reports each decrease.
        /// </summary>
        private void ReduceVillageHearths(float reduction) {
            foreach (Village village in Settlement.CurrentSettlement.BoundVillages) {
                // Clamped so hearths stop at zero, e.g. 3 hearths with a reduction of 5 lose 3.
                float reductionAmount = Math.Min(village.Hearth, reduction);
                village.Hearth -= reductionAmount;
                MBTextManager.SetTextVariable("AD_VALUE", reductionAmount, 2);
                MBTextManager.SetTextVariable("AD_VALUE1", village.Name);
                ADInfo.Display("{=adStore4SellHearthReduce}The number of households in {AD_VALUE1} has decreased by {AD_VALUE}.");
            }
        }

        /// <summary>
        /// Buys each food item still in stock, but only if gold covers 1.5 times price times count;
        /// the purchase itself goes through the normal sale action at market price, and items that
        /// fail the check are skipped without a message.
        /// </summary>
        private void PurchaseInterceptedGrain(List<ItemObject> foodItems) {
            ADInfo.Display("{=adStore4SellPay4MoreFood}Pay for the grain harvested from intercepting the trade route.");
            foreach (var item in foodItems) {
                int count = Settlement.CurrentSettlement.Town.MarketData.GetItemCountOfCategory(item.ItemCategory);
                if (count > 0) {
                    int price = Settlement.CurrentSettlement.Town.MarketData.GetPrice(item, MobileParty.MainParty, false, null);
                    if (Hero.MainHero.Gold >= price * count * 1.5) {
                        MBTextManager.SetTextVariable("AD_ITEM_NAME", item.Name);
                        MBTextManager.SetTextVariable("AD_VALUE", count);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strAddItemCount}You have acquired {AD_VALUE} {AD_ITEM_NAME}.").ToString()));
                        SellItemsAction.Apply(Settlement.CurrentSettlement.Party, MobileParty.MainParty.Party, new ItemRosterElement(item, count), count);
                    }
                }
            }
        }

        private void SellHoardedFood(List<ItemObject> foodItems, int priceMultiplier) {
            // With a positive multiplier, each food category's demand gets multiplier × current
            // demand × 60 added before selling, e.g. demand 2 becomes 122. A multiplier of 0 skips
            // this step.
            if (priceMultiplier > 0) {
                foreach (var item in foodItems) {
                    float demand = Settlement.CurrentSettlement.Town.MarketData.GetDemand(item.ItemCategory);
                    Settlement.CurrentSettlement.Town.MarketData.AddDemand(item.ItemCategory, priceMultiplier * demand * 60);
                }
            }
            ADInfo.Display("{=adStore4SellSell4MoreFood}Start shipping in batches");
            // `ToList` takes a copy first, because selling changes the roster while it is being
            // iterated.
            foreach (var itemRosterElement in MobileParty.MainParty.ItemRoster.Where(itemRosterElement => itemRosterElement.EquipmentElement.Item.IsFood).ToList()) {
                SellItemsAction.Apply(MobileParty.MainParty.Party, Settlement.CurrentSettlement.Party, itemRosterElement, itemRosterElement.Amount);
            }
            if (Hero.MainHero.GetSkillValue(DefaultSkills.Trade) < 480) {
                Hero.MainHero.AddSkillXp(DefaultSkills.Trade, Campaign.Current.Models.CharacterDevelopmentModel.GetXpAmountForSkillLevelChange(Hero.MainHero, DefaultSkills.Trade, 1));
            }
        }

        /// <summary>
        /// Lowers relations with each notable and with the owner, unless the player is the owner.
        /// </summary>
        private void ApplyReputationPenalty(int penalty) {
            foreach (var notable in Settlement.CurrentSettlement.Notables) {
                // Passes the current relation minus the penalty, e.g. 15 with a penalty of 10
                // passes 5.
                LogicArms.Instance.ArmDealerChangeRelation((int)notable.GetRelationWithPlayer() - penalty, notable);
            }
            if (Settlement.CurrentSettlement.Party.Owner != Hero.MainHero) {
                LogicArms.Instance.ArmDealerChangeRelation((int)Settlement.CurrentSettlement.Party.Owner.GetRelationWithPlayer() - penalty, Settlement.CurrentSettlement.Party.Owner);
            }
        }

        private void SwitchToPreviousMenu() {
            var settlement = Settlement.CurrentSettlement;
            // Towns go back to the business street menu and castles to the castle menu; other
            // settlement types leave the current menu open.
            if (settlement.IsTown) {
                GameMenu.SwitchToMenu("ad_menu_business_street");
            } else if (settlement.IsCastle) {
                GameMenu.SwitchToMenu("castle");
            }
        }
    }
}
