// Stand-in for the game's SandBox, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;

namespace SandBox
{
    public static class SandBoxMissions
    {
        public static MissionInitializerRecord CreateSandBoxMissionInitializerRecord(string sceneName, string sceneLevels = "", bool doNotUseLoadingScreen = false)
        {
            return new MissionInitializerRecord(sceneName)
            {
                SceneLevels = sceneLevels,
                DoNotUseLoadingScreen = doNotUseLoadingScreen
            };
        }

        /// <summary>
        /// The battle of the player's encounter in the scene: both sides' troops fight; the scoreboard
        /// follows the fight; its end settles the battle on the map.
        /// </summary>
        public static Mission OpenBattleMission(string scene)
        {
            MapEvent battle = PlayerEncounter.Battle;
            Mission mission = MissionState.OpenNew("Battle", CreateSandBoxMissionInitializerRecord(scene), m => new MissionBehaviour[]
            {
                new CampaignMissionComponent(),
                new BattleObserverMissionLogic(),
                new AgentBattleAILogic(),
                new MissionAgentSpawnLogic(battle),
                new BattleEndLogic()
            });
            mission.GetMissionBehaviour<BattleObserverMissionLogic>().SetObserver(new SandBox.ViewModelCollection.SPScoreboardVM(battle));
            return mission;
        }

        /// <summary>
        /// A tournament match in the arena scene. The stand-in's match is the player against men of the
        /// party, whatever the tournament, settlement and culture.
        /// </summary>
        public static Mission OpenTournamentFightMission(string scene, TournamentGame tournamentGame = null, Settlement settlement = null,
            CultureObject culture = null, bool isPlayerParticipating = true)
        {
            return MissionState.OpenNew("TournamentFight", CreateSandBoxMissionInitializerRecord(scene), m => new MissionBehaviour[]
            {
                new CampaignMissionComponent(),
                new SandBox.TournamentMissions.Missions.TournamentBehavior(),
                new ArenaAgentStateDeciderLogic(),
                new AgentBattleAILogic()
            });
        }
    }

    /// <summary>Decides whether a beaten arena fighter is killed or knocked out; here every beaten agent leaves the fight.</summary>
    public class ArenaAgentStateDeciderLogic : MissionLogic
    {
    }

    /// <summary>Lets the player leave an arena mission from the equipment screen; the stand-in has no such screen, so it adds nothing.</summary>
    public class EquipmentControllerLeaveLogic : MissionLogic
    {
    }

    /// <summary>The campaign's highlights of a mission; no recording here, so it adds nothing.</summary>
    public class SandboxHighlightsController : MissionLogic
    {
    }

    /// <summary>Ties a mission to the campaign (its conversations and time); the stand-in needs nothing more.</summary>
    public class CampaignMissionComponent : MissionLogic
    {
    }

    /// <summary>Puts a location's people into the mission; the location is kept.</summary>
    public class MissionAgentHandler : MissionLogic
    {
        public Location Location { get; }

        public string PlayerSpawnTag { get; }

        public MissionAgentHandler(Location location, string playerSpawnTag = null)
        {
            Location = location;
            PlayerSpawnTag = playerSpawnTag;
        }
    }
}

namespace SandBox.Source.Missions
{
    /// <summary>Marks agents on the map view; no 3D here, so it adds nothing.</summary>
    public class VisualTrackerMissionBehavior : MissionLogic
    {
    }
}

namespace SandBox.Source.Missions.Handlers
{
    /// <summary>The debug keys of a mission; it adds nothing.</summary>
    public class MissionDebugHandler : MissionLogic
    {
    }
}
