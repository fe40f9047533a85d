// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>The campaign's models: for each kind, the last one in the starter's model list (a module may swap them).</summary>
    public class GameModels
    {
        private readonly CampaignGameStarter _starter;

        public GameModels(CampaignGameStarter starter)
        {
            _starter = starter;
        }

        public PartySpeedModel PartySpeedCalculatingModel => Get<PartySpeedModel>();

        public PartyMoraleModel PartyMoraleModel => Get<PartyMoraleModel>();

        public ClanPoliticsModel ClanPoliticsModel => Get<ClanPoliticsModel>();

        public DiplomacyModel DiplomacyModel => Get<DiplomacyModel>();

        public CharacterDevelopmentModel CharacterDevelopmentModel => Get<CharacterDevelopmentModel>();

        private T Get<T>() where T : GameModel => _starter.Models.OfType<T>().LastOrDefault();
    }

    public abstract class PartySpeedModel : GameModel
    {
        public abstract float CalculateFinalSpeed(MobileParty mobileParty, float baseSpeed, StatExplainer explanation);
    }

    public abstract class PartyMoraleModel : GameModel
    {
        public abstract float GetEffectivePartyMorale(MobileParty mobileParty, StatExplainer explanation = null);
    }

    public abstract class ClanPoliticsModel : GameModel
    {
        public abstract float CalculateInfluenceChange(Clan clan, StatExplainer explanation = null);
    }

    public abstract class DiplomacyModel : GameModel
    {
        /// <summary>The pair of heroes whose relation stands for the relation between these two.</summary>
        public abstract void GetHeroesForEffectiveRelation(Hero hero1, Hero hero2, out Hero effectiveHero1, out Hero effectiveHero2);
    }

    public abstract class CharacterDevelopmentModel : GameModel
    {
        /// <summary>The skill experience needed to reach this skill level.</summary>
        public abstract int GetXpRequiredForSkillLevel(int skillLevel);

        /// <summary>The experience between the hero's skill level and the level that many levels on.</summary>
        public int GetXpAmountForSkillLevelChange(Hero hero, SkillObject skill, int skillLevelChange)
        {
            int level = hero.GetSkillValue(skill);
            return GetXpRequiredForSkillLevel(level + skillLevelChange) - GetXpRequiredForSkillLevel(level);
        }
    }
}
