/*
 * Generic sequence helpers: a random reordering and a first-per-key filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArmsDealer.MissionLogics
{
	public static class EnumerableExtensions
	{
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
		{
			List<T> list = source.ToList();
			Random random = new Random();
			int count = list.Count;
			// Fisher–Yates shuffle on a copy, so the source is left unchanged; a new Random is
			// created on each call.
			while (count > 1)
			{
				count--;
				int index = random.Next(count + 1);
				T value = list[index];
				list[index] = list[count];
				list[count] = value;
			}
			return list;
		}

		/// <summary>
		/// The first element of each key, in the order they come.
		/// </summary>
		public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
		{
			HashSet<TKey> seenKeys = new HashSet<TKey>();
			foreach (T element in source)
			{
				// HashSet.Add returns false for a key already seen, so later duplicates are
				// skipped as the sequence is read.
				if (seenKeys.Add(keySelector(element)))
				{
					yield return element;
				}
			}
		}
	}
}
