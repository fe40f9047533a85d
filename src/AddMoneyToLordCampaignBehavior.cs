/*
 * Pays town-owning clan leaders and trains troops in lord-led parties once a week, driven by two
 * config values. Each weekly tick gives town owners gold scaled by town prosperity, and sums the
 * player clan's share into one on-screen notice. It then adds troop XP scaled by clan tier through
 * GetMoneyRate. Nothing is kept between ticks, so nothing is saved.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using ArmsDealer.Utils;

namespace ArmsDealer
{
    public class AddMoneyToLordCampaignBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            // The listener is non-serialized, so it is added again by RegisterEvents on each load
            // rather than stored in the save.
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, WeeklyThings);
        }

        private void WeeklyThings()
        {
            if (ConfigManager.Instance.Config.AddMoneyToLord > 0)
            {
                // Add to All Lords
                int bonus = 0;
                // A clan leader is paid once for each town the clan owns, so gold adds up across
                // towns, and the IsTown check skips villages and castles.
                foreach (Settlement settlement in Settlement.All)
                {
                    if (settlement.IsTown && settlement.OwnerClan != null)
                    {
                        Hero lord = settlement.OwnerClan.Leader;
                        if (lord != null && lord.IsAlive && lord.Clan != null)
                        {
                            // Gold is the config factor times prosperity, truncated to an int; for
                            // example, 0.1 at prosperity 5000 gives 500.
                            int goldAmount = (int)(ConfigManager.Instance.Config.AddMoneyToLord * settlement.Town.Prosperity);
                            lord.ChangeHeroGold(goldAmount);
                            if (lord.Clan == Clan.PlayerClan)
                            {
                                // Only payouts to the player clan are summed, so the notice shows
                                // just what the player received.
                                bonus += goldAmount;
                            }
                        }
                    }
                }
                if (bonus > 0)
                {
                    ADInfo.Display("{=adBankBonusInfo}", Colors.Green, bonus.ToString());
                }
            }
            if (ConfigManager.Instance.Config.AddXpToLord > 0)
            {
                // Add XP for All Lord's Troops
                foreach (MobileParty p in MobileParty.All)
                {
                    Hero leader = p.LeaderHero;
                    if (leader != null && leader.IsAlive && !leader.IsChild && leader.IsNoble && !leader.IsOutlaw && leader != Hero.MainHero && leader.Clan != null)
                    {
                        // XP is granted once per troop type in the roster, not once per soldier.
                        foreach (CharacterObject charObject in p.MemberRoster.Troops)
                        {
                            p.MemberRoster.AddXpToTroop((int)(GetMoneyRate(leader.Clan) * ConfigManager.Instance.Config.AddXpToLord), charObject);
                        }
                    }
                }
                // Shown on every tick where AddXpToLord is positive, even if no party qualified.
                ADInfo.Display("{=adLordTrainTroops}", "");
            }            
        }

        /// <summary>
        /// Maps clan tier to a multiplier: tier 6 and above gives 2.0, tier 5 gives 1.8, tier 4
        /// gives 1.5, tier 3 gives 1.2, and lower tiers give 1.0; for example, tier 5 with
        /// AddXpToLord 100 yields 180 XP per troop type.
        /// </summary>
        float GetMoneyRate(Clan clan)
        {
            var rate = 1f;
            if (clan.Tier > 5)
            {
                rate = 2.0f;
            }
            else if (clan.Tier > 4)
            {
                rate = 1.8f;
            }
            else if (clan.Tier > 3)
            {
                rate = 1.5f;
            }
            else if (clan.Tier > 2)
            {
                rate = 1.2f;
            }
            return rate;
        }

        /// <summary>
        /// Left empty because the behavior holds no state between weeks.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
           
        }
    }
}
