// Stand-in for the game's SandBox, not the game's code: just what ArmsDealer calls.
using TaleWorlds.MountAndBlade;

namespace SandBox.TournamentMissions.Missions
{
    /// <summary>The logic of a tournament mission; a mission that has it is a tournament.</summary>
    public class TournamentBehavior : MissionLogic
    {
    }
}
