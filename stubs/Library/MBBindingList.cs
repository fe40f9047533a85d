// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.ObjectModel;

namespace TaleWorlds.Library
{
    /// <summary>A list that a Gauntlet movie shows item by item.</summary>
    public class MBBindingList<T> : Collection<T>
    {
        public void ApplyActionOnAllItems(Action<T> action)
        {
            foreach (T item in this)
            {
                action(item);
            }
        }
    }
}
