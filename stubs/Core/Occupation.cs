// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    /// <summary>What a character does for a living.</summary>
    public enum Occupation
    {
        NotAssigned,
        Wanderer,
        Lord,
        Soldier,
        Bandit,
        Merchant,
        Artisan,
        Preacher,
        GangLeader,
        RuralNotable,
        Headman,
        Villager,
        Townsfolk,
        Guard
    }
}
