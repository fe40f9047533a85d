/*
 * Every week, pays gold to the leaders of clans that own towns and gives experience to the troops
 * of parties led by other lords. Either step is skipped when its config value is zero or below.
 * Nothing is stored, so SyncData is empty.
 */
using ArmsDealer.Configs;
using ArmsDealer.Utils;


using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace ArmsDealer.Behaviors
{
	public class AddMoneyToLordCampaignBehavior : CampaignBehaviorBase
	{
		public override void RegisterEvents()
		{
			CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, WeeklyUpdate);
		}

		private void WeeklyUpdate()
		{
			AddMoneyToLords();
			AddExperienceToLords();
        }

		private void AddMoneyToLords()
		{
			if (ConfigManager.Instance.Config.AddMoneyToLord <= 0) return;

			var taxes = 0;
			foreach (var settlement in Settlement.All)
			{
				if (!settlement.IsTown || settlement.OwnerClan is null) continue;
				var hero = settlement.OwnerClan.Leader;
				if (hero is null || !hero.IsAlive || hero.Clan is null) continue;

				// For example, a rate of 0.1 and a prosperity of 5000 gives 500 gold, truncated by
				// the int cast. A leader whose clan owns several towns is paid once per town.
				var value = (int)(ConfigManager.Instance.Config.AddMoneyToLord * settlement.Town.Prosperity);
				hero.ChangeHeroGold(value);

				// Only the player clan's share is added up, so the message reports only the
				// player's own payments.
				if (hero.Clan == Clan.PlayerClan)
				{
					taxes += value;
				}
			}

			if (taxes > 0)
			{
				ADInfo.Display("{=adBankBonusInfo}The Calradia Bank has paid {AD_VALUE}{GOLD_ICON} in business taxes on your behalf this week.", TaleWorlds.Library.Colors.Green, taxes.ToString());
			}
		}

		private void AddExperienceToLords()
		{
			if (ConfigManager.Instance.Config.AddXpToLord <= 0) return;

			foreach (var party in MobileParty.All)
			{
				var hero = party.LeaderHero;
				if (!IsValidLordForExperienceGain(hero)) continue;

				foreach (var memberRoster in party.MemberRoster.GetTroopRoster())
				{
                    // The multiplier is recomputed for each roster entry. A tier 4 clan with
                    // AddXpToLord 100 gives 150 XP to each troop type.
                    var xpValue = (int)(GetExperienceMultiplier(hero.Clan) * ConfigManager.Instance.Config.AddXpToLord);
                    party.MemberRoster.AddXpToTroop(memberRoster.Character, xpValue);
                }
			}

			// This message is shown once a week whenever the XP step runs, however many parties
			// qualified.
			ADInfo.Display("{=adLordTrainTroops}The lords of Calradia have completed their training for this week!!!", "");
		}

		/// <summary>
		/// Hero.MainHero is excluded, so the player's own party never gets this bonus.
		/// </summary>
		private bool IsValidLordForExperienceGain(Hero leaderHero)
			=> leaderHero is not null
			&& leaderHero.IsAlive
			&& !leaderHero.IsChild
			&& leaderHero.IsLord
			&& !leaderHero.IsFugitive
			&& leaderHero != Hero.MainHero
			&& leaderHero.Clan is not null;

		// Gives more experience the higher the lord's clan tier
		private float GetExperienceMultiplier(Clan clan)
		{
			if (clan is null) return 1;

			var tier = clan.Tier;

			// Arms are tested from the highest tier down and the first match wins: tier 6 or above
			// gives 2, 5 gives 1.8, 4 gives 1.5, 3 gives 1.2, and lower tiers give 1.
			return tier switch
			{
				_ when tier > 5 => 2,
				_ when tier > 4 => 1.8f,
				_ when tier > 3 => 1.5f,
				_ when tier > 2 => 1.2f,
				_ => 1,
			};
		}

		public override void SyncData(IDataStore dataStore)
		{
		}
	}
}
