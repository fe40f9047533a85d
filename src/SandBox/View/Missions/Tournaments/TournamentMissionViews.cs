/*
 * Registers, through the ViewMethod attribute, the set of mission views opened for missions named
 * "ADTournamentFight". The static factory returns one array holding camera, menu, options,
 * equipment, status, cheer, music, kill notification, contour, spectator and photo-mode views for
 * the given mission.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View;

namespace SandBox.View.Missions.Tournaments
{
    [ViewCreatorModule]
    public class TournamentMissionViews
    {
        [ViewMethod("ADTournamentFight")]
        public static MissionView[] OpenADTournamentFightMission(Mission mission)
        {
            List<MissionView> list = new List<MissionView>();
            list.Add(new MissionCampaignView());
            list.Add(new MissionConversationCameraView());
            // The escape menu is told whether the campaign runs in ironman mode.
            list.Add(ViewCreator.CreateMissionSingleplayerEscapeMenu(CampaignOptions.IsIronmanMode));
            list.Add(ViewCreator.CreateOptionsUIHandler());
            list.Add(ViewCreator.CreateMissionMainAgentEquipDropView(mission));
            // Audience intensity is 0.4 plus a random fraction of 0.6; for example a roll of 0.5
            // gives 0.7, and the result always falls between 0.4 and 1.0.
            list.Add(new MissionAudienceHandler(0.4f + MBRandom.RandomFloat * 0.6f));
            list.Add(ViewCreator.CreateMissionAgentStatusUIHandler(mission));
            list.Add(ViewCreator.CreateMissionMainAgentEquipmentController(mission));
            list.Add(ViewCreator.CreateMissionMainAgentCheerBarkControllerView(mission));
            list.Add(ViewCreator.CreateMissionAgentLockVisualizerView(mission));
            list.Add(new MusicTournamentMissionView());
            list.Add(new MissionSingleplayerViewHandler());
            list.Add(ViewCreator.CreateSingleplayerMissionKillNotificationUIHandler());
            list.Add(new MusicMissionView(new MusicBaseComponent[] { new MusicMissionTournamentComponent() }));
            list.Add(new MissionItemContourControllerView());
            list.Add(new MissionCampaignBattleSpectatorView());
            list.Add(ViewCreator.CreatePhotoModeView());
            return list.ToArray();
        }
    }
}
