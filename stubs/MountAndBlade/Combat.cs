// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>The weapon an agent hits or shoots with.</summary>
    public struct MissionWeapon
    {
        public static readonly MissionWeapon Invalid = default(MissionWeapon);

        public ItemObject Item { get; }

        public bool IsEmpty => Item == null;

        /// <summary>How far a crossbow in the slot is reloaded.</summary>
        public short ReloadPhase { get; set; }

        /// <summary>The phases a crossbow goes through to reload; at the last it is loaded. Other weapons have none.</summary>
        public short ReloadPhaseCount => CurrentUsageItem?.WeaponClass == WeaponClass.Crossbow ? (short)2 : (short)0;

        /// <summary>Whether the weapon can shoot: a crossbow only once it is reloaded.</summary>
        public bool IsLoaded => ReloadPhase >= ReloadPhaseCount;

        /// <summary>The way the weapon is used now: its item's first weapon use.</summary>
        public WeaponComponentData CurrentUsageItem => Item?.PrimaryWeapon;

        /// <summary>What a shield can take before it breaks.</summary>
        public short HitPoints { get; set; }

        /// <summary>A weapon as an agent spawns with it: a crossbow comes loaded.</summary>
        public MissionWeapon(ItemObject item)
        {
            Item = item;
            ReloadPhase = ReloadPhaseCount;
            HitPoints = item != null && item.ItemType == ItemObject.ItemTypeEnum.Shield ? item.PrimaryWeapon?.MaxDataValue ?? 0 : (short)0;
        }

        /// <summary>The stand-in's weapons have no modifiers, banners or ammunition counts: the item is what is kept.</summary>
        public MissionWeapon(ItemObject item, ItemModifier itemModifier, Banner banner, short ammoAmount = 0) : this(item)
        {
        }
    }

    /// <summary>What the engine worked out about one hit before it becomes a blow.</summary>
    public struct AttackCollisionData
    {
        public bool IsMissile;
        public bool IsFallDamage;
        /// <summary>The attacker's weapon slot for a melee hit; the missile's index in the mission for a missile.</summary>
        public int AffectorWeaponSlotOrMissileIndex;
        public BoneBodyPartType VictimHitBodyPart;
        public int InflictedDamage;
        public int SelfInflictedDamage;
        public int AbsorbedByArmor;
    }

    /// <summary>The damage a hit does to its victim.</summary>
    public struct Blow
    {
        public Vec3 Position;
        public BoneBodyPartType VictimBodyPart;
        public int InflictedDamage;
        public int SelfInflictedDamage;
        public float AbsorbedByArmor;
        /// <summary>Set when InflictedDamage is final; the stand-in has no damage model and always takes it as given.</summary>
        public bool DamageCalculated;
    }

    /// <summary>The blow that took an agent out of the mission.</summary>
    public struct KillingBlow
    {
    }

    /// <summary>The combat log line of a hit the player's agent gave or took.</summary>
    public struct CombatLogData
    {
        public bool IsAttackerAgentMine;
        public bool IsAttackerAgentRiderAgentMine;
        public bool IsVictimAgentMine;
        public bool IsVictimAgentRiderAgentMine;
        public int InflictedDamage;
        public bool IsFatalDamage;

        /// <summary>The lines to show, each with its colour.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<(string, uint)> GetLogString()
        {
            List<(string, uint)> lines = new List<(string, uint)>();
            bool delivered = IsAttackerAgentMine || IsAttackerAgentRiderAgentMine;
            string text = (delivered ? "Delivered " : "Received ") + InflictedDamage + " damage." + (IsFatalDamage ? " Fatal." : "");
            lines.Add((text, (delivered ? Colors.White : Colors.Red).ToUnsignedInteger()));
            return lines;
        }
    }
}
