// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>The AI of a fight's agents; here the player moves every agent, so it adds nothing.</summary>
    public class AgentBattleAILogic : MissionLogic
    {
    }

    /// <summary>The AI of the human agents; here the player moves every agent, so it adds nothing.</summary>
    public class AgentHumanAILogic : MissionLogic
    {
    }

    /// <summary>The winners cheer; no 3D here, so it adds nothing.</summary>
    public class AgentVictoryLogic : MissionLogic
    {
    }

    /// <summary>Frightened agents run; here the player moves every agent, so it adds nothing.</summary>
    public class MissionAgentPanicHandler : MissionLogic
    {
    }

    /// <summary>Keeps agents inside the scene's hard border; no 3D here, so it adds nothing.</summary>
    public class MissionHardBorderPlacer : MissionLogic
    {
    }

    /// <summary>Sets the mission's boundaries from the scene; no 3D here, so it adds nothing.</summary>
    public class MissionBoundaryPlacer : MissionLogic
    {
    }

    /// <summary>Records a mission's highlights as video; no recording here, so it adds nothing.</summary>
    public class HighlightsController : MissionLogic
    {
    }

    /// <summary>Something that follows the fight (such as the scoreboard).</summary>
    public interface IBattleObserver
    {
        /// <summary>An agent fell, struck down by the killer (if any).</summary>
        void AgentKilled(Agent victim, Agent killer);
    }

    /// <summary>Tells the battle's observer about the fight.</summary>
    public class BattleObserverMissionLogic : MissionLogic
    {
        public IBattleObserver BattleObserver { get; private set; }

        public void SetObserver(IBattleObserver observer) => BattleObserver = observer;

        /// <summary>A fallen man is counted on the scoreboard; when the player's agent falls, it shows the player's character as dead.</summary>
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (affectedAgent.IsHuman)
            {
                BattleObserver?.AgentKilled(affectedAgent, affectorAgent);
            }
            if (affectedAgent == Mission.MainAgent && BattleObserver is ViewModelCollection.ScoreboardVM scoreboard)
            {
                scoreboard.IsMainCharacterDead = true;
            }
        }
    }
}

namespace TaleWorlds.MountAndBlade.Source.Missions
{
    /// <summary>The options screen in a mission; the stand-in has no screens, so it adds nothing.</summary>
    public class MissionOptionsComponent : MissionLogic
    {
    }
}

namespace TaleWorlds.MountAndBlade.Source.Missions.Handlers
{
    /// <summary>Faces of the agents; no 3D here, so it adds nothing.</summary>
    public class MissionFacialAnimationHandler : MissionLogic
    {
    }
}
