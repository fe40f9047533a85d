// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    public enum AgentState
    {
        Active,
        Killed
    }

    /// <summary>Where a hit landed on the body.</summary>
    public enum BoneBodyPartType
    {
        None,
        Head,
        Chest,
        Legs
    }
}
