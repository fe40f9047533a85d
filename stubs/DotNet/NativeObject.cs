// Stand-in for the game's TaleWorlds.DotNet, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.DotNet
{
    /// <summary>An object the game engine owns; here only the common base of scenes and entities.</summary>
    public abstract class NativeObject
    {
    }
}
