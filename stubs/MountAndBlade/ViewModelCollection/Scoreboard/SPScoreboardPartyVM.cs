// Stand-in for the game's TaleWorlds.MountAndBlade.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard
{
    /// <summary>A party on the scoreboard: one line per troop it brought to the battle.</summary>
    public class SPScoreboardPartyVM : ViewModel
    {
        public IBattleCombatant BattleCombatant { get; }

        public List<SPScoreboardUnitVM> Members { get; } = new List<SPScoreboardUnitVM>();

        public SPScoreboardPartyVM(IBattleCombatant battleCombatant, IEnumerable<BasicCharacterObject> troops)
        {
            BattleCombatant = battleCombatant;
            Members.AddRange(troops.Select(t => new SPScoreboardUnitVM(t)));
        }
    }
}
