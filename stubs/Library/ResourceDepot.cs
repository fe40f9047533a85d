// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Library
{
    /// <summary>The UI resource folders that sprite categories load from (no files in the stand-in).</summary>
    public class ResourceDepot
    {
    }
}
