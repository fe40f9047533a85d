// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    public static class EnterSettlementAction
    {
        /// <summary>The hero alone (no party) comes to stay in the settlement.</summary>
        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement)
        {
            hero.StayingInSettlement = settlement;
        }
    }
}
