// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    /// <summary>Something that fights on a side of a battle (a party).</summary>
    public interface IBattleCombatant
    {
    }
}
