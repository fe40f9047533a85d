using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;

namespace ArmsDealer 
{
    /// <summary>
    /// Party size limit of the player's clan
    /// </summary>
    public class MoreTroopsModel : DefaultClanTierModel 
    {
        /// <summary>
        /// Party size limit model. The override applies only when isIncreaseTroopNum is true.
        /// </summary>
        public int troopNum;
        public static MoreTroopsModel instance;
        public bool isIncreaseTroopNum;

        public MoreTroopsModel() 
        {
            instance = this;
            this.isIncreaseTroopNum = false;
        }

        /// <summary>
        /// Get the number of parties allowed. When isIncreaseTroopNum is true, the player's clan gets 60, otherwise the original data
        /// </summary>
        /// <param name="clan"></param>
        /// <param name="clanTierToCheck"></param>
        /// <returns></returns>
        public override int GetPartyLimitForTier(Clan clan, int clanTierToCheck) 
        {
            // The same limit of 60 is returned for every tier asked about, and only for the main
            // hero's clan.
            if (this.isIncreaseTroopNum && (clan == Hero.MainHero.Clan))
                return 60;
            else
                return base.GetPartyLimitForTier(clan, clanTierToCheck);
        }
    }
}
