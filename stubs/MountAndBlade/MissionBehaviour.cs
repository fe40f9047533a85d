// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>A part of a mission's logic: the mission calls these as agents appear, are hit and leave, and as time runs.</summary>
    public abstract class MissionBehaviour
    {
        public Mission Mission { get; internal set; }

        public virtual void OnAgentCreated(Agent agent)
        {
        }

        public virtual void OnAgentHit(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon affectorWeapon)
        {
        }

        /// <summary>A hit that counts for the score: what it took from the victim, and how far apart the two were.</summary>
        public virtual void OnScoreHit(Agent affectedAgent, Agent affectorAgent, WeaponComponentData attackerWeapon, bool isBlocked, bool isSiegeEngineHit,
            in Blow blow, in AttackCollisionData collisionData, float damagedHp, float hitDistance, float shotDifficulty)
        {
        }

        /// <summary>The agent shot the weapon in the slot: the missile starts at the position, with this velocity and orientation.</summary>
        public virtual void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
        }

        public virtual void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
        }

        public virtual void OnMissionTick(float dt)
        {
        }

        /// <summary>Called once the mission has started, with all its behaviours added.</summary>
        public virtual void AfterStart()
        {
        }
    }

    public abstract class MissionLogic : MissionBehaviour
    {
        /// <summary>Called when the mission's result is known.</summary>
        public virtual void OnMissionResultReady(MissionResult missionResult)
        {
        }

        /// <summary>The player asks to leave; a logic may refuse, with an inquiry to show or none.</summary>
        public virtual InquiryData OnEndMissionRequest(out bool canPlayerLeave)
        {
            canPlayerLeave = true;
            return null;
        }
    }
}
