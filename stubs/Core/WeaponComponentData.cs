// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System;

namespace TaleWorlds.Core
{
    public enum WeaponClass
    {
        Undefined,
        Dagger,
        OneHandedSword,
        TwoHandedSword,
        OneHandedAxe,
        TwoHandedAxe,
        Mace,
        TwoHandedMace,
        OneHandedPolearm,
        TwoHandedPolearm,
        Arrow,
        Bolt,
        Bow,
        Crossbow,
        Stone,
        ThrowingAxe,
        ThrowingKnife,
        Javelin,
        SmallShield,
        LargeShield
    }

    [Flags]
    public enum WeaponFlags : ulong
    {
        None = 0,
        MeleeWeapon = 1,
        RangedWeapon = 2,
        Consumable = 4,
        HasString = 8,
        /// <summary>The missile hurts everyone around where it lands (a bomb).</summary>
        AffectsArea = 16,
        CanKnockDown = 32
    }

    /// <summary>One way an item can be used as a weapon.</summary>
    public class WeaponComponentData
    {
        public WeaponClass WeaponClass { get; set; }

        public WeaponFlags WeaponFlags { get; set; }

        public bool IsRangedWeapon => WeaponFlags.HasAnyFlag(WeaponFlags.RangedWeapon);

        public int ThrustDamage { get; set; }

        public int ThrustSpeed { get; set; }

        public int SwingDamage { get; set; }

        public int SwingSpeed { get; set; }

        public int MissileSpeed { get; set; }

        /// <summary>For ammunition, how many make a stack; for a shield, its hit points.</summary>
        public short MaxDataValue { get; set; }
    }
}
