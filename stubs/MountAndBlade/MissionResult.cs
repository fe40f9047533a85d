// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.MountAndBlade
{
    /// <summary>How a mission came out for the player.</summary>
    public class MissionResult
    {
        public bool PlayerVictory { get; }

        public bool PlayerDefeated { get; }

        public MissionResult(bool playerVictory, bool playerDefeated)
        {
            PlayerVictory = playerVictory;
            PlayerDefeated = playerDefeated;
        }
    }
}
