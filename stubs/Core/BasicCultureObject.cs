// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    /// <summary>A culture as items and characters know it, by StringId.</summary>
    public class BasicCultureObject : MBObjectBase
    {
    }
}
