// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    public enum BattleSideEnum
    {
        None = -1,
        Defender = 0,
        Attacker = 1
    }
}
