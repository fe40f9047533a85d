// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class ItemObject : MBObjectBase
    {
        public TextObject Name { get; set; } = TextObject.Empty;

        public int Value { get; set; }

        public enum ItemTypeEnum
        {
            Invalid,
            Goods,
            Animal,
            OneHandedWeapon,
            TwoHandedWeapon,
            Polearm,
            Arrows,
            Bolts,
            Shield,
            Bow,
            Crossbow,
            Thrown,
            Horse,
            HorseHarness,
            HeadArmor,
            BodyArmor,
            LegArmor,
            HandArmor,
            Cape
        }

        public enum ItemTiers
        {
            Tier1,
            Tier2,
            Tier3,
            Tier4,
            Tier5,
            Tier6
        }

        /// <summary>How good the item is, Tier1 to Tier6.</summary>
        public ItemTiers Tier { get; set; }

        /// <summary>The culture that makes the item; null for one of no culture.</summary>
        public BasicCultureObject Culture { get; set; }

        public ItemTypeEnum ItemType { get; set; }

        public ItemTypeEnum Type => ItemType;

        /// <summary>The ways the item can be used as a weapon; none for other items.</summary>
        public List<WeaponComponentData> Weapons { get; } = new List<WeaponComponentData>();

        public WeaponComponentData PrimaryWeapon => Weapons.FirstOrDefault();

        /// <summary>The item's weapon uses, or null when it is no weapon.</summary>
        public WeaponComponent WeaponComponent => Weapons.Count > 0 ? new WeaponComponent(Weapons) : null;

        public ArmorComponent ArmorComponent { get; set; }

        public HorseComponent HorseComponent { get; set; }

        public float Weight { get; set; }

        /// <summary>The item with this weapon kind: its index among the registered items; null when there is none.</summary>
        public static ItemObject GetItemFromWeaponKind(int weaponKind) => weaponKind >= 0 && weaponKind < All.Count ? All[weaponKind] : null;

        public ItemCategory ItemCategory { get; set; }

        public bool IsFood { get; set; }

        public bool IsAnimal => ItemType == ItemTypeEnum.Animal;

        public bool IsTradeGood => ItemType == ItemTypeEnum.Goods;

        /// <summary>Every registered item.</summary>
        public static List<ItemObject> All => MBObjectManager.Instance.GetObjectTypeList<ItemObject>();

        /// <summary>Every registered item that is a trade good.</summary>
        public static List<ItemObject> AllTradeGoods => All.Where(item => item.IsTradeGood).ToList();
    }

    public class WeaponComponent
    {
        public List<WeaponComponentData> Weapons { get; }

        public WeaponComponent(List<WeaponComponentData> weapons)
        {
            Weapons = weapons;
        }
    }

    /// <summary>The armour an item gives, by body part.</summary>
    public class ArmorComponent
    {
        public int HeadArmor { get; set; }

        public int BodyArmor { get; set; }

        public int LegArmor { get; set; }

        public int ArmArmor { get; set; }
    }

    /// <summary>What a horse item is like.</summary>
    public class HorseComponent
    {
        public int HitPointBonus { get; set; }

        public int Maneuver { get; set; }

        public int ChargeDamage { get; set; }

        public int Speed { get; set; }
    }

    /// <summary>The market category an item is traded in.</summary>
    public class ItemCategory : MBObjectBase
    {
    }
}
