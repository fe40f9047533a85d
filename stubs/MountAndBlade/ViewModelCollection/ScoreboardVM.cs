// Stand-in for the game's TaleWorlds.MountAndBlade.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;

namespace TaleWorlds.MountAndBlade.ViewModelCollection
{
    /// <summary>The battle's scoreboard: it follows the fight as its observer.</summary>
    public class ScoreboardVM : ViewModel, IBattleObserver
    {
        /// <summary>Whether the player's character is down (the scoreboard then offers to leave).</summary>
        public bool IsMainCharacterDead { get; set; }

        public SPScoreboardSideVM Attackers { get; } = new SPScoreboardSideVM();

        public SPScoreboardSideVM Defenders { get; } = new SPScoreboardSideVM();

        /// <summary>An agent fell: its troop's line counts a dead man, the killer's troop's line a kill.</summary>
        public void AgentKilled(Agent victim, Agent killer)
        {
            SPScoreboardUnitVM victimUnit = SideOf(victim)?.FindUnit(victim.Character);
            if (victimUnit != null)
            {
                victimUnit.Score.Dead++;
            }
            SPScoreboardUnitVM killerUnit = killer == null || killer == victim ? null : SideOf(killer)?.FindUnit(killer.Character);
            if (killerUnit != null)
            {
                killerUnit.Score.Kill++;
            }
        }

        private SPScoreboardSideVM SideOf(Agent agent)
        {
            return agent.Team?.Side == BattleSideEnum.Attacker ? Attackers : agent.Team?.Side == BattleSideEnum.Defender ? Defenders : null;
        }
    }
}
