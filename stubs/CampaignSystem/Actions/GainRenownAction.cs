// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Adds renown to the hero's clan.</summary>
    public static class GainRenownAction
    {
        public static void Apply(Hero hero, float renownValue, bool doNotNotify = false)
        {
            if (hero?.Clan != null)
            {
                hero.Clan.Renown += renownValue;
            }
        }
    }
}
