// Stand-in for the game's SandBox, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SandBox.TournamentMissions.Missions
{
    /// <summary>
    /// The logic of a tournament mission; a mission that has it is a tournament. One match: the
    /// player against up to three fighters from the player's party (its other heroes first, then one
    /// of each troop), at the arena's spawn points. The match is over when one side has no one
    /// standing.
    /// </summary>
    public class TournamentBehavior : MissionLogic
    {
        private bool _matchEnded;

        public override void AfterStart()
        {
            Team playerTeam = Mission.Teams.Add(BattleSideEnum.Defender);
            Team opponents = Mission.Teams.Add(BattleSideEnum.Attacker);
            Mission.PlayerTeam = playerTeam;
            List<GameEntity> points = Mission.Scene.FindEntitiesWithTag("sp_arena_1").Concat(Mission.Scene.FindEntitiesWithTag("sp_arena_2"))
                .Concat(Mission.Scene.FindEntitiesWithTag("sp_arena_3")).Concat(Mission.Scene.FindEntitiesWithTag("sp_arena_4")).ToList();
            List<CharacterObject> fighters = MobileParty.MainParty.MemberRoster.GetTroopRoster()
                .Where(e => e.Character.HeroObject != Hero.MainHero && e.Number > e.WoundedNumber)
                .OrderBy(e => e.Character.IsHero ? 0 : 1).Select(e => e.Character).Take(3).ToList();
            Spawn(CharacterObject.PlayerCharacter, playerTeam, points.Count > 0 ? points[0].GetGlobalFrame().origin : new Vec3()).Controller = Agent.ControllerType.Player;
            for (int i = 0; i < fighters.Count; i++)
            {
                Spawn(fighters[i], opponents, points.Count > i + 1 ? points[i + 1].GetGlobalFrame().origin : new Vec3(10f * (i + 1)));
            }
        }

        private Agent Spawn(CharacterObject character, Team team, Vec3 position)
        {
            AgentBuildData data = new AgentBuildData(character).Team(team).InitialPosition(in position).TroopOrigin(new SimpleAgentOrigin(character));
            if (character.IsHero)
            {
                data.Equipment(character.HeroObject.BattleEquipment);
            }
            return Mission.SpawnAgent(data);
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (_matchEnded || (Mission.PlayerTeam.ActiveAgents.Count > 0 && Mission.PlayerEnemyTeam.ActiveAgents.Count > 0))
            {
                return;
            }
            _matchEnded = true;
            bool won = Mission.PlayerTeam.ActiveAgents.Count > 0;
            InformationManager.DisplayMessage(new InformationMessage(won ? "You have won the match." : "You have lost the match."));
        }
    }
}
