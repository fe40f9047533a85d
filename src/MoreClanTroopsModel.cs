/*
 * Replaces the clan tier model so that, while isIncreaseTroopNum is true, the main hero's clan
 * gets a party limit of 60 at every tier; all other clans, or the flag being false, fall back to
 * the default limit.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;

namespace ArmsDealer
{
    public class MoreClanTroopsModel : DefaultClanTierModel
    {
        public int troopNum;
        public static MoreClanTroopsModel instance;
        public bool isIncreaseTroopNum;
        public MoreClanTroopsModel()
        {
            instance = this;
            isIncreaseTroopNum = false;
        }

        public override int GetPartyLimitForTier(Clan clan, int clanTierToCheck)
        {
            if (isIncreaseTroopNum && clan == Hero.MainHero.Clan)
            {
                return 60;
            }

            return base.GetPartyLimitForTier(clan, clanTierToCheck);
        }
    }
}
