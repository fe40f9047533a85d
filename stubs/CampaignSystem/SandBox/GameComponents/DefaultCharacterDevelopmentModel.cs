// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    /// <summary>Skill experience: each level costs 10 experience more than the one before.</summary>
    public class DefaultCharacterDevelopmentModel : CharacterDevelopmentModel
    {
        public override int GetXpRequiredForSkillLevel(int skillLevel)
        {
            return skillLevel <= 0 ? 0 : 5 * skillLevel * (skillLevel + 1);
        }
    }
}
