// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.MountAndBlade
{
    /// <summary>Which agents a spectating player's camera may follow.</summary>
    public enum SpectatorCameraTypes
    {
        Invalid = -1,
        Free,
        LockToMainPlayer,
        LockToAnyAgent,
        LockToAnyPlayer,
        LockToPlayerFormation,
        LockToTeamMembers,
        LockToTeamMembersView,
        LockToPosition
    }

    /// <summary>A mission logic that decides the spectator camera's mode; no 3D here, so nothing asks it.</summary>
    public interface ICameraModeLogic
    {
        SpectatorCameraTypes GetMissionCameraLockMode(bool lockedToMainPlayer);
    }
}
