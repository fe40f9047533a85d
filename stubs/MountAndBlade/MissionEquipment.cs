// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>The weapons an agent carries in a mission, by weapon slot.</summary>
    public class MissionEquipment
    {
        private readonly MissionWeapon[] _weaponSlots = new MissionWeapon[(int)EquipmentIndex.NumAllWeaponSlots];

        private readonly float[] _reloadSeconds = new float[(int)EquipmentIndex.NumAllWeaponSlots];

        public MissionEquipment()
        {
        }

        /// <summary>The weapons of the spawn equipment's weapon slots.</summary>
        public MissionEquipment(Equipment spawnEquipment)
        {
            for (EquipmentIndex index = EquipmentIndex.WeaponItemBeginSlot; index < EquipmentIndex.NumAllWeaponSlots; index++)
            {
                _weaponSlots[(int)index] = new MissionWeapon(spawnEquipment[index].Item);
            }
        }

        public MissionWeapon this[EquipmentIndex index]
        {
            get => _weaponSlots[(int)index];
            set => _weaponSlots[(int)index] = value;
        }

        public void SetReloadPhaseOfSlot(EquipmentIndex slotIndex, short reloadPhase)
        {
            _weaponSlots[(int)slotIndex].ReloadPhase = reloadPhase;
        }

        /// <summary>Time passes for the weapon in the slot: a crossbow that is not loaded reloads, a phase a second.</summary>
        internal void Reload(EquipmentIndex slotIndex, float dt)
        {
            if (slotIndex == EquipmentIndex.None || _weaponSlots[(int)slotIndex].IsLoaded)
            {
                return;
            }
            _reloadSeconds[(int)slotIndex] += dt;
            if (_reloadSeconds[(int)slotIndex] >= 1f)
            {
                _reloadSeconds[(int)slotIndex] -= 1f;
                _weaponSlots[(int)slotIndex].ReloadPhase++;
            }
        }
    }
}
