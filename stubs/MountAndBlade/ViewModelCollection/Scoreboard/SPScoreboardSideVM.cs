// Stand-in for the game's TaleWorlds.MountAndBlade.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard
{
    /// <summary>A side of the battle on the scoreboard: its parties.</summary>
    public class SPScoreboardSideVM : ViewModel
    {
        public List<SPScoreboardPartyVM> Parties { get; } = new List<SPScoreboardPartyVM>();

        /// <summary>The line of that troop, in the first of the side's parties that brought it.</summary>
        public SPScoreboardUnitVM FindUnit(BasicCharacterObject troop)
        {
            return Parties.SelectMany(p => p.Members).FirstOrDefault(u => u.Character == troop);
        }
    }
}
