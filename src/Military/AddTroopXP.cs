/*
 * Sells a companion dialog option that spends gold to give experience to each troop type in the
 * player's party, with a cooldown whose timestamp lives on LogicArms. The constructor registers
 * the instance in LogicArms' militaries list, and AddChat builds the dialog lines.
 * CalculateAddTroopXPNum works out the price and stores it in cost. The click condition, the gold
 * charge and the XP amount all read cost, so until that method runs the price is 0.
 */
using System;
using System.Linq;
using ArmsDealer.Utils;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;

namespace ArmsDealer.Military
{
	internal class AddTroopXP : IMilitary
	{
		/// <summary>
		/// Price of the current offer in gold. Only CalculateAddTroopXPNum writes it; the dialog
		/// condition and consequence only read it.
		/// </summary>
		float cost = 0;
		public AddTroopXP()
		{
			LogicArms.instance.militaries.Add(this);
		}
		public void AddChat(CampaignGameStarter campaignGameStarter)
		{
			AddXPToPartyStart(campaignGameStarter);
		}
		private bool AddTroopXpClickCondition(out TextObject explanation)
		{
			explanation = TextObject.Empty;
			float intervalHour = ConfigManager.Instance.Config.CooldownAddXP;
			if (Hero.MainHero.Gold < cost)
			{
				explanation = new TextObject("{=strNotEnoughMoney}{AD_Ex_Cost}Not Enough Money");
				MBTextManager.SetTextVariable("AD_Ex_Cost", cost - Hero.MainHero.Gold);
				return false;
			}
			else if (LogicArms.instance.timeToAddXP.ElapsedHoursUntilNow < 0)
			{
				// A negative elapsed time means the stored timestamp lies after now, and that
				// counts as no active cooldown.
				return true;
			}
			else if ((int)LogicArms.instance.timeToAddXP.ElapsedHoursUntilNow < intervalHour && LogicArms.instance.timeToAddXP.ElapsedHoursUntilNow >= 0)
			{
				// Elapsed hours are truncated before use. For example, an interval of 24 with 5.7
				// hours elapsed compares 5, so the explanation shows 19 hours remaining.
				explanation = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down");
				MBTextManager.SetTextVariable("AD_Remain_hours", intervalHour - (int)LogicArms.instance.timeToAddXP.ElapsedHoursUntilNow);
				return false;
			}
			else
			{
				return true;
			}
		}

		public void AddXPToPartyStart(CampaignGameStarter campaignGameStarter)
		{
			campaignGameStarter.AddPlayerLine("add_troop_XP", "military_choice_reply", "add_troop_XP_1", "{=strAddTroopXP}{AD_Cost_Money}{GOLD_ICON}add troop XP", LogicArms.instance.IsConversationPlayerCompanion, delegate
			{
				// With a null recipient the gold leaves the player and goes to no one; the float
				// cost is truncated to int.
				GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, (int)cost, false);
				// Restarts the cooldown that AddTroopXpClickCondition measures against.
				LogicArms.instance.timeToAddXP = CampaignTime.Now;
				foreach (CharacterObject character in Hero.MainHero.PartyBelongedTo.MemberRoster.Troops)
				{
					// The same amount goes to every troop type. For example, cost 1000 and
					// AddXpExpRate 1 give (int)(1000 * 1 / 50) = 20 XP each.
					Hero.MainHero.PartyBelongedTo.MemberRoster.AddXpToTroop((int)(cost * ConfigManager.Instance.Config.AddXpExpRate / 50), character);
				}
				ADInfo.Display("{=strAddTroopXPInfo}", ((int)(cost * ConfigManager.Instance.Config.AddXpExpRate / 50)).ToString());
			}, 100, AddTroopXpClickCondition);
			campaignGameStarter.AddDialogLine("add_troop_XP_reply", "add_troop_XP_1", "military_choice_reply", "{=strSuccess}", null, null, 100, null);
		}
		public int CalculateAddTroopXPNum()
		{
			float value = LogicArms.instance.addXpMoney;
			// A ruling clan scales by its kingdom's settlement count and any other clan by its
			// own, with a floor of 10. The factor is an integer division, so 10 to 19 settlements
			// give 1 and 25 give 2.
			if (Clan.PlayerClan.Kingdom != null && Clan.PlayerClan.Kingdom.RulingClan == Clan.PlayerClan)
				value *= (Clan.PlayerClan.Kingdom.Settlements.Count() > 10 ? Clan.PlayerClan.Kingdom.Settlements.Count() : 10) / 10;
			else
				value *= (Clan.PlayerClan.Settlements.Count() > 10 ? Clan.PlayerClan.Settlements.Count() : 10) / 10;
			cost = value;
			return (int)cost;
		}
	}
}
