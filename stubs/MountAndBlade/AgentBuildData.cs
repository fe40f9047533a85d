// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>Where a mission's agent comes from (a party's troop, a settlement's people, ...).</summary>
    public interface IAgentOriginBase
    {
        BasicCharacterObject Troop { get; }

        /// <summary>The banner the agent fights under, if any.</summary>
        Banner Banner { get; }

        /// <summary>The seed of the troop the agent stands for (0 when it names none).</summary>
        int UniqueSeed { get; }
    }

    /// <summary>What a new agent is made of, set step by step before Mission.SpawnAgent.</summary>
    public class AgentBuildData
    {
        public BasicCharacterObject AgentCharacter { get; }

        public BodyProperties AgentBodyProperties { get; private set; }

        public Team AgentTeam { get; private set; }

        public Vec3 AgentInitialPosition { get; private set; }

        public Vec2 AgentInitialDirection { get; private set; }

        public Equipment AgentOverridenSpawnEquipment { get; private set; }

        public IAgentOriginBase AgentOrigin { get; private set; }

        public AgentBuildData(BasicCharacterObject character)
        {
            AgentCharacter = character;
        }

        public AgentBuildData BodyProperties(BodyProperties bodyProperties)
        {
            AgentBodyProperties = bodyProperties;
            return this;
        }

        public AgentBuildData Team(Team team)
        {
            AgentTeam = team;
            return this;
        }

        public AgentBuildData InitialPosition(in Vec3 position)
        {
            AgentInitialPosition = position;
            return this;
        }

        public AgentBuildData InitialDirection(in Vec2 direction)
        {
            AgentInitialDirection = direction;
            return this;
        }

        public AgentBuildData Equipment(Equipment equipment)
        {
            AgentOverridenSpawnEquipment = equipment;
            return this;
        }

        public AgentBuildData TroopOrigin(IAgentOriginBase troopOrigin)
        {
            AgentOrigin = troopOrigin;
            return this;
        }
    }
}
