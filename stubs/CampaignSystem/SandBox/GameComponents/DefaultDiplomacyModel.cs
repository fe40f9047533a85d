// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    /// <summary>Relations are personal: the relation between two heroes is their own.</summary>
    public class DefaultDiplomacyModel : DiplomacyModel
    {
        public override void GetHeroesForEffectiveRelation(Hero hero1, Hero hero2, out Hero effectiveHero1, out Hero effectiveHero2)
        {
            effectiveHero1 = hero1;
            effectiveHero2 = hero2;
        }
    }
}
