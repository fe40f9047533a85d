// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>Relations between heroes: one value per pair, -100..100, 0 until set.</summary>
    public static class CharacterRelationManager
    {
        public static int GetHeroRelation(Hero hero1, Hero hero2) => hero1.GetRelation(hero2);
    }
}
