// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>One side's team in a mission; teams on different sides are enemies.</summary>
    public class Team
    {
        public Mission Mission { get; }

        public BattleSideEnum Side { get; }

        public bool IsPlayerTeam => Mission != null && Mission.PlayerTeam == this;

        /// <summary>The team's agents that are still in the fight.</summary>
        public List<Agent> ActiveAgents => Mission.Agents.Where(a => a.Team == this && a.IsActive()).ToList();

        /// <summary>The team's general: the first hero spawned into it, unless set otherwise.</summary>
        public Agent Leader { get; set; }

        public bool IsPlayerAlly => Mission?.PlayerTeam != null && Side == Mission.PlayerTeam.Side;

        public uint Color { get; }

        public uint Color2 { get; }

        public Team(Mission mission, BattleSideEnum side, uint color = 0, uint color2 = 0)
        {
            Mission = mission;
            Side = side;
            Color = color;
            Color2 = color2;
        }

        public bool IsEnemyOf(Team otherTeam) => otherTeam != null && otherTeam != this && Side != BattleSideEnum.None
            && otherTeam.Side != BattleSideEnum.None && otherTeam.Side != Side;
    }
}
