// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Library;

namespace TaleWorlds.Core
{
    /// <summary>A list of equipment sets that characters are loaded with.</summary>
    public class MBEquipmentRoster
    {
        private MBList<Equipment> _equipments = new MBList<Equipment>();

        public MBReadOnlyList<Equipment> AllEquipments => _equipments.GetReadOnlyList();
    }
}
