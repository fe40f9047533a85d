/*
 * Lets the player re-equip one custom troop through the game's trade inventory screen, with the
 * troop picked by index into MainTroopLogic's lists. Create binds a temporary Hero (_hero) to the
 * troop's character, adds one extra copy of that troop to the main party and fills _stash with
 * settlement-culture items in a tier window. OpenTrade then pushes the inventory screen, with
 * _stash on one side and the party inventory on the other. While the screen is open, party items
 * the troop may not pick are retyped as Invalid. When the done delegate runs, it copies the edited
 * equipment back onto the character, reconciles MainTroopLogic.instance.roster against a snapshot
 * of the party inventory, restores the item types and undoes the extra troop, the hero link and
 * the wounded count; a failure while opening undoes the same changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace ArmsDealer
{
    public class DIYEquipment
    {
        private ItemRoster _stash = null;
        /// <summary>
        /// Hero built here rather than taken from the campaign. It stands in as the troop
        /// character's hero while the screen is open, and is marked Dead and uninitialized once the
        /// screen is done.
        /// </summary>
        private Hero _hero = new Hero();
        private PartyBase _party;
        /// <summary>
        /// Troop tier, set in Create. OpenTrade hides party items whose tier exceeds it.
        /// </summary>
        private int _tier = 0;
        /// <summary>
        /// Wounded count of this troop in the main party, read before Create adds its extra copy.
        /// It is written back to the roster slot after that copy is removed.
        /// </summary>
        private int _woundedNumber = 0;
        /// <summary>
        /// Order matters: Init fills _stash before OpenTrade reads it. The character's _heroObject
        /// and the extra troop are also set before the screen opens, because both the done delegate
        /// and the failure path in OpenTrade undo them.
        /// </summary>
        public void Create(Settlement settlement, int index)
        {
            Init(settlement, index);
            MBReadOnlyList<Hero> _heroes = (MBReadOnlyList<Hero>)LogicArms.GetNotPublicVar(Campaign.Current, "_heroes");
            // Reads the wounded count before the extra copy is added at the end of this method; if
            // several entries match, the last one wins.
            foreach (TroopRosterElement rosterElement in MobileParty.MainParty.MemberRoster)
            {
                if (rosterElement.Character.StringId.Equals(MainTroopLogic.AD_DIY_TROOP_ID[index]))
                {
                    _woundedNumber = rosterElement.WoundedNumber;
                }
            }
            MBObjectManager instance = MBObjectManager.Instance;
            _tier = MainTroopLogic.instance.character[index].Tier;
            // When properties equals string.Empty, the body is taken from the character itself.
            // Otherwise the entry at index is parsed, and the hero's body is left unset when
            // parsing fails or yields BodyProperties.Default.
            if (MainTroopLogic.instance.properties.Equals(string.Empty))
            {
                BodyProperties properties = MainTroopLogic.instance.character[index].GetBodyProperties(null);
                LogicArms.SetNotPublicPro(_hero, "StaticBodyProperties", properties.StaticProperties);
                _hero.Weight = properties.DynamicProperties.Weight;
                _hero.Build = properties.DynamicProperties.Build;
            }
            else
            {
                BodyProperties bodyProperties = BodyProperties.Default;
                if (BodyProperties.FromString(MainTroopLogic.instance.properties[index], out bodyProperties) && bodyProperties != BodyProperties.Default)
                {
                    LogicArms.SetNotPublicPro(_hero, "StaticBodyProperties", bodyProperties.StaticProperties);
                    _hero.Weight = bodyProperties.DynamicProperties.Weight;
                    _hero.Build = bodyProperties.DynamicProperties.Build;
                }
            }
            _hero.SetCharacterObject(MainTroopLogic.instance.character[index]);
            _hero.StringId = MainTroopLogic.AD_DIY_TROOP_ID[index];
            _hero.UpdatePlayerGender(MainTroopLogic.instance.character[index].IsFemale);
            // Only the first battle set and the first civilian set go to the hero. A character
            // with no set of a kind gets an empty Equipment for it.
            List<Equipment> list = MainTroopLogic.instance.character[index].AllEquipments.Where(e => !e.IsCivilian).ToList();
            List<Equipment> list2 = MainTroopLogic.instance.character[index].AllEquipments.Where(e => e.IsCivilian).ToList();
            Equipment battleEquipment = new Equipment();
            if (!list.IsEmpty())
            {
                battleEquipment = list[0];
            }
            Equipment civilianEquipment = new Equipment();
            if (!list2.IsEmpty())
            {
                civilianEquipment = list2[0];
            }
            // The hero receives Clone(false) of each set. The done delegate later reads the sets
            // back through _hero.CharacterObject.AllEquipments.
            LogicArms.SetNotPublicPro(_hero, "BattleEquipment", battleEquipment.Clone(false));
            LogicArms.SetNotPublicPro(_hero, "CivilianEquipment", civilianEquipment.Clone(false));

            // Clan and PartyBelongedTo are cleared, and the character's _heroObject is pointed at
            // _hero so the troop character resolves to this hero during the screen. Both exits in
            // OpenTrade set _heroObject back to null.
            _hero.Clan = null;
            LogicArms.SetNotPublicPro(_hero, "PartyBelongedTo", null);
            LogicArms.SetNotPublicVar(MainTroopLogic.instance.character[index], "_heroObject", _hero);
            // Extra copy of the troop, removed later by RemoveAddedTroop in either the done
            // delegate or the failure path.
            MobileParty.MainParty.AddElementToMemberRoster(MainTroopLogic.instance.character[index], 1);
            OpenTrade(settlement, index);
        }

        private void Init(Settlement settlement, int index)
        {
            _stash = new ItemRoster();
            AddItems(settlement, index);
        }
        /// <summary>
        /// Shifts the Tier enum value by one, so an item whose Tier value is 2 counts as tier 3
        /// when compared with a troop's Tier.
        /// </summary>
        private int GetItemTier(ItemObject itemObj)
        {
            return (int)itemObj.Tier + 1;
        }
        /// <summary>
        /// Keeps items in a three-tier window ending at the troop's tier: for a tier 4 troop, item
        /// tiers 2, 3 and 4 pass, while tiers 1 and 5 do not. The item must also share the
        /// settlement's culture, unless it is a horse harness with no culture, and must not be the
        /// type cast from 31.
        /// </summary>
        private void AddItems(Settlement settlement, int index)
        {
            foreach (ItemObject itemObj in ItemObject.All)
            {
                int tier = GetItemTier(itemObj);
                if (tier <= MainTroopLogic.instance.character[index].Tier && tier > (MainTroopLogic.instance.character[index].Tier - 3)
                    && itemObj.ItemType != (ItemObject.ItemTypeEnum)31
                    && (itemObj.Culture == settlement.Culture || (itemObj.Culture == null && itemObj.ItemType == ItemObject.ItemTypeEnum.HorseHarness)))
                {
                    _stash.Add(new ItemRosterElement(itemObj));
                }
            }
        }
        /// <summary>Takes out of the party the one copy of the troop that Create added.</summary>
        private static void RemoveAddedTroop(int index)
        {
            TroopRoster memberRoster = MobileParty.MainParty.MemberRoster;
            foreach (TroopRosterElement troopRosterElement in memberRoster)
            {
                if (troopRosterElement.Character.StringId.Equals(MainTroopLogic.AD_DIY_TROOP_ID[index]))
                {
                    memberRoster.RemoveTroop(troopRosterElement.Character, 1, default(UniqueTroopDescriptor));
                    break;
                }
            }
        }

        private void OpenTrade(Settlement settlement, int index)
        {
            // Roster built from the party inventory before anything is added to it. The done
            // delegate compares the inventory left by the screen against this snapshot to find
            // what the troop took.
            ItemRoster roster = new ItemRoster(MobileParty.MainParty.ItemRoster);
            // originItem keeps the original ItemType of each party entry retyped below, keyed by
            // its roster element. copiedItems lists troop items pushed into the party inventory,
            // so the failure path can take them out again.
            var originItem = new Dictionary<ItemRosterElement, ItemObject.ItemTypeEnum>();
            var copiedItems = new List<ItemRosterElement>();
            try
            {
                LocationEncounter locationEncounter = PlayerEncounter.LocationEncounter;
                // Throwaway party for the settlement holding one copy of the troop. It supplies
                // the member roster passed to Initialize, and the done delegate passes it to
                // FinalizeParty.
                _party = new PartyBase(settlement);
                _party.AddElementToMemberRoster(MainTroopLogic.instance.character[index], 1);
                foreach (ItemRosterElement itemRosterElement in _stash)
                {
                    if (itemRosterElement.Amount > 0 && !itemRosterElement.IsEmpty
                        && !_party.ItemRoster.Contains(itemRosterElement))
                    {
                        _party.ItemRoster.AddToCounts(itemRosterElement.EquipmentElement, itemRosterElement.Amount);
                    }
                }
                // Items already stored for this troop are merged into the party inventory so they
                // can be equipped again. The done delegate later moves what the party holds back
                // into the troop's roster.
                foreach (ItemRosterElement itemRosterElement in MainTroopLogic.instance.roster)
                {
                    if (itemRosterElement.Amount > 0 && !itemRosterElement.IsEmpty)
                    {
                        MobileParty.MainParty.ItemRoster.AddToCounts(itemRosterElement.EquipmentElement, itemRosterElement.Amount);
                        copiedItems.Add(itemRosterElement);
                    }
                }
                // Goods and any item above the troop's tier get their ItemType set to Invalid.
                // Example: with _tier 3, an item whose GetItemTier is 4 is retyped and one of tier
                // 3 is not. The change is made on the ItemObject itself, so it has to be undone in
                // the done delegate or in the failure path.
                foreach (ItemRosterElement itemRosterElement in MobileParty.MainParty.ItemRoster)
                {
                    if (itemRosterElement.Amount > 0 && !itemRosterElement.EquipmentElement.Equals(EquipmentElement.Invalid)
                       && itemRosterElement.EquipmentElement.Item.ItemType != ItemObject.ItemTypeEnum.Invalid
                       && (itemRosterElement.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.Goods
                       || GetItemTier(itemRosterElement.EquipmentElement.Item) > _tier))
                    {
                        originItem.Add(itemRosterElement, itemRosterElement.EquipmentElement.Item.ItemType);
                        LogicArms.SetNotPublicPro(itemRosterElement.EquipmentElement.Item, "ItemType", ItemObject.ItemTypeEnum.Invalid);
                    }
                }
                // The manager's mode and logic fields are set to this trade logic before the logic
                // is initialized and pushed.
                LogicArms.SetNotPublicVar(InventoryManager.Instance, "_currentMode", InventoryMode.Trade);
                InventoryLogic inventoryLogic = new InventoryLogic(Campaign.Current);
                LogicArms.SetNotPublicVar(InventoryManager.Instance, "_inventoryLogic", inventoryLogic);
                // Passes _stash as the left roster and the party inventory as the right, with
                // trading on and the troop's character selected from _party's member roster.
                inventoryLogic.Initialize(_stash, MobileParty.MainParty.ItemRoster, _party.MemberRoster,
                    true, false, MainTroopLogic.instance.character[index],
                    InventoryManager.InventoryCategoryType.All, settlement.Town.MarketData,
                    false, new TextObject("自定义装备"));
                // Runs when the inventory logic reports done; every later step works on the
                // rosters as the screen left them.
                inventoryLogic.SetDoneLogicDelegate(delegate
                {
                    try
                    {
                        LogicArms.InvokeNonPublicMethod(Campaign.Current, "FinalizeParty", _party);
                        // Restores every item retyped before the screen opened, before the rosters
                        // are compared.
                        foreach (ItemRosterElement itemRosterElement in originItem.Keys)
                        {
                            ItemObject.ItemTypeEnum itemTypeEnum = ItemObject.ItemTypeEnum.Goods;
                            originItem.TryGetValue(itemRosterElement, out itemTypeEnum);
                            LogicArms.SetNotPublicPro(itemRosterElement.EquipmentElement.Item, "ItemType", itemTypeEnum);
                        }
                        // Entries collected here are removed from the party inventory near the
                        // end, after their contents have been recorded in the troop's roster.
                        var itemRosterElementsEdit = new List<ItemRosterElement>();
                        // With an empty snapshot, every party entry left after the screen is
                        // treated as the troop's. For each one, the troop roster's first entry
                        // with the same item is dropped and the party entry is added in its place.
                        if (roster.Count == 0)
                        {
                            foreach (ItemRosterElement _item in MobileParty.MainParty.ItemRoster)
                            {
                                itemRosterElementsEdit.Add(_item);
                                foreach (ItemRosterElement itemRosterElement2 in MainTroopLogic.instance.roster)
                                {
                                    if (!itemRosterElement2.IsEmpty && itemRosterElement2.EquipmentElement.Item.Equals(_item.EquipmentElement.Item))
                                    {
                                        MainTroopLogic.instance.roster.Remove(itemRosterElement2, true);
                                        break;
                                    }
                                }
                                MainTroopLogic.instance.roster.Add(_item);
                            }
                        }
                        else
                        {
                            // Otherwise, each post-screen entry not found in the snapshot is moved
                            // into the troop roster in the same way; this check runs once per
                            // snapshot entry.
                            foreach (ItemRosterElement itemRosterElement in roster)
                            {
                                foreach (ItemRosterElement _item in MobileParty.MainParty.ItemRoster)
                                {
                                    if (!itemRosterElement.IsEmpty && !_item.IsEmpty && !roster.Contains(_item))
                                    {
                                        itemRosterElementsEdit.Add(_item);
                                        foreach (ItemRosterElement itemRosterElement2 in MainTroopLogic.instance.roster)
                                        {
                                            if (!itemRosterElement2.IsEmpty && itemRosterElement2.EquipmentElement.Item.Equals(_item.EquipmentElement.Item))
                                            {
                                                MainTroopLogic.instance.roster.Remove(itemRosterElement2, true);
                                                break;
                                            }
                                        }
                                        MainTroopLogic.instance.roster.Add(_item);
                                    }
                                    // Same item and modifier with a larger count than in the
                                    // snapshot: the increase belongs to the troop. Example:
                                    // snapshot 2, now 5, gives 3. The party normally holds at
                                    // least 3, so AddToCounts(..., 2 - 5) brings it back to 2, and
                                    // the troop roster's entry for that item is replaced by a
                                    // count of 3. If the party holds fewer than 3 of the item, the
                                    // whole entry is queued for removal instead.
                                    if (!itemRosterElement.IsEmpty && !_item.IsEmpty
                                        && itemRosterElement.EquipmentElement.Item.Equals(_item.EquipmentElement.Item)
                                        && itemRosterElement.EquipmentElement.ItemModifier == _item.EquipmentElement.ItemModifier
                                        && itemRosterElement.Amount < _item.Amount)
                                    {
                                        if (MobileParty.MainParty.ItemRoster.GetItemNumber(_item.EquipmentElement.Item) < _item.Amount - itemRosterElement.Amount)
                                        {
                                            itemRosterElementsEdit.Add(_item);
                                        }
                                        else
                                        {
                                            MobileParty.MainParty.ItemRoster.AddToCounts(_item.EquipmentElement, itemRosterElement.Amount - _item.Amount);
                                        }
                                        foreach (ItemRosterElement troopItem in MainTroopLogic.instance.roster)
                                        {
                                            if (!troopItem.IsEmpty && troopItem.EquipmentElement.Item.Equals(itemRosterElement.EquipmentElement.Item))
                                            {
                                                MainTroopLogic.instance.roster.Remove(troopItem, true);
                                                break;
                                            }
                                        }
                                        MainTroopLogic.instance.roster.AddToCounts(_item.EquipmentElement, _item.Amount - itemRosterElement.Amount);
                                    }
                                }
                            }
                        }

                        // _hero.CharacterObject is the troop character bound in Create. Its sets
                        // are copied into a new list that becomes both the stored equipment in
                        // MainTroopLogic and the character's _equipments and read-only list.
                        List<Equipment> equipments = _hero.CharacterObject.AllEquipments.ToList();
                        // Retires the temporary hero: its occupied events are cleared and its
                        // state is set to Dead.
                        foreach (string str in _hero.GetHeroOccupiedEvents())
                        {
                            _hero.RemoveEventFromOccupiedHero(str);
                        }
                        LogicArms.SetNotPublicVar(_hero, "_heroState", Hero.CharacterStates.Dead);
                        List<Equipment> equipments2 = new List<Equipment>();
                        foreach (Equipment equipment in equipments)
                        {
                            equipments2.Add(equipment);
                        }
                        MainTroopLogic.instance.SetEquipment(index, equipments2);
                        LogicArms.SetNotPublicVar(MainTroopLogic.instance.character[index], "_equipments", equipments2);
                        MBReadOnlyList<Equipment> equipmentsAsReadOnlyList = equipments2.GetReadOnlyList<Equipment>();
                        LogicArms.SetNotPublicVar(MainTroopLogic.instance.character[index], "_equipmentsAsReadOnlyList", equipmentsAsReadOnlyList);
                        // Unbinds the hero before the extra troop copy is removed and the troop
                        // tag is refreshed.
                        LogicArms.SetNotPublicVar(MainTroopLogic.instance.character[index], "_heroObject", null);
                        RemoveAddedTroop(index);
                        MainTroopLogic.instance.UpdateMyTroopsTag(index);
                        // Finds the slot by index in the roster's data array so
                        // SetElementWoundedNumber can restore the count saved in Create; only the
                        // first matching slot is changed.
                        for (int i = 0; i < MobileParty.MainParty.MemberRoster.Count; i++)
                        {
                            TroopRosterElement element
                                = ((TroopRosterElement[])LogicArms.GetNotPublicVar(MobileParty.MainParty.MemberRoster, "data"))[i];
                            if (element.Character.StringId.Equals(MainTroopLogic.AD_DIY_TROOP_ID[index]))
                            {
                                MobileParty.MainParty.MemberRoster.SetElementWoundedNumber(i, _woundedNumber);
                                break;
                            }
                        }
                        LogicArms.SetNotPublicPro(_hero, "IsInitialized", false);
                        // Queued entries are now recorded in the troop roster, so they are taken
                        // out of the party inventory; entries no longer present are skipped.
                        foreach (ItemRosterElement itemRosterElement in itemRosterElementsEdit)
                        {
                            if (MobileParty.MainParty.ItemRoster.Contains(itemRosterElement))
                            {
                                MobileParty.MainParty.ItemRoster.Remove(itemRosterElement, true);
                            }
                        }
                        // Anything sold on the screen is subtracted from the troop roster when the
                        // roster contains it.
                        foreach ((ItemRosterElement item, int _) in inventoryLogic.GetSoldItems())
                        {
                            if (MainTroopLogic.instance.roster.Contains(item))
                            {
                                MainTroopLogic.instance.roster.AddToCounts(item.EquipmentElement, -item.Amount);
                            }
                        }
                        ADInfo.Display("部队完成换装", "");
                    }
                    catch (Exception ex)
                    {
                        LogicArms.instance.ShowException(ex, "自定义装备失败");
                        LogicArms.SetNotPublicPro(_hero, "IsInitialized", false);
                        LogicArms.SetNotPublicVar(MainTroopLogic.instance.character[index], "_heroObject", null);
                    }
                });
                // The delegate above runs only after this state is pushed and the player finishes
                // the screen.
                InventoryState inventoryState = Game.Current.GameStateManager.CreateState<InventoryState>();
                inventoryState.InitializeLogic(inventoryLogic);
                Game.Current.GameStateManager.PushState(inventoryState);
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage("打开自定义界面失败", Colors.Red));
                foreach (ItemRosterElement itemRosterElement in originItem.Keys)
                {
                    foreach (ItemRosterElement item in MobileParty.MainParty.ItemRoster)
                    {
                        if (itemRosterElement.Equals(item))
                        {
                            ItemObject.ItemTypeEnum itemTypeEnum = ItemObject.ItemTypeEnum.Goods;
                            originItem.TryGetValue(itemRosterElement, out itemTypeEnum);
                            LogicArms.SetNotPublicPro(item.EquipmentElement.Item, "ItemType", itemTypeEnum);
                            break;
                        }
                    }
                }
                foreach (ItemRosterElement itemRosterElement in copiedItems)
                {
                    MobileParty.MainParty.ItemRoster.AddToCounts(itemRosterElement.EquipmentElement, -itemRosterElement.Amount);
                }
                RemoveAddedTroop(index);
                for (int i = 0; i < MobileParty.MainParty.MemberRoster.Count; i++)
                {
                    TroopRosterElement element
                                = ((TroopRosterElement[])LogicArms.GetNotPublicVar(MobileParty.MainParty.MemberRoster, "data"))[i];
                    if (element.Character.StringId.Equals(MainTroopLogic.AD_DIY_TROOP_ID[index]))
                    {
                        MobileParty.MainParty.MemberRoster.SetElementWoundedNumber(i, _woundedNumber);
                        break;
                    }
                }
                LogicArms.SetNotPublicPro(_hero, "IsInitialized", false);
                LogicArms.SetNotPublicVar(MainTroopLogic.instance.character[index], "_heroObject", null);
            }
        }
    }
}
