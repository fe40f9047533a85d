// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    public enum EquipmentIndex
    {
        None = -1,
        WeaponItemBeginSlot = 0,
        Weapon0 = 0,
        Weapon1 = 1,
        Weapon2 = 2,
        Weapon3 = 3,
        ExtraWeaponSlot = 4,
        NumAllWeaponSlots = 5,
        NonWeaponItemBeginSlot = 5,
        Head = 5,
        Body = 6,
        Leg = 7,
        Gloves = 8,
        Cape = 9,
        Horse = 10,
        HorseHarness = 11,
        NumEquipmentSetSlots = 12
    }

    /// <summary>A set of items by slot: four weapon slots and an extra one, armour, and a horse.</summary>
    public class Equipment
    {
        public enum EquipmentType
        {
            Battle,
            Civilian
        }

        private readonly EquipmentElement[] _items = new EquipmentElement[(int)EquipmentIndex.NumEquipmentSetSlots];
        private EquipmentType _equipmentType;

        public bool IsCivilian => _equipmentType == EquipmentType.Civilian;

        public Equipment(bool isCivilian = false)
        {
            _equipmentType = isCivilian ? EquipmentType.Civilian : EquipmentType.Battle;
        }

        public Equipment(EquipmentType equipmentType)
        {
            _equipmentType = equipmentType;
        }

        public EquipmentElement this[EquipmentIndex index]
        {
            get => _items[(int)index];
            set => _items[(int)index] = value;
        }

        /// <summary>A copy of the set; without its weapons if asked.</summary>
        public Equipment Clone(bool cloneWithoutWeapons = false)
        {
            Equipment equipment = new Equipment(_equipmentType);
            for (int i = cloneWithoutWeapons ? (int)EquipmentIndex.NumAllWeaponSlots : 0; i < _items.Length; i++)
            {
                equipment._items[i] = _items[i];
            }
            return equipment;
        }

        /// <summary>
        /// The slots to wield at spawn: the first melee weapon in the main hand (else the first
        /// weapon), the first shield in the off hand.
        /// </summary>
        public void GetInitialWeaponIndicesToEquip(out EquipmentIndex mainHandWeaponIndex, out EquipmentIndex offHandWeaponIndex, out bool isMainHandNotUsableWithOneHand)
        {
            mainHandWeaponIndex = EquipmentIndex.None;
            offHandWeaponIndex = EquipmentIndex.None;
            isMainHandNotUsableWithOneHand = false;
            for (EquipmentIndex index = EquipmentIndex.WeaponItemBeginSlot; index < EquipmentIndex.NumAllWeaponSlots; index++)
            {
                ItemObject item = this[index].Item;
                if (item == null)
                {
                    continue;
                }
                if (item.ItemType == ItemObject.ItemTypeEnum.Shield)
                {
                    if (offHandWeaponIndex == EquipmentIndex.None)
                    {
                        offHandWeaponIndex = index;
                    }
                }
                else if (mainHandWeaponIndex == EquipmentIndex.None || (this[mainHandWeaponIndex].Item.PrimaryWeapon?.IsRangedWeapon == true && item.PrimaryWeapon?.IsRangedWeapon == false))
                {
                    mainHandWeaponIndex = index;
                }
            }
        }
    }
}
