// Stand-in for the game's TaleWorlds.MountAndBlade.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade.ViewModelCollection
{
    /// <summary>The battle's scoreboard: it follows the fight as its observer.</summary>
    public class ScoreboardVM : ViewModel, IBattleObserver
    {
        /// <summary>Whether the player's character is down (the scoreboard then offers to leave).</summary>
        public bool IsMainCharacterDead { get; set; }
    }
}
