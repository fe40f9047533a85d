/*
 * Declares two enums, Role and TournamentGameLevel, each with explicit integer values starting at
 * zero.
 */
namespace ArmsDealer
{
    /// <summary>
    /// 角色
    /// </summary>
    public enum Role
    {
        GangLeader = 0,
        Artisan = 1,
        Money = 2,
        Merchant = 3,
        Bank = 4,
        HotMoney = 5
    }
    /// <summary>
    /// 难度
    /// </summary>
    public enum TournamentGameLevel
    {
        LOW = 0,
        MIDDLE = 1,
        HIGH = 2
    }
}
