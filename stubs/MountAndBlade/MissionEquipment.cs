// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>The weapons an agent carries in a mission, by weapon slot.</summary>
    public class MissionEquipment
    {
        private readonly MissionWeapon[] _weaponSlots = new MissionWeapon[(int)EquipmentIndex.NumAllWeaponSlots];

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
    }
}
