// Stand-in for the game's TaleWorlds.Engine.Screens, not the game's code: just what ArmsDealer calls.
using TaleWorlds.InputSystem;

namespace TaleWorlds.Engine.Screens
{
    /// <summary>Whether a layer keeps input for itself while it is open.</summary>
    public class InputRestrictions
    {
        public bool IsRestricted { get; private set; }

        public void SetInputRestrictions()
        {
            IsRestricted = true;
        }
    }

    /// <summary>One layer of a screen, with its own input.</summary>
    public class ScreenLayer
    {
        public InputContext Input { get; } = new InputContext();

        public InputRestrictions InputRestrictions { get; } = new InputRestrictions();

        /// <summary>Only a focus layer can take the focus (ScreenManager.TrySetFocus).</summary>
        public bool IsFocusLayer { get; set; }
    }
}
