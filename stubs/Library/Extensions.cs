// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Library
{
    public static class Extensions
    {
        /// <summary>The index of the first element that matches, or -1.</summary>
        public static int FindIndex<T>(this IReadOnlyList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
