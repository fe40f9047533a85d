// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System;

namespace TaleWorlds.Core
{
    public static class MBRandom
    {
        private static readonly Random Random = new Random();

        /// <summary>A random number from min to max.</summary>
        /// <summary>A random whole number from min up to, not including, max.</summary>
        public static int RandomInt(int min, int max) => Random.Next(min, max);

        public static int RandomInt(int max) => Random.Next(max);

        /// <summary>A random number from 0 up to, not including, 1.</summary>
        public static float RandomFloat => (float)Random.NextDouble();

        public static float RandomFloatRanged(float min, float max) => min + (float)Random.NextDouble() * (max - min);
    }
}
