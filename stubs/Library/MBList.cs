// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;

namespace TaleWorlds.Library
{
    /// <summary>The game's own list type: a list.</summary>
    public class MBList<T> : List<T>
    {
    }
}
