// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// A fighter (or a mount, which has no character) in a mission: its character, team, health and
    /// who controls it. The agent the player controls is the mission's main agent.
    /// </summary>
    public class Agent
    {
        public enum ControllerType
        {
            None,
            AI,
            Player
        }

        private ControllerType _controller;

        public static Agent Main => Mission.Current?.MainAgent;

        public Mission Mission { get; }

        public BasicCharacterObject Character { get; }

        public Team Team { get; set; }

        /// <summary>The agent's number in its mission, given in the order agents appear.</summary>
        public int Index { get; internal set; }

        /// <summary>Where the agent comes from (a party's troop, ...).</summary>
        public IAgentOriginBase Origin { get; internal set; }

        public delegate void OnAgentHealthChangedDelegate(Agent agent, float oldHealth, float newHealth);

        /// <summary>Called whenever the agent's health changes.</summary>
        public event OnAgentHealthChangedDelegate OnAgentHealthChanged;

        private float _health;

        public float Health
        {
            get => _health;
            set
            {
                float oldHealth = _health;
                _health = value;
                if (oldHealth != value)
                {
                    OnAgentHealthChanged?.Invoke(this, oldHealth, value);
                }
            }
        }

        public float HealthLimit { get; set; }

        /// <summary>The health limit the agent was made with, before anything raised it.</summary>
        public float BaseHealthLimit { get; set; }

        public AgentState State { get; internal set; } = AgentState.Active;

        public Vec3 Position { get; set; }

        /// <summary>Where the agent looks: the direction it was spawned facing.</summary>
        public Vec3 LookDirection { get; set; }

        public bool IsMainAgent => Mission.MainAgent == this;

        public string Name => Character?.Name?.ToString() ?? "";

        public bool IsHuman => Character != null;

        public bool IsHero => Character != null && Character.IsHero;

        public bool IsPlayerControlled => Controller == ControllerType.Player;

        /// <summary>Giving an agent to the player makes it the main agent; taking it away from the main agent leaves none.</summary>
        public ControllerType Controller
        {
            get => _controller;
            set
            {
                _controller = value;
                if (value == ControllerType.Player)
                {
                    Mission.MainAgent = this;
                }
                else if (Mission.MainAgent == this)
                {
                    Mission.MainAgent = null;
                }
            }
        }

        public Agent(Mission mission, BasicCharacterObject character, Team team, float health)
        {
            Mission = mission;
            Character = character;
            Team = team;
            Health = health;
            HealthLimit = health;
            BaseHealthLimit = health;
            _controller = ControllerType.AI;
        }

        public bool IsActive() => State == AgentState.Active;

        public void TeleportToPosition(Vec3 position) => Position = position;

        public bool IsEnemyOf(Agent otherAgent) => Team != null && otherAgent?.Team != null && Team.IsEnemyOf(otherAgent.Team);

        public enum HandIndex
        {
            MainHand,
            OffHand
        }

        [Flags]
        public enum AIStateFlag
        {
            None = 0,
            Cautious = 1,
            Alarmed = 2,
            Paused = 4,
            UseObjectMoving = 8,
            UseObjectUsing = 16,
            UseObjectWaiting = 32,
            Guard = 64,
            ColumnwiseFollow = 128
        }

        public enum WatchState
        {
            Patrolling,
            Cautious,
            Alarmed
        }

        public enum WeaponWieldActionType
        {
            WithAnimation,
            Instant,
            InstantAfterPickUp,
            WithAnimationUninterruptible
        }

        private readonly EquipmentIndex[] _wieldedItemIndices = { EquipmentIndex.None, EquipmentIndex.None };
        private float _morale = 50f;

        public bool IsMount => Character == null;

        public bool IsAIControlled => Controller == ControllerType.AI;

        public AIStateFlag AIStateFlags { get; set; }

        /// <summary>The equipment the agent was spawned with.</summary>
        public Equipment SpawnEquipment { get; internal set; } = new Equipment();

        /// <summary>The weapons the agent carries now, by slot.</summary>
        public MissionEquipment Equipment { get; internal set; } = new MissionEquipment();

        /// <summary>No 3D here: there is nothing to fade in.</summary>
        public void FadeIn()
        {
        }

        public void SetWatchState(WatchState watchState)
        {
            AIStateFlags &= ~(AIStateFlag.Cautious | AIStateFlag.Alarmed);
            if (watchState == WatchState.Alarmed)
            {
                AIStateFlags |= AIStateFlag.Alarmed;
            }
            else if (watchState == WatchState.Cautious)
            {
                AIStateFlags |= AIStateFlag.Cautious;
            }
        }

        public float GetMorale() => _morale;

        public void SetMorale(float morale) => _morale = Math.Max(0f, Math.Min(100f, morale));

        public EquipmentIndex GetWieldedItemIndex(HandIndex index) => _wieldedItemIndices[(int)index];

        /// <summary>Takes the weapon in the slot in hand: a shield in the off hand, anything else in the main hand.</summary>
        public void TryToWieldWeaponInSlot(EquipmentIndex slotIndex, WeaponWieldActionType type, bool instantWield)
        {
            ItemObject item = Equipment[slotIndex].Item;
            if (item == null)
            {
                return;
            }
            HandIndex hand = item.ItemType == ItemObject.ItemTypeEnum.Shield ? HandIndex.OffHand : HandIndex.MainHand;
            _wieldedItemIndices[(int)hand] = slotIndex;
        }

        /// <summary>Takes the next weapon after the one in hand (from the first slot when none is).</summary>
        public void WieldNextWeapon(HandIndex weaponIndex, WeaponWieldActionType wieldActionType = WeaponWieldActionType.WithAnimation)
        {
            int current = (int)_wieldedItemIndices[(int)weaponIndex];
            for (int i = 1; i <= (int)EquipmentIndex.NumAllWeaponSlots; i++)
            {
                EquipmentIndex slot = (EquipmentIndex)((current + i + (int)EquipmentIndex.NumAllWeaponSlots) % (int)EquipmentIndex.NumAllWeaponSlots);
                ItemObject item = Equipment[slot].Item;
                if (item != null && (item.ItemType == ItemObject.ItemTypeEnum.Shield) == (weaponIndex == HandIndex.OffHand))
                {
                    _wieldedItemIndices[(int)weaponIndex] = slot;
                    return;
                }
            }
        }

        /// <summary>Drops the weapon in the slot, out of hand if it was held.</summary>
        public void RemoveEquippedWeapon(EquipmentIndex slotIndex)
        {
            Equipment[slotIndex] = MissionWeapon.Invalid;
            for (int i = 0; i < _wieldedItemIndices.Length; i++)
            {
                if (_wieldedItemIndices[i] == slotIndex)
                {
                    _wieldedItemIndices[i] = EquipmentIndex.None;
                }
            }
        }

        public override string ToString() => Name;
    }
}
