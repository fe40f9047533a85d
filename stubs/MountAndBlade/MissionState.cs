// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>Which scene a new mission is played in.</summary>
    public struct MissionInitializerRecord
    {
        public string SceneName;
        public string SceneLevels;
        public bool DoNotUseLoadingScreen;

        public MissionInitializerRecord(string name)
        {
            SceneName = name;
            SceneLevels = "";
            DoNotUseLoadingScreen = false;
        }
    }

    /// <summary>The game state of a running mission.</summary>
    public class MissionState : GameState
    {
        public delegate IEnumerable<MissionBehaviour> InitializeMissionBehvaioursDelegate(Mission mission);

        public Mission CurrentMission { get; }

        public string MissionName { get; }

        public override bool IsMission => true;

        public MissionState(string missionName, Mission mission)
        {
            MissionName = missionName;
            CurrentMission = mission;
        }

        /// <summary>
        /// Opens a mission in the record's scene with the handler's behaviours: it becomes the current
        /// mission and game state, its behaviours start, and the campaign is told it started.
        /// </summary>
        public static Mission OpenNew(string missionName, MissionInitializerRecord rec, InitializeMissionBehvaioursDelegate handler,
            bool addDefaultMissionBehaviours = true, bool needsMemoryCleanup = true)
        {
            Mission mission = new Mission(Scene.Load(rec.SceneName));
            Mission.Current = mission;
            foreach (MissionBehaviour behaviour in handler(mission))
            {
                mission.AddMissionBehaviour(behaviour);
            }
            Game.Current?.GameStateManager.PushState(new MissionState(missionName, mission));
            foreach (MissionBehaviour behaviour in mission.MissionBehaviours.ToArray())
            {
                behaviour.AfterStart();
            }
            CampaignEvents.OnMissionStartedEvent.Invoke(mission);
            return mission;
        }
    }
}
