// Stand-in for the game's TaleWorlds.MountAndBlade.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard
{
    /// <summary>A line's numbers on the scoreboard: how many its men killed, and how many of them died.</summary>
    public class SPScoreboardStatsVM : ViewModel
    {
        public int Kill { get; set; }

        public int Dead { get; set; }
    }
}
