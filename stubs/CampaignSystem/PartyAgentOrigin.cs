// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>An agent that stands for one of a party's troops or heroes.</summary>
    public class PartyAgentOrigin : IAgentOriginBase
    {
        public PartyBase Party { get; }

        public BasicCharacterObject Troop { get; }

        /// <summary>The stand-in's parties carry no banner.</summary>
        public Banner Banner => null;

        /// <summary>A party's troops are counted, not named, so the agent names no single troop.</summary>
        public int UniqueSeed => 0;

        public PartyAgentOrigin(PartyBase party, CharacterObject character)
        {
            Party = party;
            Troop = character;
        }

        /// <summary>The agent fell: a troop dies and leaves the party; a hero is only knocked out (1 hit point left).</summary>
        public void SetKilled()
        {
            CharacterObject character = (CharacterObject)Troop;
            if (character.IsHero)
            {
                character.HeroObject.HitPoints = 1;
            }
            else
            {
                Party.MemberRoster.AddToCounts(character, -1);
            }
        }
    }
}
