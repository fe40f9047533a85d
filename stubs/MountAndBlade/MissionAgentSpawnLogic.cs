// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// Puts a map battle's troops into the mission: one team for each side (the player's side is the
    /// player team), every party's heroes and healthy troops in roster order, the side's leader
    /// first (so a lord leads his team). They stand in a row at their side's spawn point
    /// (sp_attacker, sp_defender), 3 apart. The player's hero is the player's agent.
    /// </summary>
    public class MissionAgentSpawnLogic : MissionLogic
    {
        private readonly MapEvent _mapEvent;

        public MissionAgentSpawnLogic(MapEvent mapEvent)
        {
            _mapEvent = mapEvent;
        }

        public override void AfterStart()
        {
            foreach (MapEventSide side in new[] { _mapEvent.AttackerSide, _mapEvent.DefenderSide })
            {
                IFaction faction = side.LeaderParty?.MobileParty?.ActualClan;
                Team team = Mission.Teams.Add(side.MissionSide, faction?.Color ?? 0, faction?.Color2 ?? 0);
                if (side.Parties.Contains(PartyBase.MainParty))
                {
                    Mission.PlayerTeam = team;
                }
                string tag = side.MissionSide == BattleSideEnum.Attacker ? "sp_attacker" : "sp_defender";
                Vec3 start = Mission.Scene?.FindEntityWithTag(tag)?.GetGlobalFrame().origin ?? new Vec3(0f, side.MissionSide == BattleSideEnum.Attacker ? 0f : 300f);
                int place = 0;
                foreach (PartyBase party in side.Parties)
                {
                    foreach (TroopRosterElement element in party.MemberRoster.GetTroopRoster().OrderBy(e => e.Character.IsHero && e.Character.HeroObject == party.LeaderHero ? 0 : 1))
                    {
                        for (int i = 0; i < element.Number - element.WoundedNumber; i++)
                        {
                            Spawn(party, element.Character, team, new Vec3(start.x + 3f * place++, start.y, start.z));
                        }
                    }
                }
            }
        }

        private void Spawn(PartyBase party, CharacterObject character, Team team, Vec3 position)
        {
            AgentBuildData data = new AgentBuildData(character).Team(team).InitialPosition(in position).TroopOrigin(new PartyAgentOrigin(party, character));
            if (character.IsHero)
            {
                data.Equipment(character.HeroObject.BattleEquipment);
            }
            Agent agent = Mission.SpawnAgent(data);
            if (character.IsHero)
            {
                agent.HealthLimit = character.HeroObject.MaxHitPoints;
                agent.Health = character.HeroObject.HitPoints;
            }
            if (character.IsHero && character.HeroObject == Hero.MainHero)
            {
                agent.Controller = Agent.ControllerType.Player;
            }
            agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(out EquipmentIndex mainHand, out EquipmentIndex offHand, out bool _);
            foreach (EquipmentIndex slot in new[] { offHand, mainHand }.Where(s => s != EquipmentIndex.None))
            {
                agent.TryToWieldWeaponInSlot(slot, Agent.WeaponWieldActionType.Instant, true);
            }
        }
    }
}
