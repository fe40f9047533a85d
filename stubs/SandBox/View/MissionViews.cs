// Stand-in for the game's SandBox.View, not the game's code: just what ArmsDealer calls.
using TaleWorlds.MountAndBlade.View;

namespace SandBox.View.Missions
{
    /// <summary>Ties the mission's screen to the campaign.</summary>
    public class MissionCampaignView : MissionView
    {
    }

    /// <summary>The camera of a conversation in the mission.</summary>
    public class MissionConversationCameraView : MissionView
    {
    }

    /// <summary>The watching crowd; no sound here, so how loud it is is not kept.</summary>
    public class MissionAudienceHandler : MissionView
    {
        public MissionAudienceHandler(float density)
        {
        }
    }

    /// <summary>The music of a tournament match.</summary>
    public class MusicTournamentMissionView : MissionView
    {
    }

    /// <summary>The tournament's piece of the mission's music.</summary>
    public class MusicMissionTournamentComponent : MusicBaseComponent
    {
    }

    /// <summary>Lets the player watch the fight once out of it.</summary>
    public class MissionCampaignBattleSpectatorView : MissionView
    {
    }
}
