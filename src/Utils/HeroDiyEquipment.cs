/*
 * Opens the game's trade-mode inventory screen so the player can edit one hero's equipment from a
 * temporary stock of five copies of each equipment item. Create builds the stash and then opens
 * the screen. Before the state is pushed, the player's valid, non-goods, non-crafted items get
 * their ItemType set to Invalid, with the original types kept in a dictionary. When the screen's
 * done logic runs, OnTradeCompleted restores those types and removes from the party roster what
 * GetExtraItems finds beyond a backup taken before opening.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using static TaleWorlds.CampaignSystem.Inventory.InventoryLogic;

namespace ArmsDealer.Utils
{
    public class HeroDiyEquipment
    {
        /// <summary>
        /// Items offered on the left side of the editor, rebuilt on each Create.
        /// </summary>
        private ItemRoster _stash;
       
        /// <summary>
        /// Temporary party holding the stash for the screen, set to null when the trade completes.
        /// </summary>
        private PartyBase _leftParty;
       
        private int _woundedNumber;

        /// <summary>
        /// OpenTrade reads Settlement.CurrentSettlement.Town.MarketData; when that throws, the
        /// catch shows an error message instead of opening the screen.
        /// </summary>
        public void Create(Hero hero)
        {
            InitStashItem();
            OpenTrade(hero);
        }

        private void InitStashItem()
        {
            _stash = new ItemRoster();
            AddItems();
        }

        private void AddItems()
        {
            // Every item object that ADUtils.IsEquipment accepts gets an entry of five, so the
            // stock does not depend on what the player or town holds.
            foreach (var item in Items.All)
            {
                
                if (ADUtils.IsEquipment(item))
                {
                    // 20250113任命编辑装备的物品数量调整为 5
                    
                    _stash.Add(new ItemRosterElement(item, 5));
                }
            }
        }

        private void OpenTrade(Hero hero)
        {
            if (!hero.HasMet)
            {
                hero.SetHasMet();
            }

            // Copy of the player's items before editing; OnTradeCompleted compares the roster
            // against it to find what the editing added.
            ItemRoster backupPlayerItemRoster = new ItemRoster(MobileParty.MainParty.ItemRoster);
            // 保存原始的 ItemType
            Dictionary<ItemRosterElement, ItemObject.ItemTypeEnum> originalItemTypes = new Dictionary<ItemRosterElement, ItemObject.ItemTypeEnum>();

            try
            {
                // A fresh party tied to the current settlement gives the stash its own roster,
                // apart from the town's.
                _leftParty = new PartyBase(Settlement.CurrentSettlement);
                
                foreach (var item in _stash)
                {
                    // Skips empty entries and any the roster already contains, so each stash entry
                    // is added at most once.
                    if (item.Amount > 0 && !item.IsEmpty && !_leftParty.ItemRoster.Contains(item))
                    {
                        _leftParty.ItemRoster.AddToCounts(item.EquipmentElement, item.Amount);
                    }
                }


                foreach (var item in MobileParty.MainParty.ItemRoster)
                {
                    if (item.Amount > 0)
                    {
                        EquipmentElement equipmentElement = item.EquipmentElement;
                        // Only valid equipment that is neither player-crafted nor trade goods is
                        // marked; goods and crafted items keep their real type.
                        if (!equipmentElement.Equals(EquipmentElement.Invalid) && 
                            equipmentElement.Item.ItemType != ItemObject.ItemTypeEnum.Invalid &&
                            !equipmentElement.Item.IsCraftedByPlayer &&
                            equipmentElement.Item.ItemType != ItemObject.ItemTypeEnum.Goods)
                        {
                            //  储存现在的 ItemType
                            originalItemTypes.Add(item, equipmentElement.Item.ItemType);

                            // ItemType is set on the shared ItemObject, so every stack of that
                            // item reads Invalid until RestoreOriginalItemTypes runs.
                            LogicArms.SetNonPublicProperty(equipmentElement.Item, "ItemType", ItemObject.ItemTypeEnum.Invalid);
                        }
                    }
                }


                // The member roster holds only the hero, so the screen edits that one character's
                // equipment.
                TroopRoster rightRoster = new TroopRoster(MobileParty.MainParty.Party);
                rightRoster.AddToCounts(hero.CharacterObject, 1, false, 0, 0, true, -1);

                InventoryState inventoryState = Game.Current.GameStateManager.CreateState<InventoryState>();
                inventoryState.InventoryMode = InventoryScreenHelper.InventoryMode.Trade;

                // Initialize gets the stash roster on the left and the player's item roster on the
                // right, in trade mode with the current town's market data.
                InventoryLogic inventoryLogic = new InventoryLogic(null);

                inventoryLogic.Initialize(_leftParty.ItemRoster, MobileParty.MainParty.ItemRoster, rightRoster, true, false,
                                         hero.CharacterObject, InventoryScreenHelper.InventoryCategoryType.All, Settlement.CurrentSettlement.Town.MarketData, false,
                                         inventoryState.InventoryMode, new TextObject("{=ad_EditEquipment}编辑装备"), null, null);

                inventoryState.InventoryLogic = inventoryLogic;



                // 使用回调方法
                inventoryState.DoneLogicExtrasDelegate = () =>
                {
                    // The captured backup and type dictionary are handed over, so restoration uses
                    // the same objects recorded before the screen opened.
                    OnTradeCompleted(hero, backupPlayerItemRoster, originalItemTypes);
                };

                Game.Current.GameStateManager.PushState(inventoryState);
            }
            catch (Exception)
            {
                
                // On a failure before the screen is pushed, the types already changed are put back
                // so no item stays Invalid.
                InformationManager.DisplayMessage(new InformationMessage("打开自定义界面失败", Colors.Red));
                // 恢复 ItemType
                RestoreOriginalItemTypes(originalItemTypes);
            }
        }


        private void OnTradeCompleted(Hero hero, ItemRoster backupPlayerItemRoster, Dictionary<ItemRosterElement, ItemObject.ItemTypeEnum> originalItemTypes)
        {
            // Exceptions are swallowed, so a failure here leaves the roster as it is, with no
            // message.
            try
            {
                _leftParty = null;

                // 恢复 ItemType
                RestoreOriginalItemTypes(originalItemTypes);

                // 找出装备前后的物品列表
                var extraItems = GetExtraItems(backupPlayerItemRoster, MobileParty.MainParty.ItemRoster);


                // 去掉临时给 hero 的物品
                foreach (var item in extraItems)
                {
                    // Entries reported by GetExtraItems are taken out of the player's roster so
                    // stash items do not stay with the party.
                    if (MobileParty.MainParty.ItemRoster.Contains(item))
                    {
                        MobileParty.MainParty.ItemRoster.Remove(item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each recorded element has its type put back directly on its shared item object.
        /// </summary>
        private void RestoreOriginalItemTypes(Dictionary<ItemRosterElement, ItemObject.ItemTypeEnum> originalItemTypes)
        {

            foreach (var item in originalItemTypes)
            {
                ItemRosterElement diyEquipment = item.Key;
                LogicArms.SetNonPublicProperty(diyEquipment.EquipmentElement.Item, "ItemType", item.Value);
            }
        }

        private void RemoveTemporaryHeroFromRoster(CharacterObject troopCharacterObject)
        {
            TroopRoster tR = MobileParty.MainParty.MemberRoster;

            foreach (TroopRosterElement i in tR.GetTroopRoster())
            {
                if (i.Character.StringId.Equals(troopCharacterObject.StringId))
                {
                    tR.RemoveTroop(i.Character);
                    break;
                }
            }
        }

        /// <summary>
        /// 找出装备前后的物品列表
        /// </summary>
        /// <param name="backupRoster"></param>
        /// <param name="currentRoster"></param>
        /// <returns></returns>
        private List<ItemRosterElement> GetExtraItems(ItemRoster backupRoster, ItemRoster currentRoster)
        {
            List<ItemRosterElement> extraItems = new List<ItemRosterElement>();
            // With an empty backup every current entry counts as extra, since the player held
            // nothing before.
            if (backupRoster.Count == 0)
            {
                extraItems.AddRange(currentRoster);
            }
            else
            {

                // Each current entry is compared with every backup entry, so an entry absent from
                // the backup is added once per non-empty backup entry and may appear more than
                // once in the list.
                foreach (var item in backupRoster)
                {
                    foreach (var item2 in currentRoster)
                    {
                        if (!item.IsEmpty && !item2.IsEmpty && !backupRoster.Contains(item2))
                        {
                            extraItems.Add(item2);
                        }

                        if (!item.IsEmpty && !item2.IsEmpty)
                        {
                            EquipmentElement equipmentElement = item.EquipmentElement;
                            EquipmentElement equipmentElement2 = item2.EquipmentElement;

                            // For the same item and modifier whose count grew, the difference is
                            // subtracted back: backup 3 and current 5 give amount 3 - 5 = -2, and
                            // AddToCounts brings the current count back to 3.
                            if (equipmentElement.Item.Equals(equipmentElement2.Item) &&
                                equipmentElement.ItemModifier == equipmentElement2.ItemModifier &&
                                item.Amount < item2.Amount)
                            {
                                int amount = item.Amount - item2.Amount;
                                currentRoster.AddToCounts(equipmentElement2, amount);
                            }

                        }

                    }
                }
            }
            return extraItems;
        }



    }    
}
