// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Moves a hero into a party's members, out of the party or settlement the hero was in.</summary>
    public static class AddHeroToPartyAction
    {
        public static void Apply(Hero hero, MobileParty party, bool showNotification = true)
        {
            if (hero.PartyBelongedTo == party)
            {
                return;
            }
            hero.PartyBelongedTo?.MemberRoster.AddToCounts(hero.CharacterObject, -1);
            hero.StayingInSettlement = null;
            hero.PartyBelongedTo = party;
            party.MemberRoster.AddToCounts(hero.CharacterObject, 1);
        }
    }
}
