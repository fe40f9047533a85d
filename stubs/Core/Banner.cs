// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    /// <summary>A faction's banner; the stand-in draws nothing, so it is only passed along.</summary>
    public class Banner
    {
    }
}
