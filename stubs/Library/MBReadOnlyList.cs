// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaleWorlds.Library
{
    /// <summary>A read-only view of a list: it shows the list's elements as they are now.</summary>
    public class MBReadOnlyList<T> : IReadOnlyList<T>
    {
        private readonly Func<IList<T>> _list;

        public MBReadOnlyList(List<T> list)
        {
            _list = () => list;
        }

        /// <summary>A view of a list that is made anew each time it is read (such as the registered objects of a type).</summary>
        internal MBReadOnlyList(Func<IList<T>> list)
        {
            _list = list;
        }

        public int Count => _list().Count;

        public T this[int index] => _list()[index];

        public IEnumerator<T> GetEnumerator() => _list().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>A view of a list the caller already has (such as the registered objects of a type).</summary>
        public static implicit operator MBReadOnlyList<T>(List<T> list) => list == null ? null : new MBReadOnlyList<T>(list);
    }

    public static class MBReadOnlyListExtensions
    {
        public static MBReadOnlyList<T> GetReadOnlyList<T>(this List<T> list) => new MBReadOnlyList<T>(list);
    }
}
