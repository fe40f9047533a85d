// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    /// <summary>Names one troop of a roster; the stand-in counts troops only, so it carries nothing.</summary>
    public struct UniqueTroopDescriptor
    {
    }
}
