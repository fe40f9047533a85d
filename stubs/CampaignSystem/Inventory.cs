// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public enum InventoryMode
    {
        Default,
        Trade,
        Stash
    }

    /// <summary>The inventory screen in use: its mode and its logic.</summary>
    public class InventoryManager
    {
        public enum InventoryCategoryType
        {
            None,
            All,
            HorseCategory
        }

        public static InventoryManager Instance { get; } = new InventoryManager();

        private InventoryMode _currentMode;
        private InventoryLogic _inventoryLogic;

        public InventoryMode CurrentMode => _currentMode;

        public InventoryLogic InventoryLogic => _inventoryLogic;

        /// <summary>
        /// Opens the trade screen with a settlement's merchant: the given goods on the left, the
        /// player's party on the right, prices from the town's market, the settlement's gold paying
        /// for what the player sells.
        /// </summary>
        public static void OpenScreenAsTrade(ItemRoster leftRoster, SettlementComponent settlementComponent,
            InventoryCategoryType merchantItemType = InventoryCategoryType.None, Action doneLogicExtrasDelegate = null)
        {
            InventoryLogic inventoryLogic = new InventoryLogic(Campaign.Current, settlementComponent.Owner);
            inventoryLogic.Initialize(leftRoster, MobileParty.MainParty.ItemRoster, MobileParty.MainParty.MemberRoster, true, true,
                CharacterObject.PlayerCharacter, merchantItemType, (settlementComponent as Town)?.MarketData, false, settlementComponent.Name);
            inventoryLogic.SetDoneLogicDelegate(doneLogicExtrasDelegate);
            Instance._currentMode = InventoryMode.Trade;
            Instance._inventoryLogic = inventoryLogic;
            InventoryState inventoryState = Game.Current.GameStateManager.CreateState<InventoryState>();
            inventoryState.InitializeLogic(inventoryLogic);
            Game.Current.GameStateManager.PushState(inventoryState);
        }
    }

    /// <summary>
    /// The inventory screen as two item rosters: the left (the other side, or a stash) and the
    /// right (the player's). The player moves items between them, then presses Done.
    /// </summary>
    public class InventoryLogic
    {
        private Action _doneLogicDelegate;

        public Campaign Campaign { get; }

        public PartyBase OtherParty { get; }

        public ItemRoster LeftItemRoster { get; private set; }

        public ItemRoster RightItemRoster { get; private set; }

        public TroopRoster RightMemberRoster { get; private set; }

        public IMarketData MarketData { get; private set; }

        /// <summary>Whether moving items buys and sells them.</summary>
        public bool IsTrading { get; private set; }

        /// <summary>The character whose equipment the screen shows; only a hero's can be changed.</summary>
        public CharacterObject InitialCharacterOfRightRoster { get; private set; }

        public TextObject LeftRankName { get; private set; }

        private readonly List<(ItemRosterElement, int)> _soldItems = new List<(ItemRosterElement, int)>();

        public InventoryLogic(Campaign campaign, PartyBase otherParty = null)
        {
            Campaign = campaign;
            OtherParty = otherParty;
        }

        public void Initialize(ItemRoster leftItemRoster, ItemRoster rightItemRoster, TroopRoster rightMemberRoster, bool isTrading,
            bool isSpecialActionsPermitted, CharacterObject initialCharacterOfRightRoster, InventoryManager.InventoryCategoryType merchantItemType,
            IMarketData marketData, bool useBasePrices, TextObject leftRankName = null)
        {
            LeftItemRoster = leftItemRoster;
            RightItemRoster = rightItemRoster;
            RightMemberRoster = rightMemberRoster;
            MarketData = marketData;
            IsTrading = isTrading;
            InitialCharacterOfRightRoster = initialCharacterOfRightRoster;
            LeftRankName = leftRankName;
        }

        /// <summary>The price of one item on this screen: the market's, else the item's value.</summary>
        public int GetItemPrice(ItemObject item, bool isSelling)
        {
            return MarketData is TownMarketData townMarketData ? townMarketData.GetPrice(item, MobileParty.MainParty, isSelling, OtherParty) : item.Value;
        }

        /// <summary>The settlement whose gold pays for what the player sells, if the other side is one.</summary>
        private SettlementComponent Merchant => OtherParty?.Settlement == null ? null : (SettlementComponent)OtherParty.Settlement.Town ?? OtherParty.Settlement.Village;

        /// <summary>
        /// Moves that many of the item from one roster to the other. While trading, the player pays
        /// for what comes to the right and is paid for what goes to the left; false (and nothing
        /// moves) when the buyer cannot pay. An item of type Invalid does not show on the screen and
        /// does not move.
        /// </summary>
        public bool TransferItem(ItemObject item, int amount, bool fromRightToLeft)
        {
            ItemRoster from = fromRightToLeft ? RightItemRoster : LeftItemRoster;
            ItemRoster to = fromRightToLeft ? LeftItemRoster : RightItemRoster;
            amount = Math.Min(amount, from.GetItemNumber(item));
            if (amount <= 0 || item.ItemType == ItemObject.ItemTypeEnum.Invalid)
            {
                return false;
            }
            if (IsTrading)
            {
                int price = GetItemPrice(item, fromRightToLeft);
                if (fromRightToLeft)
                {
                    if (Merchant != null && Merchant.Gold < price * amount)
                    {
                        return false;
                    }
                    Merchant?.ChangeGold(-price * amount);
                    Hero.MainHero?.ChangeHeroGold(price * amount);
                    _soldItems.Add((new ItemRosterElement(item, amount), price));
                }
                else
                {
                    if (Hero.MainHero == null || Hero.MainHero.Gold < price * amount)
                    {
                        return false;
                    }
                    Hero.MainHero.ChangeHeroGold(-price * amount);
                    Merchant?.ChangeGold(price * amount);
                }
            }
            from.AddToCounts(item, -amount);
            to.AddToCounts(item, amount);
            return true;
        }

        /// <summary>What the player sold on this screen, each with its price per item.</summary>
        public List<(ItemRosterElement, int)> GetSoldItems() => _soldItems.ToList();

        /// <summary>The set the screen's character wears: a hero's battle or civilian equipment; null for a troop.</summary>
        private Equipment GetEquipment(bool civilian)
        {
            Hero hero = InitialCharacterOfRightRoster?.HeroObject;
            return hero == null ? null : civilian ? hero.CivilianEquipment : hero.BattleEquipment;
        }

        /// <summary>Whether an item of that type goes into the slot.</summary>
        private static bool CanEquip(ItemObject item, EquipmentIndex index)
        {
            switch (item.ItemType)
            {
                case ItemObject.ItemTypeEnum.OneHandedWeapon:
                case ItemObject.ItemTypeEnum.TwoHandedWeapon:
                case ItemObject.ItemTypeEnum.Polearm:
                case ItemObject.ItemTypeEnum.Arrows:
                case ItemObject.ItemTypeEnum.Bolts:
                case ItemObject.ItemTypeEnum.Shield:
                case ItemObject.ItemTypeEnum.Bow:
                case ItemObject.ItemTypeEnum.Crossbow:
                case ItemObject.ItemTypeEnum.Thrown:
                    return index >= EquipmentIndex.Weapon0 && index <= EquipmentIndex.Weapon3;
                case ItemObject.ItemTypeEnum.HeadArmor:
                    return index == EquipmentIndex.Head;
                case ItemObject.ItemTypeEnum.BodyArmor:
                    return index == EquipmentIndex.Body;
                case ItemObject.ItemTypeEnum.LegArmor:
                    return index == EquipmentIndex.Leg;
                case ItemObject.ItemTypeEnum.HandArmor:
                    return index == EquipmentIndex.Gloves;
                case ItemObject.ItemTypeEnum.Cape:
                    return index == EquipmentIndex.Cape;
                case ItemObject.ItemTypeEnum.Horse:
                    return index == EquipmentIndex.Horse;
                case ItemObject.ItemTypeEnum.HorseHarness:
                    return index == EquipmentIndex.HorseHarness;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Puts one of the item from the player's roster into the slot of the screen's hero; what
        /// was there goes back to the roster. False when the character is no hero, the roster has
        /// none, or the item does not fit the slot.
        /// </summary>
        public bool EquipItem(ItemObject item, EquipmentIndex index, bool civilian = false)
        {
            Equipment equipment = GetEquipment(civilian);
            if (equipment == null || RightItemRoster.GetItemNumber(item) <= 0 || !CanEquip(item, index))
            {
                return false;
            }
            UnequipItem(index, civilian);
            RightItemRoster.AddToCounts(item, -1);
            equipment[index] = new EquipmentElement(item);
            return true;
        }

        /// <summary>Takes the item out of the slot of the screen's hero, back into the player's roster.</summary>
        public bool UnequipItem(EquipmentIndex index, bool civilian = false)
        {
            Equipment equipment = GetEquipment(civilian);
            if (equipment == null || equipment[index].IsEmpty)
            {
                return false;
            }
            RightItemRoster.AddToCounts(equipment[index], 1);
            equipment[index] = EquipmentElement.Invalid;
            return true;
        }

        public void SetDoneLogicDelegate(Action action) => _doneLogicDelegate = action;

        /// <summary>The player pressed Done: the done logic runs and the screen closes.</summary>
        public void DoneLogic()
        {
            _doneLogicDelegate?.Invoke();
            if (Game.Current?.GameStateManager.ActiveState is InventoryState state && state.InventoryLogic == this)
            {
                Game.Current.GameStateManager.PopState();
            }
        }
    }

    /// <summary>The game state that shows the inventory screen.</summary>
    public class InventoryState : GameState
    {
        public InventoryLogic InventoryLogic { get; private set; }

        public void InitializeLogic(InventoryLogic inventoryLogic) => InventoryLogic = inventoryLogic;
    }
}
