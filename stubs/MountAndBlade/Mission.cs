// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// A fight with no 3D: its behaviours plus its agents. A hit (melee or missile) is printed to the
    /// combat log when it involves the player's agent, lowers the victim's health, and calls the
    /// behaviours; an agent with no health left is removed.
    /// </summary>
    public class Mission : IMission
    {
        /// <summary>A missile in flight, by its index in the mission; its entity is where it was launched.</summary>
        public class Missile
        {
            public int Index { get; }

            public Agent ShooterAgent { get; }

            public MissionWeapon Weapon { get; }

            public GameEntity Entity { get; }

            public Missile(int index, Agent shooterAgent, MissionWeapon weapon, GameEntity entity)
            {
                Index = index;
                ShooterAgent = shooterAgent;
                Weapon = weapon;
                Entity = entity;
            }
        }

        private readonly List<MissionBehaviour> _missionBehaviours = new List<MissionBehaviour>();
        private readonly List<Agent> _agents = new List<Agent>();
        private readonly Dictionary<int, Missile> _missiles = new Dictionary<int, Missile>();
        private int _nextMissileIndex;
        private int _nextAgentIndex;

        public static Mission Current { get; set; }

        public Scene Scene { get; }

        public IReadOnlyList<MissionBehaviour> MissionBehaviours => _missionBehaviours;

        /// <summary>The agents still in the mission.</summary>
        public IReadOnlyList<Agent> Agents => _agents;

        /// <summary>The missiles in flight.</summary>
        public IReadOnlyList<Missile> Missiles => _missiles.Values.ToList();

        public Agent MainAgent { get; set; }

        public Team PlayerTeam { get; set; }

        private TeamCollection _teams;

        public TeamCollection Teams => _teams ?? (_teams = new TeamCollection(this));

        /// <summary>The first team that is the player team's enemy.</summary>
        public Team PlayerEnemyTeam => Teams.FirstOrDefault(t => t.IsEnemyOf(PlayerTeam));

        /// <summary>The hot keys a player presses in the mission.</summary>
        public InputContext InputManager { get; } = new InputContext();

        /// <summary>A mission with no fight in it, such as a walk in town.</summary>
        public bool IsFriendlyMission { get; set; }

        /// <summary>Seconds passed in the mission.</summary>
        public float CurrentTime { get; private set; }

        public MissionResult MissionResult { get; private set; }

        public bool MissionEnded { get; private set; }

        /// <summary>What the mission is doing now (a battle, a tournament match, ...).</summary>
        public MissionMode Mode { get; private set; }

        public Mission(Scene scene)
        {
            Scene = scene;
        }

        public void AddMissionBehaviour(MissionBehaviour missionBehaviour)
        {
            missionBehaviour.Mission = this;
            _missionBehaviours.Add(missionBehaviour);
        }

        public T GetMissionBehaviour<T>() where T : class => _missionBehaviours.OfType<T>().FirstOrDefault();

        /// <summary>The mission goes into the mode; no camera or interface here, so nothing else changes.</summary>
        public void SetMissionMode(MissionMode newMode, bool atStart) => Mode = newMode;

        /// <summary>Puts a new agent into the mission and tells the behaviours.</summary>
        internal void AddAgent(Agent agent)
        {
            agent.Index = _nextAgentIndex++;
            _agents.Add(agent);
            foreach (MissionBehaviour behaviour in _missionBehaviours.ToArray())
            {
                behaviour.OnAgentCreated(agent);
            }
        }

        /// <summary>Puts a new agent built from the data into the mission; the first hero of a team leads it.</summary>
        public Agent SpawnAgent(AgentBuildData agentBuildData, bool spawnFromAgentVisuals = false, int formationTroopCount = 0)
        {
            Agent agent = new Agent(this, agentBuildData.AgentCharacter, agentBuildData.AgentTeam, 100f)
            {
                Position = agentBuildData.AgentInitialPosition,
                LookDirection = new Vec3(agentBuildData.AgentInitialDirection.x, agentBuildData.AgentInitialDirection.y),
                Origin = agentBuildData.AgentOrigin
            };
            agent.SpawnEquipment = agentBuildData.AgentOverridenSpawnEquipment ?? agentBuildData.AgentCharacter?.Equipment ?? new Equipment();
            agent.Equipment = new MissionEquipment(agent.SpawnEquipment);
            if (agent.Team != null && agent.Team.Leader == null && agent.IsHero)
            {
                agent.Team.Leader = agent;
            }
            AddAgent(agent);
            return agent;
        }

        /// <summary>Starts the fight over: every agent leaves, with no blows and no callbacks.</summary>
        public void ResetMission()
        {
            foreach (Agent agent in _agents)
            {
                agent.State = AgentState.Killed;
            }
            _agents.Clear();
            _missiles.Clear();
            MainAgent = null;
            foreach (Team team in Teams)
            {
                team.Leader = null;
            }
        }

        /// <summary>
        /// The player asks to leave: each logic may refuse (and say why). Returns whether the mission
        /// ended.
        /// </summary>
        public bool EndMissionRequest()
        {
            bool canPlayerLeave = true;
            foreach (MissionLogic logic in _missionBehaviours.OfType<MissionLogic>().ToArray())
            {
                logic.OnEndMissionRequest(out bool canLeave);
                canPlayerLeave &= canLeave;
            }
            if (canPlayerLeave)
            {
                EndMission();
            }
            return canPlayerLeave;
        }

        /// <summary>
        /// Ends the mission. The result (won when the player's team is the only side left standing)
        /// is given to the logics first.
        /// </summary>
        public void EndMission()
        {
            if (MissionEnded)
            {
                return;
            }
            Team enemyTeam = PlayerEnemyTeam;
            bool playerVictory = PlayerTeam != null && PlayerTeam.ActiveAgents.Count > 0 && (enemyTeam == null || enemyTeam.ActiveAgents.Count == 0);
            bool playerDefeated = PlayerTeam != null && PlayerTeam.ActiveAgents.Count == 0;
            MissionResult = new MissionResult(playerVictory, playerDefeated);
            foreach (MissionLogic logic in _missionBehaviours.OfType<MissionLogic>().ToArray())
            {
                logic.OnMissionResultReady(MissionResult);
            }
            MissionEnded = true;
            if (Game.Current?.GameStateManager.ActiveState is MissionState state && state.CurrentMission == this)
            {
                Game.Current.GameStateManager.PopState();
            }
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>The agents whose ground position is within range of the point.</summary>
        public IEnumerable<Agent> GetAgentsInRange(Vec2 position, float range, bool excludeMounts = false)
        {
            return _agents.Where(a => a.Position.AsVec2.Distance(position) <= range && (!excludeMounts || a.IsHuman)).ToList();
        }

        /// <summary>The agent turns to look at the other agent.</summary>
        public void AgentLookingAtAgent(Agent agent1, Agent agent2)
        {
            agent1.LookDirection = (agent2.Position - agent1.Position).NormalizedCopy();
        }

        /// <summary>Time passes in the mission.</summary>
        public void Tick(float dt)
        {
            CurrentTime += dt;
            foreach (Agent agent in _agents)
            {
                agent.Equipment.Reload(agent.GetWieldedItemIndex(Agent.HandIndex.MainHand), dt);
            }
            foreach (MissionBehaviour behaviour in _missionBehaviours.ToArray())
            {
                behaviour.OnMissionTick(dt);
            }
        }

        /// <summary>The attacker hits the victim with a melee weapon for this much damage.</summary>
        public void MeleeHit(Agent attacker, Agent victim, MissionWeapon weapon, int damage)
        {
            AttackCollisionData collision = new AttackCollisionData
            {
                AffectorWeaponSlotOrMissileIndex = -1,
                VictimHitBodyPart = BoneBodyPartType.Chest,
                InflictedDamage = damage
            };
            Hit(attacker, victim, weapon, ref collision);
        }

        /// <summary>The shooter looses a missile from the weapon in the slot where it looks, and tells the behaviours;
        /// returns its index, or -1 when the weapon is a crossbow that is not loaded. The shot leaves a crossbow unloaded.</summary>
        public int ShootMissile(Agent shooter, EquipmentIndex slot)
        {
            MissionWeapon weapon = shooter.Equipment[slot];
            if (!weapon.IsLoaded)
            {
                return -1;
            }
            shooter.Equipment.SetReloadPhaseOfSlot(slot, 0);
            Mat3 orientation = Mat3.Identity;
            orientation.f = shooter.LookDirection;
            orientation.Orthonormalize();
            int index = _nextMissileIndex++;
            _missiles[index] = new Missile(index, shooter, weapon, new GameEntity(new MatrixFrame(orientation, shooter.Position)));
            Vec3 velocity = shooter.LookDirection * (weapon.CurrentUsageItem?.MissileSpeed ?? 0);
            foreach (MissionBehaviour behaviour in _missionBehaviours.ToArray())
            {
                behaviour.OnAgentShootMissile(shooter, slot, shooter.Position, velocity, orientation, false, -1);
            }
            return index;
        }

        /// <summary>
        /// A missile the mission launches for the shooter (the behaviours are not told): it starts at
        /// the position with the orientation, under the forced index when one is given. No flight here,
        /// so the speeds are not kept.
        /// </summary>
        public void AddCustomMissile(Agent shooterAgent, MissionWeapon missileWeapon, Vec3 position, Vec3 direction, Mat3 orientation,
            float baseSpeed, float speed, bool addRigidBody, MissionObject missionObjectToIgnore, int forcedMissileIndex = -1)
        {
            int index = forcedMissileIndex >= 0 ? forcedMissileIndex : _nextMissileIndex++;
            _missiles[index] = new Missile(index, shooterAgent, missileWeapon, new GameEntity(new MatrixFrame(orientation, position)));
        }

        /// <summary>The missile hits the victim for this much damage; for an area missile the engine's area-damage callback runs.</summary>
        public void MissileHit(int missileIndex, Agent victim, int damage)
        {
            Missile missile = _missiles[missileIndex];
            AttackCollisionData collision = new AttackCollisionData
            {
                IsMissile = true,
                AffectorWeaponSlotOrMissileIndex = missileIndex,
                VictimHitBodyPart = BoneBodyPartType.Chest,
                InflictedDamage = damage
            };
            Blow blow = Hit(missile.ShooterAgent, victim, missile.Weapon, ref collision);
            // Only a missile that bursts over an area (a weapon with the AffectsArea flag) calls back.
            if (missile.Weapon.CurrentUsageItem != null && missile.Weapon.CurrentUsageItem.WeaponFlags.HasAnyFlag(WeaponFlags.AffectsArea))
            {
                MissileAreaDamageCallback(ref collision, ref blow, victim, missile.ShooterAgent);
            }
            _missiles.Remove(missileIndex);
        }

        private Blow Hit(Agent attacker, Agent victim, MissionWeapon weapon, ref AttackCollisionData collision)
        {
            CombatLogData combatLog = new CombatLogData
            {
                IsAttackerAgentMine = attacker != null && attacker == MainAgent,
                IsVictimAgentMine = victim == MainAgent,
                InflictedDamage = collision.InflictedDamage,
                IsFatalDamage = victim.Health - collision.InflictedDamage <= 0f
            };
            PrintAttackCollisionResults(attacker, victim, null, ref collision, ref combatLog, false);
            Blow blow = new Blow
            {
                Position = victim.Position,
                VictimBodyPart = collision.VictimHitBodyPart,
                InflictedDamage = collision.InflictedDamage,
                SelfInflictedDamage = collision.SelfInflictedDamage,
                AbsorbedByArmor = collision.AbsorbedByArmor,
                DamageCalculated = true
            };
            RegisterBlow(attacker, victim, null, blow, collision, weapon);
            return blow;
        }

        /// <summary>Shows the hit in the combat log when the player's agent gave or took it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrintAttackCollisionResults(Agent attackerAgent, Agent victimAgent, GameEntity hitEntity,
            ref AttackCollisionData attackCollisionData, ref CombatLogData combatLog, bool cancelDamage)
        {
            if (!combatLog.IsAttackerAgentMine && !combatLog.IsAttackerAgentRiderAgentMine && !combatLog.IsVictimAgentMine
                && !combatLog.IsVictimAgentRiderAgentMine)
            {
                return;
            }
            foreach ((string text, uint color) in combatLog.GetLogString())
            {
                InformationManager.DisplayMessage(new InformationMessage(text, Color.FromUint(color)));
            }
        }

        /// <summary>
        /// Called after a missile's hit. The stand-in has no explosions of its own, so nothing more is
        /// hurt here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MissileAreaDamageCallback(ref AttackCollisionData collisionDataInput, ref Blow blowInput, Agent alreadyDamagedAgent,
            Agent shooterAgent)
        {
        }

        /// <summary>The blow lowers the victim's health and is reported to the behaviours; at no health the victim is removed.</summary>
        private void RegisterBlow(Agent attacker, Agent victim, GameEntity realHitEntity, Blow b, AttackCollisionData collisionData,
            MissionWeapon attackerWeapon)
        {
            if (victim == null || !victim.IsActive())
            {
                return;
            }
            int damage = Math.Max(0, b.InflictedDamage);
            victim.Health = Math.Max(0f, victim.Health - damage);
            foreach (MissionBehaviour behaviour in _missionBehaviours.ToArray())
            {
                behaviour.OnAgentHit(victim, attacker, damage, in attackerWeapon);
            }
            // Nothing is blocked and no siege engine is hit here, and no shot difficulty is worked out.
            float hitDistance = attacker != null ? attacker.Position.Distance(victim.Position) : 0f;
            foreach (MissionBehaviour behaviour in _missionBehaviours.ToArray())
            {
                behaviour.OnScoreHit(victim, attacker, attackerWeapon.CurrentUsageItem, false, false, in b, in collisionData, damage, hitDistance, 0f);
            }
            if (victim.Health <= 0f)
            {
                RemoveAgent(victim, attacker);
            }
        }

        /// <summary>The cheat kills the player's agent (killYourself), or its enemies: all of them
        /// (killAll) or the first one (killEnemy); there are no horses here. True when one was killed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool KillCheats(bool killAll, bool killEnemy, bool killHorse, bool killYourself)
        {
            List<Agent> enemies = MainAgent == null ? new List<Agent>() : _agents.Where(a => a.Team != null && a.Team.IsEnemyOf(MainAgent.Team)).ToList();
            List<Agent> victims = killYourself ? new List<Agent> { MainAgent } : killAll ? enemies : enemies.Take(killEnemy ? 1 : 0).ToList();
            victims.RemoveAll(v => v == null);
            foreach (Agent victim in victims)
            {
                KillAgentCheat(victim);
            }
            return victims.Count > 0;
        }

        /// <summary>The agent dies at once, killed by nobody.</summary>
        public void KillAgentCheat(Agent agent)
        {
            agent.Health = 0f;
            RemoveAgent(agent, null);
        }

        private void RemoveAgent(Agent agent, Agent affectorAgent)
        {
            agent.State = AgentState.Killed;
            _agents.Remove(agent);
            foreach (MissionBehaviour behaviour in _missionBehaviours.ToArray())
            {
                behaviour.OnAgentRemoved(agent, affectorAgent, AgentState.Killed, new KillingBlow());
            }
            if (MainAgent == agent)
            {
                MainAgent = null;
            }
        }
    }

    /// <summary>What a mission is doing.</summary>
    public enum MissionMode
    {
        StartUp,
        Battle,
        Tournament
    }

    /// <summary>A thing of the scene that a mission uses (a door, a siege engine); the stand-in's scenes have none.</summary>
    public class MissionObject
    {
    }
}
