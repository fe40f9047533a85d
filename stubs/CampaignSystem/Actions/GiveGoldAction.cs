// Stand-in for the game's TaleWorlds.CampaignSystem.Actions, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem.Actions
{
    /// <summary>Moves gold between heroes (and settlements); a null giver creates it, a null recipient spends it.</summary>
    public static class GiveGoldAction
    {
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
        {
            giverHero?.ChangeHeroGold(-amount);
            recipientHero?.ChangeHeroGold(amount);
        }

        /// <summary>The hero's gold goes to the settlement (its town or village).</summary>
        public static void ApplyForCharacterToSettlement(Hero giverHero, Settlement settlement, int amount, bool disableNotification = false)
        {
            giverHero?.ChangeHeroGold(-amount);
            ((SettlementComponent)settlement?.Town ?? settlement?.Village)?.ChangeGold(amount);
        }

        /// <summary>The hero's gold goes to the party: a settlement's party to its settlement, else to its leader.</summary>
        public static void ApplyForCharacterToParty(Hero giverHero, PartyBase party, int amount, bool disableNotification = false)
        {
            if (party?.Settlement != null)
            {
                ApplyForCharacterToSettlement(giverHero, party.Settlement, amount, disableNotification);
            }
            else
            {
                ApplyBetweenCharacters(giverHero, party?.LeaderHero, amount, disableNotification);
            }
        }
    }
}
