// Stand-in for the game's TaleWorlds.Engine, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Engine
{
    /// <summary>Engine switches; the stand-in only keeps their state.</summary>
    public static class Utilities
    {
        public static bool ForceVsync { get; private set; }

        public static void SetForceVsync(bool value) => ForceVsync = value;
    }

    /// <summary>The loading window shown between screens; the stand-in only keeps whether it is enabled.</summary>
    public static class LoadingWindow
    {
        public static bool IsGlobalLoadingWindowEnabled { get; private set; }

        public static void EnableGlobalLoadingWindow(bool enable) => IsGlobalLoadingWindowEnabled = enable;
    }

    /// <summary>The engine's texture context that sprite categories load into (no textures in the stand-in).</summary>
    public class TwoDimensionEngineResourceContext
    {
    }
}
