// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.Core
{
    public static class Extensions
    {
        /// <summary>A random element of the list, or the default value when it is empty.</summary>
        public static T GetRandomElement<T>(this IReadOnlyList<T> list)
        {
            if (list.Count == 0)
            {
                return default(T);
            }
            return list[(int)MBRandom.RandomFloatRanged(0f, list.Count - 0.001f)];
        }

        /// <summary>A random element of the sequence (read whole), or the default value when it is empty.</summary>
        public static T GetRandomElementInefficiently<T>(this IEnumerable<T> enumerable) => enumerable.ToList().GetRandomElement();

        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

        public static bool HasAnyFlag(this WeaponFlags flags, WeaponFlags anyFlag) => (flags & anyFlag) != 0;
    }
}
