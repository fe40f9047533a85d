/*
 * Sets up two game menus when a campaign session launches: an arms shop that opens a trade screen
 * stocked with the configured weapons, and a paid tip service that finds the most profitable
 * resale route for goods in the current town. The trade path goes through OpenTrade. It records
 * the town's gold and owner roster, rebuilds _stash, gives a temporary PartyBase a large gold
 * balance and the stash stock, and puts the original values back through the screen's callback.
 * The tip path goes from GetBusinessInCurrentSettlement to GetItemBusinessModel for each item.
 * OrderByBusiness then picks the best route, and GetOtherBusinessToTargetSettlement adds up to
 * three more items for the same town. Nothing is saved.
 */
using ArmsDealer.Configs;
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
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using static Helpers.InventoryScreenHelper;

namespace ArmsDealer.Behaviors
{
    /// <summary>
    /// Business behaviour
    /// </summary>
    internal class BlackMarketBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// A private variable that stores the party of the shop. This is a Black market, so we treat the city as the party.
        /// </summary>
        private PartyBase _party;

        /// <summary>
        /// A private variable that keeps track of the items in the sales inventory.
        /// </summary>
        private ItemRoster _stash;

        /// <summary>
        /// Register Session Loaded Event
        /// </summary>
        public override void RegisterEvents()
        {
            // The listener is non-serialized, so it is added again each time a session is set up.
            // The menus are built only inside OnSessionLaunched.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, this.OnSessionLaunched);
        }

        /// <summary>
        /// This method initializes the stash (a roster of items) and adds the configured weapons to the stash with a specified count.
        /// </summary>
        private void InitializeStash()
        {
            // A new roster is made on every call, so each time the shop opens its stock starts
            // again at 99 of every configured weapon. Counts from earlier visits are not kept.
            _stash = new ItemRoster();
            AddItemsToStash(99);
        }

        /// <summary>
        /// Add items to stash
        /// </summary>
        /// <param name="count"></param>
        private void AddItemsToStash(int count)
        {
            // Only items whose StringId appears in WeaponIds are added. If LogicArms.Instance is
            // null, the ?? false filter rejects every item and the stash stays empty.
            foreach (var item in Items.All.Where(itemObject => LogicArms.Instance?.WeaponIds.Contains(itemObject.StringId) ?? false))
            {
                UpdateStashItem(item, count);
            }
        }

        /// <summary>
        /// Update Stash Item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="count"></param>
        private void UpdateStashItem(ItemObject item, int count)
        {
            // Before InitializeStash has run, _stash is null and the call does nothing.
            if (_stash == null)
            {
                return;
            }
            // A negative count means removal, and the removal is capped at the amount actually
            // held.
            if (count < 0)
            {

                int countToRemove = Math.Abs(count);
                int index = _stash.FindIndexOfItem(item);
                if (index >= 0)
                {
                    ItemRosterElement existingItem = _stash.GetElementCopyAtIndex(index);
                    // Example: with 5 held, a count of -8 removes all 5, leaving 0, while -3
                    // removes 3 and leaves 2. An item not found in the roster is ignored.
                    if (existingItem.Amount <= countToRemove)
                    {
                        _stash.AddToCounts(existingItem.EquipmentElement, -existingItem.Amount);
                    }
                    else
                    {
                        _stash.AddToCounts(existingItem.EquipmentElement, -countToRemove);
                    }
                }
                return;
            }

            // A positive count adds a new element. AddItemsToStash passes 99 here for each
            // matching weapon.
            _stash?.Add(new ItemRosterElement(item, count));
        }

        /// <summary>
        /// Session Loaded Event
        /// </summary>
        /// <param name="campaignGameStarter"></param>
        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // When LogicArms.Instance is null, none of the menus below are registered.
            if (LogicArms.Instance != null)
            {
                // Weapons are initialized and the config applied before any menu exists, so
                // WeaponIds is ready before the first OpenTrade calls AddItemsToStash.
                LogicArms.Instance.InitializeWeapons();
                ConfigManager.Instance.ApplyConfig();
                ADMenu adMenu = new ADMenu(campaignGameStarter);
                // The resume options link these menus into ad_menu_business_street, which is not
                // built in this method.
                adMenu.Add("ad_menu_arms_dealer", "{=adMenuTextArmsDealer}Welcome to the arms shop. We have the finest weapon designers and blacksmiths in Calradia.");
                adMenu.AddBasicOption("ad_menu_arms_dealer", "begin_arms_deal", "{=adMenuBeginArmsDeal}Start arms trading", GameMenuOption.LeaveType.Trade, BlackMarketConsequence);
                adMenu.AddResumeOption("ad_menu_arms_dealer", "ad_menu_business_street");

                adMenu.Add("ad_menu_pigeon_company", "{=adMenuTextPigeonTrade}Welcome to the Pigeon Trading Company. We offer the most professional couriers and the fastest message delivery in Calradia.{newline}You can access the latest trade opportunities through us and send letters instantly via our channels.{newline}How may we assist you?");
                // The 100 gold check matches the 100 gold that BestGoodsConsequence charges. The
                // option is enabled only when the hero holds at least that much.
                adMenu.AddConditionOption("ad_menu_pigeon_company", "buy_a_message", "{=strBuyAMessage}I want to buy a business opportunity (100{GOLD_ICON})", GameMenuOption.LeaveType.Trade, args =>
                {
                    bool canPurchase = Hero.MainHero.Gold >= 100;
                    var message = canPurchase ?
                        new TextObject("{=adMenuOptionDisabled}Disabled") :
                        new TextObject("{=adMenuOptionInsufficientGold}You do not have enough gold");
                    return MenuHelper.SetOptionProperties(args, canPurchase, !canPurchase, message);
                }, BestGoodsConsequence);
                // The menu text is only the AD_Best_Description variable. BestGoodsConsequence
                // fills it before switching to this menu.
                adMenu.Add("ad_menu_best_goods_information", "{AD_Best_Description}");
                adMenu.AddResumeOption("ad_menu_best_goods_information", "ad_menu_pigeon_company");
            }
        }

        /// <summary>
        /// Switch To Business Menu
        /// </summary>
        /// <param name="args"></param>
        private void Resume(MenuCallbackArgs args)
        {
            // Goes back to the business street menu.
            GameMenu.SwitchToMenu("ad_menu_business_street");
        }

        /// <summary>
        /// Best Goods Consequence
        /// </summary>
        /// <param name="args"></param>
        private void BestGoodsConsequence(MenuCallbackArgs args)
        {
            // The result is null when no stocked item is both affordable and profitable anywhere.
            // The method then returns without charging gold or changing menus.
            var bestBusinessModel = GetBestBusinessInCurrentSettlement();
            if (bestBusinessModel == null)
            {
                return;
            }

            // TargetSettlement is never null here, because GetBusinessInCurrentSettlement drops
            // every model whose DiffPrice is not positive, and that is exactly the case where no
            // town was found.
            var targetSettlement = bestBusinessModel.TargetSettlement.Name.ToString();
            var itemName = bestBusinessModel.ItemRosterElement.EquipmentElement.Item.Name.ToString();
            var diffPrice = bestBusinessModel.DiffPrice;
            var currentSettlement = Settlement.CurrentSettlement.Name.ToString();

            TextObject bestmodelText = new TextObject("{=adBestBusinessAssessment}Based on your financial resources, we have assessed that the most profitable trade is to sell {ITEM_NAME} from {CURRENT_SETTLEMENT} to {TARGET_SETTLEMENT}, yielding a profit of {PROFIT}{GOLD_ICON}.{OTHER_ITEMS}");
            bestmodelText.SetTextVariable("CURRENT_SETTLEMENT", currentSettlement);
            bestmodelText.SetTextVariable("ITEM_NAME", itemName);
            bestmodelText.SetTextVariable("TARGET_SETTLEMENT", targetSettlement);
            bestmodelText.SetTextVariable("PROFIT", diffPrice);
            var otherBusinessList = GetOtherBusinessToTargetSettlement(bestBusinessModel);
            // When there are no other items, OTHER_ITEMS is set to an empty string so the
            // placeholder does not stay in the text.
            if (otherBusinessList.Any())
            {
                TextObject otherItemsText = new TextObject("{=adOtherItemsPrefix}You may also consider carrying {ITEM_LIST}.");
                TextObject itemEntries = new TextObject("");
                // Each entry and its separator are stored under variables keyed by the item's
                // index. Example: with 3 entries the separators are ", ", ", " and ".".
                for (int i = 0; i < otherBusinessList.Count; i++)
                {
                    var itemModel = otherBusinessList[i];
                    var itemEntry = new TextObject("{=adOtherItemEntry}{ITEM_NAME} with a profit of {PROFIT}{GOLD_ICON}")
                        .SetTextVariable("PROFIT", itemModel.DiffPrice)
                        .SetTextVariable("ITEM_NAME", itemModel.ItemRosterElement.EquipmentElement.Item.Name.ToString());

                    itemEntries.SetTextVariable(i.ToString(), itemEntry);
                    itemEntries.SetTextVariable("SEPARATOR_" + i.ToString(), i == otherBusinessList.Count - 1 ? "." : ", ");                }

                otherItemsText.SetTextVariable("ITEM_LIST", itemEntries);
                bestmodelText.SetTextVariable("OTHER_ITEMS", otherItemsText);
            }
            else
            {
                bestmodelText.SetTextVariable("OTHER_ITEMS", "");
            }

            // Set Description for menu
            MBTextManager.SetTextVariable("AD_Best_Description", bestmodelText.ToString());
            // The 100 gold is moved from the hero to the settlement's party only after a result
            // has been found and the text published. The menu switch comes last, so the new menu
            // already shows the description.
            GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100);
            GameMenu.SwitchToMenu("ad_menu_best_goods_information");
        }

        /// <summary>
        /// other business
        /// </summary>
        /// <param name="bestBusinessModel"></param>
        /// <returns></returns>
        private List<ArmsDataModel.ItemBusinessModel> GetOtherBusinessToTargetSettlement(ArmsDataModel.ItemBusinessModel bestBusinessModel)
        {
            // Items are compared by StringId so that the best item is left out of the extra
            // suggestions.
            var bestItemObjectId = bestBusinessModel.ItemRosterElement.EquipmentElement.Item.StringId;

            var list = new List<ArmsDataModel.ItemBusinessModel>();

            // Only items the town has in stock are considered, and all of them are priced against
            // the best model's target town.
            foreach (var itemRoster in Settlement.CurrentSettlement.ItemRoster.Where(r => r.Amount > 0))
            {
                var itemObject = itemRoster.EquipmentElement.Item;
                if (itemObject.StringId == bestItemObjectId)
                {
                    continue;
                }
                int buyPrice = Settlement.CurrentSettlement.Town.MarketData.GetPrice(itemRoster.EquipmentElement, MobileParty.MainParty);
                var sellPrice = bestBusinessModel.TargetSettlement.Town.MarketData.GetPrice(itemRoster.EquipmentElement, MobileParty.MainParty, true);
                var diff = sellPrice - buyPrice;

                // Items that make no profit, or that cost as much as the hero's gold or more, are
                // skipped. Example: with 500 gold, an item priced at 500 is excluded.
                if (diff <= 0 || buyPrice >= Hero.MainHero.Gold)
                {
                    continue;
                }

                var model = new ArmsDataModel.ItemBusinessModel
                {
                    StringId = itemObject.StringId,
                    TargetSettlement = bestBusinessModel.TargetSettlement,
                    DiffPrice = diff,
                    ItemRosterElement = itemRoster
                };
                list.Add(model);
            }

            // At most three extra suggestions are returned, highest profit first.
            var otherBusinessList = OrderByBusiness(list).Take(3).ToList();
            return otherBusinessList;
        }

        /// <summary>
        /// Order business by profit.
        /// </summary>
        /// <param name="businessList"></param>
        /// <returns></returns>
        private static List<ArmsDataModel.ItemBusinessModel> OrderByBusiness(List<ArmsDataModel.ItemBusinessModel> businessList)
        {
            // OrderByDescending is a stable sort, so items with equal profit keep their roster
            // order.
            return businessList.OrderByDescending(b => b.DiffPrice).ToList();
        }

        /// <summary>
        ///  Order business by profit and select first
        /// </summary>
        /// <returns></returns>
        private ArmsDataModel.ItemBusinessModel GetBestBusinessInCurrentSettlement()
        {
            // FirstOrDefault returns null when the list is empty, and BestGoodsConsequence checks
            // for that.
            return OrderByBusiness(GetBusinessInCurrentSettlement()).FirstOrDefault();
        }

        /// <summary>
        ///  Gets the business opportunities of the current settlement
        /// </summary>
        /// <returns></returns>
        private List<ArmsDataModel.ItemBusinessModel> GetBusinessInCurrentSettlement()
        {
            var list = new List<ArmsDataModel.ItemBusinessModel>();

            foreach (var itemRoster in Settlement.CurrentSettlement.ItemRoster.Where(r => r.Amount > 0))
            {
                // This is the current town's price for the main party. It is used as the buy cost
                // that the sell prices are compared against.
                var buyPrice = Settlement.CurrentSettlement.Town.MarketData.GetPrice(itemRoster.EquipmentElement, MobileParty.MainParty);
                // Negative prices are skipped, and so are prices the hero cannot pay with gold
                // left over, because the test uses greater-than-or-equal.
                if (buyPrice < 0 || buyPrice >= Hero.MainHero.Gold)
                {
                    continue;
                }

                var businessModel = GetItemBusinessModel(itemRoster, buyPrice);

                // A DiffPrice of 0 means no other town beats the buy price, so that model has a
                // null TargetSettlement and is dropped.
                if (businessModel.DiffPrice <= 0)
                {
                    continue;
                }

                list.Add(businessModel);
            }

            return list;
        }

        /// <summary>
        /// Gets the best settlement with the highest selling price for the given item,
        /// Then remove the current city, taking it to the settlement is where the business is generated.
        /// </summary>
        /// <param name="itemRoster"></param>
        /// <param name="buyPrice"></param>
        /// <returns></returns>
        private ArmsDataModel.ItemBusinessModel GetItemBusinessModel(ItemRosterElement itemRoster, int buyPrice)
        {
            Settlement targetSettlement = null;
            // Starting at 0 means only a strictly positive profit can select a town. If several
            // towns tie, the first one in Settlement.All is kept.
            int maxProfit = 0;
            // Only towns are scanned, and the current settlement is excluded. Example: bought at
            // 100 and sold at 150 elsewhere, the profit is 50.
            foreach (var settlement in Settlement.All.Where(s => s.IsTown && s != Settlement.CurrentSettlement))
            {
                var sellPrice = settlement.Town.MarketData.GetPrice(itemRoster.EquipmentElement, MobileParty.MainParty, true);
                var profit = sellPrice - buyPrice;
                if (profit > maxProfit)
                {
                    maxProfit = profit;
                    targetSettlement = settlement;
                }
            }

            // If no town gives a profit, the model still comes back, but with a null target and a
            // DiffPrice of 0.
            var businessModel = new ArmsDataModel.ItemBusinessModel
            {
                StringId = itemRoster.EquipmentElement.Item.StringId,
                TargetSettlement = targetSettlement,
                DiffPrice = maxProfit,
                ItemRosterElement = itemRoster
            };

            return businessModel;
        }

        /// <summary>
        /// Jump To Black Market Call
        /// </summary>
        /// <param name="args"></param>
        private void BlackMarketConsequence(MenuCallbackArgs args)
        {
            OpenTrade();
        }

        /// <summary>
        /// A private method named OpenTrade, which is used to initiate a trading session in the current settlement.
        /// </summary>
        private void OpenTrade()
        {
            // Without a town there is no market or gold to work with, so the player sees a red
            // message and nothing else happens.
            if (Settlement.CurrentSettlement?.Town == null)
            {
                InformationManager.DisplayMessage(new InformationMessage(
                    new TextObject("{=adMenuTextInvalidSettlement}Cannot open arms trading interface: Current settlement is invalid").ToString(),
                    Colors.Red));
                return;
            }

            ItemRoster playerRoster = PartyBase.MainParty.ItemRoster;

            // These values are captured before any change so that the callback and the catch block
            // can restore them.
            var originalGold = Settlement.CurrentSettlement.Town.Gold;
            var originalRoster = Settlement.CurrentSettlement.Town.Owner.ItemRoster;

            try
            {
                // The stash is rebuilt on every opening, as InitializeStash describes.
                InitializeStash();

                // A new PartyBase wraps the current settlement and is owned by the owning clan's
                // leader. It replaces any party from an earlier opening.
                _party = new PartyBase(Settlement.CurrentSettlement);
                _party.SetCustomOwner(Settlement.CurrentSettlement.OwnerClan.Leader);
                // ChangeGold takes a difference, so adding 9999999 minus the current gold brings
                // the total to 9999999. Example: 5000 in the treasury means 9994000 is added.
                _party.Settlement.Town.ChangeGold(9999999 - _party.Settlement.Town.Gold);

                // The roster is cleared so the trade screen shows only the stash items, each added
                // once with its full amount.
                _party.ItemRoster.Clear();

                foreach (var item in _stash?.Where(i => i.Amount > 0 && !i.IsEmpty) ?? Enumerable.Empty<ItemRosterElement>())
                {
                    if (!_party.ItemRoster.Contains(item))
                    {
                        _party.ItemRoster.AddToCounts(item.EquipmentElement, item.Amount);
                    }
                }

                // The shop's roster and the inflated town gold are what the trade screen works
                // with. The lambda is the callback handed to the screen, and it undoes those
                // changes.
                InventoryScreenHelper.OpenScreenAsTrade(
                    _party.ItemRoster,
                    _party.Settlement.Town,
                    InventoryCategoryType.None,
                    () =>
                    {
                        // The same difference trick puts the gold back. Example: a treasury of
                        // 9999500 with originalGold of 5000 changes by -9994500. The roster is
                        // then cleared and refilled from the captured original roster.
                        _party.Settlement.Town.ChangeGold(originalGold - _party.Settlement.Town.Gold);
                        _party.ItemRoster.Clear();
                        foreach (var item in originalRoster.Where(i => i.Amount > 0 && !i.IsEmpty))
                        {
                            if (!_party.ItemRoster.Contains(item))
                            {
                                _party.ItemRoster.AddToCounts(item.EquipmentElement, item.Amount);
                            }
                        }

                    });
            }
            catch (Exception ex)
            {
                // If an exception occurs, the error text is shown in red and the original gold and
                // roster entries are put back.
                InformationManager.DisplayMessage(new InformationMessage(
                    new TextObject("{=adMenuTextOpenTradeFailed}Failed to open arms trading interface: {ERROR_MESSAGE}")
                        .SetTextVariable("ERROR_MESSAGE", ex.Message).ToString(),
                    Colors.Red));
                // Gold is restored only when _party is set. The roster entries are added back
                // without clearing the roster first.
                _party?.Settlement.Town.ChangeGold(originalGold - _party.Settlement.Town.Gold);
                foreach (var item in originalRoster.Where(i => i.Amount > 0 && !i.IsEmpty))
                {
                    if (!_party.ItemRoster.Contains(item))
                    {
                        _party.ItemRoster.AddToCounts(item.EquipmentElement, item.Amount);
                    }
                }
            }
        }

        /// <summary>
        /// Sync Campaign Data
        /// </summary>
        /// <param name="dataStore"></param>
        public override void SyncData(IDataStore dataStore)
        {

        }
    }
}
