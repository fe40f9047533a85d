// Stand-in for the game's TaleWorlds.MountAndBlade.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard
{
    /// <summary>One troop of a party on the scoreboard, with its score.</summary>
    public class SPScoreboardUnitVM : ViewModel
    {
        public BasicCharacterObject Character { get; }

        public SPScoreboardStatsVM Score { get; } = new SPScoreboardStatsVM();

        public SPScoreboardUnitVM(BasicCharacterObject character)
        {
            Character = character;
        }
    }
}
