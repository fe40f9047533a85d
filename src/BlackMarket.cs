/*
 * Adds two town menus: a black-market arms shop and a paid tip that names the most profitable
 * trade route from the current town. The shop fills a fresh stash with 99 of each item whose
 * StringId is in LogicArms.instance.weaponId. It swaps those items into the town owner's roster
 * and raises the town's gold to 9999999 while the trade screen is open. When the screen closes, or
 * if opening it throws, the town's gold and roster are put back from values captured beforehand.
 * The tip prices every stocked item against every other town, charges 100 gold, and shows the
 * result on an information menu through the AD_Best_Description text variable.
 */
using ArmsDealer.ArmsDataModel;
using ArmsDealer.Utils;
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    class BlackMarket : CampaignBehaviorBase
    {
        /// <summary>
        /// Goods offered by the black market; rebuilt by Init on every OpenTrade call, and never
        /// saved because SyncData is empty.
        /// </summary>
        ItemRoster stash = null;
        /// <summary>
        /// Party created for the current settlement in OpenTrade; the close callback and the
        /// exception handler both read it again.
        /// </summary>
        PartyBase party;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, this.OnSessionLaunched);
        }

        /// <summary>
        /// Replaces the stash with a new roster rather than topping it up, so stock never builds up
        /// across visits.
        /// </summary>
        private void Init()
        {
            stash = new ItemRoster();
            AddItems(99);
        }
        /// <summary>
        /// Scans every item in the game and passes on only those whose StringId is listed in
        /// LogicArms.instance.weaponId, each with count num.
        /// </summary>
        private void AddItems(int num)
        {
            foreach (ItemObject item in ItemObject.All)
            {
                if (LogicArms.instance.weaponId.Contains(item.StringId))
                {
                    Check(item, num);
                }
            }
        }
        /// <summary>
        /// A positive num adds a new element of that count, for example num 99 adds 99 of the item;
        /// a negative num is applied to every element already in the stash.
        /// </summary>
        private void Check(ItemObject items, int num)
        {
            if (num < 0)
            {
                // The sign is flipped so the comparison and the subtraction below work on a
                // positive amount.
                num = -num;
                foreach (ItemRosterElement element in stash)
                {
                    if (element.Amount < num)
                    {
                        stash.Remove(element);
                    }
                    else
                        stash.AddToCounts(element.EquipmentElement, -num);
                }
            }
            else
            {
                stash.Add(new ItemRosterElement(items, num));
            }
        }

        /// <summary>
        /// The menus are registered only when LogicArms.instance exists; otherwise none of the
        /// ad_menu_* menus are created.
        /// </summary>
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            if (LogicArms.instance != null)
            {
                ADMenu menu = new ADMenu(campaignGameStarter);


                menu.Add(
                    "ad_menu_arms_dealer",
                    "{=adMenuTextArmsDealer}",
                    null);

                menu.AddBasicOption(
                    "ad_menu_arms_dealer",
                    "begin_arms_deal",
                    "{=adMenuBeginArmsDeal}Begin Arms Deal",
                    GameMenuOption.LeaveType.Trade,
                    BlackMarketConsequence);

                // Leaving the arms dealer menu returns to ad_menu_business_street, so that menu id
                // must exist.
                menu.AddResumeOption("ad_menu_arms_dealer", "ad_menu_business_street");
                

                menu.Add(
                    "ad_menu_pigeon_company",
                    "{=adMenuTextPigeonTrade}",
                    null);
                // The option checks the 100 gold that BestGoodsConsequence charges. Below 100
                // gold, the flag passed to SetOptionProperties becomes false and the shortage text
                // is shown.
                menu.AddConditionOption(
                    "ad_menu_pigeon_company",
                    "buy_a_message",
                    "{=strBuyAMessage}Buy A Message",
                    GameMenuOption.LeaveType.Trade,
                    args => {
                        TextObject disableText = new TextObject("禁用");
                        bool disable = true;
                        if (Hero.MainHero.Gold < 100)
                        {
                            disableText = new TextObject("您的金钱不够");
                            disable = false;
                        }
                        bool isVisible = true;
                        return MenuHelper.SetOptionProperties(args, disable, isVisible, disableText);
                    },
                    BestGoodsConsequence
                    );

                menu.Add(
                    "ad_menu_best_goods_information",
                    "{AD_Best_Description}",
                    null
                    );
                // After a tip is shown, the player returns to the pigeon company menu and can buy
                // another one.
                menu.AddResumeOption("ad_menu_best_goods_information", "ad_menu_pigeon_company");
            }
        }

        /// <summary>
        /// Switches back to the business street menu.
        /// </summary>
        private void Resume(MenuCallbackArgs args)
        {
            GameMenu.SwitchToMenu("ad_menu_business_street");
        }

        /// <summary>
        /// Sets the option's icon to Leave and always keeps the option available.
        /// </summary>
        private bool ResumeIcon(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }


        /// <summary>
        /// 最佳商品信息
        /// </summary>
        /// <param name="args"></param>
        private void BestGoodsConsequence(MenuCallbackArgs args)
        {
            // 从当前城镇寻找最赚钱的商品
            ItemBusinessModel best_business = this.GetBestBusinessInCurrentSettlement();
            // GetBestBusinessInCurrentSettlement returns null when no item in town shows a profit
            // or is affordable, in which case no tip is given and nothing is charged.
            if (best_business == null)
            {
                InformationManager.DisplayMessage(new InformationMessage("当前城镇没有适合您的生意", Colors.Red));
                return;
            }
            string business_name = best_business.TargetSettlement.Name.ToString();
            string item_name = best_business.ItemRosterElement.EquipmentElement.Item.Name.ToString();
            // 构造出提示语
            StringBuilder sb = new StringBuilder();
            // The tip names the current town, the item, the target town and the per-unit profit,
            // where profit is the target's sell price minus the local buy price.
            sb.Append(
                new TextObject("我们根据您的财力进行了简单评估，当前" +
                Settlement.CurrentSettlement.Name.ToString() +
                "对您而言最赚钱的生意，是把" + item_name +
                "卖到" + business_name +
                "，利润为" + best_business.DiffPrice.ToString() + "{GOLD_ICON}。另外您也可以顺便携带")
                );

            // 获取其他可捎带的商品
            List<ItemBusinessModel> other_besiness_list = GetOtherBusinessToTargetSettlement(best_business);

            // When no other items qualify, the text ends right after the lead sentence.
            if (other_besiness_list.Count > 0)
            {
                for(int i = 0; i < other_besiness_list.Count; i++)
                {
                    sb.Append(
                        new TextObject(
                            "利润为" + 
                            other_besiness_list[i].DiffPrice.ToString()
                            + "{GOLD_ICON}的" + other_besiness_list[i].ItemRosterElement.EquipmentElement.Item.Name?.ToString()
                        ));
                    // Items are joined with a comma, and the last one ends with a full stop.
                    if (i == other_besiness_list.Count -1)
                    {
                        sb.Append("。");
                    }
                    else
                    {
                        sb.Append("，");
                    }
                }
            }
            // This must run before the switch below, because the information menu's text is the
            // {AD_Best_Description} placeholder.
            MBTextManager.SetTextVariable("AD_Best_Description", sb.ToString(), false);
            sb.Clear();
            // The 100 gold fee goes from the player to the settlement's party, and only after a
            // tip has been found. If there is no tip, the early return above skips the charge.
            GiveGoldAction.ApplyForCharacterToParty(Hero.MainHero, Settlement.CurrentSettlement.Party, 100, false);

            // The information menu is opened only once the text variable is set and the fee is
            // paid.
            GameMenu.SwitchToMenu("ad_menu_best_goods_information");

        }

        /// <summary>
        /// Finds other items in the current town that also earn a profit at the same target town,
        /// so they can be carried along on the same trip; returns at most 3.
        /// </summary>
        private List<ItemBusinessModel> GetOtherBusinessToTargetSettlement(ItemBusinessModel bestBusinessModel)
        {
            string id = bestBusinessModel.ItemRosterElement.EquipmentElement.Item.StringId;
            // 遍历当前商品，看看还有没有能捎带的生意
            List<ItemBusinessModel> list = new List<ItemBusinessModel>();
            foreach (ItemRosterElement itemRosterElement in Settlement.CurrentSettlement.ItemRoster)
            {
                EquipmentElement itemObject2 = itemRosterElement.EquipmentElement;
                // Items with no stock are skipped, and so is the best item itself, matched by
                // StringId.
                if (itemRosterElement.Amount == 0 || itemObject2.Item.StringId == id)
                {
                    continue;
                }
                int buyPrice = Settlement.CurrentSettlement.Town.MarketData.GetPrice(
                    itemRosterElement.EquipmentElement, MobileParty.MainParty, false, null);

                int sellPrice =
                    bestBusinessModel.TargetSettlement.Town.MarketData.GetPrice(
                        itemRosterElement.EquipmentElement, MobileParty.MainParty, true, null);
                int diffPrice = sellPrice -buyPrice;
                // Only items that earn a profit and cost less than the player's total gold are
                // kept; this check does not look at how much of the best item is being bought.
                if(diffPrice > 0 && buyPrice < Hero.MainHero.Gold)
                {
                    ItemBusinessModel itemBusinessModel = new ItemBusinessModel()
                    {
                        StringId = itemRosterElement.EquipmentElement.Item.StringId,
                        TargetSettlement = bestBusinessModel.TargetSettlement,
                        DiffPrice = diffPrice,
                        ItemRosterElement = itemRosterElement
                    };
                    list.Add(itemBusinessModel);
                }
            }
            // After sorting by profit, high to low, the first three are kept. For profits 40, 15,
            // 60 and 25, the result is 60, 40, 25.
            list = OrderByBusiness(list).Take(3).ToList();
           
            return list;
        }

        /// <summary>
        /// 根据利润从大到小排序
        /// </summary>
        /// <param name="bestBusinessList"></param>
        /// <returns></returns>
        private List<ItemBusinessModel> OrderByBusiness(List<ItemBusinessModel> bestBusinessList)
        {
            // The comparison b minus a sorts in descending order, and Sort changes the passed list
            // in place. For example, 20, 50, 35 becomes 50, 35, 20.
            bestBusinessList.Sort(delegate (ItemBusinessModel a, ItemBusinessModel b) {
                return b.DiffPrice - a.DiffPrice;
            });
            return bestBusinessList;
        }


        /// <summary>
        ///  获取当前城镇中当前资金下最赚钱的商品
        /// </summary>
        /// <returns></returns>
        private ItemBusinessModel GetBestBusinessInCurrentSettlement()
        {
            // 找到所有可买物品
            List<ItemBusinessModel> itemList = GetBusinessInCurrentSettlement();
            itemList = OrderByBusiness(itemList);
            // Returns null when no item qualified, which the caller uses to skip the fee.
            return itemList.FirstOrDefault();
        }


        private List<ItemBusinessModel> GetBusinessInCurrentSettlement()
        {
            List<ItemBusinessModel> itemList = new List<ItemBusinessModel>();
            foreach (ItemRosterElement itemRosterElement in Settlement.CurrentSettlement.ItemRoster)
            {
                // Items with no stock cannot be bought here, so they are skipped before any price
                // is looked up.
                if (itemRosterElement.Amount == 0)
                {
                    continue;
                }
                EquipmentElement itemObject2 = itemRosterElement.EquipmentElement;
                int buyPrice = Settlement.CurrentSettlement.Town.MarketData.GetPrice(
                    itemRosterElement.EquipmentElement, MobileParty.MainParty, false, null);
                // 价格不能买不起
                if (buyPrice >= 0 && buyPrice < Hero.MainHero.Gold)
                {
                    // Only items whose buy price is at least 0 and below the player's gold reach
                    // this call; the result is kept only if some other town pays more.
                    ItemBusinessModel itemBusinessModel = this.GetItemBusinessModel(itemRosterElement, buyPrice);
                    if (itemBusinessModel.DiffPrice > 0)
                    {
                        itemList.Add(itemBusinessModel);
                    }
                }
            }
            return itemList;
        }


        /// <summary>
        /// 计算当前可买物品的利润
        /// </summary>
        /// <param name="itemRoster"></param>
        /// <param name="buyPrice"></param>
        /// <returns></returns>
        private ItemBusinessModel GetItemBusinessModel(ItemRosterElement itemRoster, int buyPrice)
        {
            Settlement targetSettlement = null;
            // Starting at 0 means a town is chosen only for a strictly positive profit. If no town
            // beats the buy price, TargetSettlement stays null and DiffPrice stays 0.
            int bestPrice = 0;
            foreach (Settlement settlement in Settlement.All)
            {
                // 找到可出售目标中最贵的城镇，并计算差价
                if (settlement.IsTown && settlement != Settlement.CurrentSettlement)
                {
                    int sellPrice = settlement.Town.MarketData.GetPrice(
                        itemRoster.EquipmentElement, MobileParty.MainParty, true, null);
                    int diffPrice = sellPrice - buyPrice;
                    // Strict greater-than keeps the first town found when two towns give the same
                    // profit. For example, buying at 100 with towns paying 130 and 160 picks the
                    // second town, with DiffPrice 60.
                    if (diffPrice > bestPrice)
                    {
                        bestPrice = diffPrice;
                        targetSettlement = settlement;
                    }
                }
            }

            // The model holds a per-unit profit from one purchase price; it does not account for
            // buying several.
            return new ItemBusinessModel()
            {
                StringId = itemRoster.EquipmentElement.Item.StringId,
                TargetSettlement = targetSettlement,
                DiffPrice = bestPrice,
                ItemRosterElement = itemRoster
            };
        }

        /// <summary>
        /// 进入黑市
        /// </summary>
        /// <param name="args"></param>

        private void BlackMarketConsequence(MenuCallbackArgs args)
        {
            OpenTrade();
        }


        /// <summary>
        /// Empties a roster by subtracting each element's own amount from a copy taken first. The
        /// copy is needed because the roster changes while the loop runs; for example, an element
        /// of 5 gets AddToCounts of -5 and ends at 0.
        /// </summary>
        public void RemoveAllItems(ItemRoster items)
        {
            ItemRosterElement[] copyOfAllElements = items.GetCopyOfAllElements();
            items.RemoveZeroCounts();
            for (int i = 0; i < copyOfAllElements.Length; i++)
            {
                items.AddToCounts(copyOfAllElements[i].EquipmentElement, -copyOfAllElements[i].Amount);
            }
        }

        private void OpenTrade()
        {
            // The town's gold is captured before anything changes, so the close callback and the
            // catch block can restore it.
            int playerMoney = Settlement.CurrentSettlement.GetComponent<Town>().Gold;
            ItemRoster townRoster = Settlement.CurrentSettlement.Town.Owner.ItemRoster;

            // A snapshot of the owner's roster, taken before the roster is emptied, so its items
            // can be restored after trading.
            ItemRosterElement [] tmpRoster = townRoster.GetCopyOfAllElements();

            try
            {
                // The stash is rebuilt here, on every opening of the shop.
                Init();
                LocationEncounter locationEncounter = PlayerEncounter.LocationEncounter;
                Settlement currentSettlement = Settlement.CurrentSettlement;
                // A new PartyBase for the settlement acts as the trade partner, and the clan
                // leader is set as its owner.
                party = new PartyBase(currentSettlement);
                this.party.Owner = Settlement.CurrentSettlement.OwnerClan.Leader;


                // ChangeGold is given the difference between 9999999 and the current gold, which
                // sets the town's gold to exactly 9999999 for the trade.
                this.party.Settlement.GetComponent<Town>().ChangeGold(9999999 - this.party.Settlement.GetComponent<Town>().Gold);

                // Passes the town owner's roster to LogicArms.SetNotPublicPro under the property
                // name ItemRoster. The steps below then work on party.ItemRoster.
                LogicArms.SetNotPublicPro(party, "ItemRoster", townRoster);

                // Clears the roster so that only stash goods are offered.
                RemoveAllItems(party.ItemRoster);



                // Adds stash elements with a positive amount that are not already in the roster.
                foreach (ItemRosterElement itemRoster in stash)
                {
                    if (itemRoster.Amount > 0 && !itemRoster.IsEmpty && !party.ItemRoster.Contains(itemRoster))
                    {

                        party.ItemRoster.AddToCounts(itemRoster.EquipmentElement, itemRoster.Amount);
                    }
                }

                // The delegate runs when the trade screen closes and undoes the setup, so
                // everything it reads must still be valid at that point.
                InventoryManager.OpenScreenAsTrade(party.ItemRoster, (this.party.Settlement.Town as SettlementComponent), InventoryManager.InventoryCategoryType.None, delegate () {
                    // Calls the campaign's FinalizeParty method by name, passing the temporary
                    // party.
                    LogicArms.InvokeNonPublicMethod(Campaign.Current, "FinalizeParty", new object[]
                    {
                        this.party,

                    });

                    // Resets the town's gold to the value captured at the start, using the same
                    // difference trick as during setup.
                    this.party.Settlement.GetComponent<Town>().ChangeGold(playerMoney - this.party.Settlement.GetComponent<Town>().Gold);

                    // Removes whatever is left from the trade before the snapshot is put back.
                    RemoveAllItems(Settlement.CurrentSettlement.Town.Owner.ItemRoster);

                    // Items that are still in party.ItemRoster are skipped when the snapshot is
                    // restored.
                    foreach (ItemRosterElement itemRoster in tmpRoster)
                    {
                        if (itemRoster.Amount > 0 && !itemRoster.IsEmpty && !party.ItemRoster.Contains(itemRoster))
                        {
                            Settlement.CurrentSettlement.Town.Owner.ItemRoster.AddToCounts(itemRoster.EquipmentElement, itemRoster.Amount);
                        }
                    }
                });
            }
            catch (Exception)
            {
                // If setup fails, the error is shown and the gold and snapshot are restored. The
                // roster is not emptied first in this path.
                InformationManager.DisplayMessage(new InformationMessage("打开军火界面失败", Colors.Red));
                Settlement.CurrentSettlement.GetComponent<Town>().ChangeGold(playerMoney - Settlement.CurrentSettlement.GetComponent<Town>().Gold);
                foreach (ItemRosterElement itemRoster in tmpRoster)
                {
                    if (itemRoster.Amount > 0 && !itemRoster.IsEmpty && !party.ItemRoster.Contains(itemRoster))
                    {
                        Settlement.CurrentSettlement.Town.Owner.ItemRoster.AddToCounts(itemRoster.EquipmentElement, itemRoster.Amount);
                    }
                }
            }

        }

        /// <summary>
        /// Nothing is saved; the stash and party are rebuilt each time the shop opens.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            
        }
    }
}
