// Stand-in for the game's TaleWorlds.InputSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    /// <summary>
    /// The keyboard: a player (the host or a test) presses and releases keys; a pressed or released key
    /// counts as pressed or released until the end of the frame (ScreenManager.Tick ends it).
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<InputKey> DownKeys = new HashSet<InputKey>();
        private static readonly HashSet<InputKey> PressedKeys = new HashSet<InputKey>();
        private static readonly HashSet<InputKey> ReleasedKeys = new HashSet<InputKey>();

        public static bool IsKeyDown(InputKey key) => DownKeys.Contains(key);

        public static bool IsKeyPressed(InputKey key) => PressedKeys.Contains(key);

        public static bool IsKeyReleased(InputKey key) => ReleasedKeys.Contains(key);

        public static void PressKey(InputKey key)
        {
            DownKeys.Add(key);
            PressedKeys.Add(key);
        }

        public static void ReleaseKey(InputKey key)
        {
            DownKeys.Remove(key);
            ReleasedKeys.Add(key);
        }

        /// <summary>Ends the frame: keys pressed or released in it stop counting as pressed or released.</summary>
        public static void EndFrame()
        {
            PressedKeys.Clear();
            ReleasedKeys.Clear();
        }
    }
}
