// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    /// <summary>A market whose prices a trade screen uses.</summary>
    public interface IMarketData
    {
    }
}
