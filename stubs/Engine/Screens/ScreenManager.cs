// Stand-in for the game's TaleWorlds.Engine.Screens, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.InputSystem;

namespace TaleWorlds.Engine.Screens
{
    /// <summary>
    /// The stack of screens; the top one is active and gets the frame ticks. The host (or a test) runs a
    /// frame with Tick.
    /// </summary>
    public static class ScreenManager
    {
        private static readonly List<ScreenBase> Screens = new List<ScreenBase>();

        public static ScreenBase TopScreen => Screens.Count > 0 ? Screens[Screens.Count - 1] : null;

        /// <summary>The layer that has the focus, or null.</summary>
        public static ScreenLayer FocusedLayer { get; private set; }

        /// <summary>Covers the current top screen with this one and initializes it; if that throws, the screen is taken off again.</summary>
        public static void PushScreen(ScreenBase screen)
        {
            ScreenBase covered = TopScreen;
            covered?.HandleDeactivate();
            Screens.Add(screen);
            try
            {
                screen.HandleInitialize();
            }
            catch (Exception)
            {
                Screens.Remove(screen);
                LoseFocusOf(screen);
                covered?.HandleActivate();
                throw;
            }
            screen.HandleActivate();
        }

        /// <summary>Takes the top screen off (deactivated, then finalized); the screen below becomes active.</summary>
        public static void PopScreen()
        {
            ScreenBase top = TopScreen;
            if (top == null)
            {
                return;
            }
            Screens.RemoveAt(Screens.Count - 1);
            top.HandleDeactivate();
            top.HandleFinalize();
            LoseFocusOf(top);
            TopScreen?.HandleActivate();
        }

        /// <summary>Gives the focus to the layer when it is a focus layer.</summary>
        public static void TrySetFocus(ScreenLayer layer)
        {
            if (layer != null && layer.IsFocusLayer)
            {
                FocusedLayer = layer;
            }
        }

        /// <summary>One frame: the top screen ticks, then the keys released in this frame stop counting as released.</summary>
        public static void Tick(float dt)
        {
            TopScreen?.FrameTick(dt);
            Input.EndFrame();
        }

        private static void LoseFocusOf(ScreenBase screen)
        {
            if (FocusedLayer != null && screen.Layers.Contains(FocusedLayer))
            {
                FocusedLayer = null;
            }
        }
    }
}
