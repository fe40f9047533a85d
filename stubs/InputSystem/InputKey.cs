// Stand-in for the game's TaleWorlds.InputSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.InputSystem
{
    /// <summary>The keyboard keys that ArmsDealer and the stand-in's hot keys name.</summary>
    public enum InputKey
    {
        Escape,
        U,
        LeftControl,
        RightControl,
        W,
        A,
        S,
        D,
        Tab
    }
}
