using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.MissionLogics
{
    /// <summary>
    /// Fights one match of the betting tournament in the arena: it puts each team of the match at its
    /// own spawn point, counts each fighter's hits on other teams as score, and tells when the match
    /// is over. ADFightTournamentMissionLogic drives it match by match.
    /// </summary>
    public class ADTournamentFightMissionController : MissionLogic
    {
        private readonly CultureObject _culture;
        private ADTournamentMatch _match;

        public ADTournamentFightMissionController(CultureObject culture)
        {
            _culture = culture;
        }

        /// <summary>
        /// Before the final the fighters wear the arena's arms (the town culture's basic troop's
        /// equipment); in the final they wear their own. When the player joins, the player commands
        /// the fighter whose tea fee was paid.
        /// </summary>
        public void StartMatch(ADTournamentMatch match, bool isPlayerJoining, bool isLastRound)
        {
            _match = match;
            int teamNumber = 0;
            foreach (ADTournamentTeam team in match.Teams)
            {
                teamNumber++;
                Team missionTeam = Mission.Teams.Add(BattleSideEnum.None);
                // The arena's spawn points are tagged sp_arena_1 to sp_arena_4, one for each team.
                List<GameEntity> points = Mission.Scene.FindEntitiesWithTag("sp_arena_" + teamNumber).ToList();
                Vec3 position = points.Count > 0 ? points[0].GetGlobalFrame().origin : new Vec3(10f * teamNumber);
                foreach (ADTournamentParticipant participant in team.Participants)
                {
                    participant.MatchEquipment = isLastRound ? participant.Character.Equipment : _culture.BasicTroop.Equipment;
                    AgentBuildData agentBuildData = new AgentBuildData(participant.Character).Team(missionTeam).InitialPosition(in position)
                        .Equipment(participant.MatchEquipment).TroopOrigin(new SimpleAgentOrigin(participant.Character, -1, null, participant.Descriptor));
                    participant.Agent = Mission.SpawnAgent(agentBuildData);
                    if (isPlayerJoining && participant.IsTeaCost)
                    {
                        Mission.PlayerTeam = missionTeam;
                        participant.Agent.Controller = Agent.ControllerType.Player;
                    }
                }
            }
        }

        /// <summary>
        /// A skipped match is not fought: each fighter scores at random up to its level plus ten, so
        /// stronger fighters tend to go on.
        /// </summary>
        public void SkipMatch(ADTournamentMatch match)
        {
            foreach (ADTournamentParticipant participant in match.Participants)
            {
                participant.AddScore(MBRandom.RandomInt(1, participant.Character.Level + 11));
            }
        }

        /// <summary>
        /// The fought match is over when no more than one team has a fighter standing.
        /// </summary>
        public bool IsMatchEnded()
        {
            return _match != null && _match.Teams.Count(t => t.Participants.Any(p => p.Agent != null && p.Agent.IsActive())) <= 1;
        }

        /// <summary>
        /// The fighters leave the arena, so the next match starts with it empty.
        /// </summary>
        public void OnMatchEnded()
        {
            if (_match == null)
            {
                return;
            }
            foreach (ADTournamentParticipant participant in _match.Participants)
            {
                participant.Agent = null;
            }
            Mission.ResetMission();
            _match = null;
        }

        /// <summary>
        /// A hit on a fighter of another team scores the health it took.
        /// </summary>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon affectorWeapon)
        {
            if (_match == null || affectorAgent == null)
            {
                return;
            }
            ADTournamentParticipant attacker = _match.Participants.FirstOrDefault(p => p.Agent == affectorAgent);
            ADTournamentParticipant victim = _match.Participants.FirstOrDefault(p => p.Agent == affectedAgent);
            if (attacker != null && victim != null && attacker.Team != victim.Team)
            {
                attacker.AddScore(damage);
            }
        }
    }
}
