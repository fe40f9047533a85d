// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>A mission's teams.</summary>
    public class TeamCollection : IEnumerable<Team>
    {
        private readonly Mission _mission;
        private readonly List<Team> _teams = new List<Team>();

        public TeamCollection(Mission mission)
        {
            _mission = mission;
        }

        public int Count => _teams.Count;

        public Team Attacker => _teams.FirstOrDefault(t => t.Side == BattleSideEnum.Attacker);

        public Team Defender => _teams.FirstOrDefault(t => t.Side == BattleSideEnum.Defender);

        /// <summary>
        /// The banner and the three flags are ignored in this stub, unlike the game's
        /// TeamCollection, which gives the banner to the new team.
        /// </summary>
        public Team Add(BattleSideEnum side, uint color = uint.MaxValue, uint color2 = uint.MaxValue, Banner banner = null,
            bool sideControlsFormation = true, bool canControlFormationOrder = true, bool isPlayerGeneral = true)
        {
            Team team = new Team(_mission, side, color, color2);
            _teams.Add(team);
            return team;
        }

        public IEnumerator<Team> GetEnumerator() => _teams.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
