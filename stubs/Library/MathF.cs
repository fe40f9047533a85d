// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;

namespace TaleWorlds.Library
{
    public static class MathF
    {
        public static float Clamp(float value, float minValue, float maxValue) => Math.Max(minValue, Math.Min(maxValue, value));

        public static int Ceiling(float f) => (int)Math.Ceiling(f);

        public static int Min(int a, int b) => Math.Min(a, b);

        /// <summary>2 to the power n.</summary>
        public static int PowTwo32(int n) => 1 << n;
    }

    public static class MBMath
    {
        public static int ClampInt(int value, int minValue, int maxValue) => Math.Max(minValue, Math.Min(maxValue, value));
    }
}
