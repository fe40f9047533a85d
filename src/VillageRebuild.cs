/*
 * Adds two campaign menu flows to villages: rebuilding a looted village by paying gold or giving
 * up prisoners, and donating gold to a village. OnSessionLaunched wires menu options whose
 * condition callbacks decide whether they can be chosen and whose consequence callbacks apply the
 * effects. Each flow's entry handler (RebuildWhat, DonateWhat) sets costMoney and, for rebuilding,
 * picks the prisoners to give, before switching to the cost submenu whose conditions read those
 * fields. Both flows stamp a CampaignTime that drives their cooldowns, and SyncData passes the two
 * stamps to ADDataStore.SyncValue under fixed keys.
 */
using ArmsDealer.Utils;
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer
{
	internal class VillageRebuild:CampaignBehaviorBase
	{
		public override void RegisterEvents()
		{
			//添加新菜单
			CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
		}
		public VillageRebuild()
		{
			prisonersByPower = new List<KeyValuePair<CharacterObject, float>>();
		}

		/// <summary>
		/// Resets the per-visit rebuild state; prisonersNum is how many prisoners a prisoner-paid
		/// rebuild takes.
		/// </summary>
		public void Init()
		{
			this.costMoney = 0;
			this.canPayPrisoners = false;
			costPrisoners.Clear();
			prisonerCounts.Clear();
			prisonersNum = 20;
		}

		public override void SyncData(IDataStore dataStore)
		{
			// Any exception while syncing is swallowed, so the cooldown stamps keep whatever
			// values they already had.
			try
			{
				ADDataStore.SyncValue(dataStore, "ArmsDealerRebuildTime", ref rebuildTime);
				ADDataStore.SyncValue(dataStore, "ArmsDealerDonateTime", ref donateTime);
			}
			catch(Exception)
			{

			}
		}

		/// <summary>
		/// Lists every non-hero prisoner type with its power and head count, sorted weakest first,
		/// so RebuildWhat offers the cheapest prisoners before stronger ones. prisonerCounts must
		/// be empty beforehand because Dictionary.Add throws on a key already present.
		/// </summary>
		public void CalculatePower() 
		{
			Dictionary<CharacterObject, float> dictionary = new Dictionary<CharacterObject, float>();
			foreach (TroopRosterElement item in MobileParty.MainParty.PrisonRoster)
			{
				if (!item.Character.IsHero)
				{
					dictionary.Add(item.Character, item.Character.GetPower());
					prisonerCounts.Add(item.Character, item.Number);
				}
			}
			List<KeyValuePair<CharacterObject, float>> list = new List<KeyValuePair<CharacterObject, float>>(dictionary);
			// Ascending by power: types with power 3.0 and 1.5 end up ordered 1.5, 3.0.
			list.Sort(delegate(KeyValuePair<CharacterObject, float> s1, KeyValuePair<CharacterObject, float> s2)
			{
				return s1.Value.CompareTo(s2.Value);
			});
			this.prisonersByPower = list;
		}

		public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
		{

			//新菜单可重建村庄
			ADMenu menu = new ADMenu(campaignGameStarter);
			// Choosing this option runs RebuildWhat, which fills in both costs before opening
			// ad_menu_rebuild_cost.
			menu.AddConditionOption("village_looted", "rebuild_village", "{=adMenuRebuildVillage}Rebuild Village", GameMenuOption.LeaveType.Craft, RebuildCondition, RebuildWhat);
			menu.Add("ad_menu_rebuild_cost", "{=adMenuTextRebuildSelect}");

			menu.AddConditionOption("ad_menu_rebuild_cost", "donate_money", "{=strDonateMoney}{AD_Denote_Money}{GOLD_ICON}Donate Money", GameMenuOption.LeaveType.Continue, RebuildMoneyCondition, RebuildMoneyConsequence);
			// Paying with prisoners goes through a confirmation menu whose description Confirm
			// fills in just before switching to it.
			menu.AddConditionOption("ad_menu_rebuild_cost", "donate_prisoners", "{=strDonatePrisoners}Donate Prisoners", GameMenuOption.LeaveType.Continue, RebuildPrisonersCondition, Confirm);
			menu.AddResumeOption("ad_menu_rebuild_cost", "village_looted");

			menu.Add("ad_menu_donate_prisoners", "{=strPrisonersDescription}{AD_Prisoners_Description}");
			menu.AddBasicOption("ad_menu_donate_prisoners", "yes", "{=adMenuContinue}Confirm", GameMenuOption.LeaveType.Continue, RebuildPrisonersConsequence);
			menu.AddResumeOption("ad_menu_donate_prisoners", "ad_menu_rebuild_cost");





			menu.AddConditionOption("village", "go_donate_village", "{=adMenuHelpPoor}Donate", GameMenuOption.LeaveType.Submenu, DonateCondition, DonateWhat);
			menu.Add("ad_menu_donate_village", "{=adMenuTextDonateVillage}");
			menu.AddConditionOption("ad_menu_donate_village", "donate_village", "{=adHelpPoorByMoney}{AD_Donate_Cost}Donate Money", GameMenuOption.LeaveType.Continue, DonateMoneyCondition, DonateMoneyConsequence);
			menu.AddResumeOption("ad_menu_donate_village", "village");
		}

		/// <summary>
		/// RebuildSuccess runs before the removal loop because it sizes the food gift from
		/// costPrisoners.Count. The loop calls RemoveTroop once per list element, and the list
		/// holds one element per chosen prisoner.
		/// </summary>
		private void RebuildPrisonersConsequence(MenuCallbackArgs args)
		{
			this.RebuildSuccess();
			foreach (var cost in costPrisoners)
			{
				if (MobileParty.MainParty.PrisonRoster.Troops.Contains(cost))
				{
					MobileParty.MainParty.PrisonRoster.RemoveTroop(cost);
				}
			}
			PlayerEncounter.LeaveSettlement();
			PlayerEncounter.Finish(true);
		}

		private void Confirm(MenuCallbackArgs args)
		{
			MBTextManager.SetTextVariable("AD_Prisoners_Description", SetDescriptionForPrisoners());
			GameMenu.SwitchToMenu("ad_menu_donate_prisoners");
		}

		/// <summary>
		/// Shared by both rebuild payments: grants 30 renown, reinitialises the village, raises
		/// each notable's relation by 10 from its current value, stamps rebuildTime to start the
		/// cooldown and adds food to the settlement's stock.
		/// </summary>
		private void RebuildSuccess()
		{
			GainRenownAction.Apply(Hero.MainHero, 30);
			Settlement.CurrentSettlement.Village.OnInit();
			Settlement.CurrentSettlement.Party?.Visuals?.SetMapIconAsDirty();

			rebuildTime = CampaignTime.Now;
			foreach (Hero notable in Settlement.CurrentSettlement.Notables)
			{
				LogicArms.instance.ArmDealerChangeRelation((int)notable.GetRelationWithPlayer() + 10, notable);
			}

			ADInfo.Display("{=adRebulidSuccess}", 30.ToString());
			LogicArms.SetNotPublicPro(Settlement.CurrentSettlement, "SettlementHitPoints", 1);



			ItemObject itemObject = new ItemObject();
			// Takes each food item in turn as the candidate and stops on it with roughly even
			// odds, so earlier food items are likelier picks and the last food item is kept when
			// no roll stops the loop.
			foreach (ItemObject item in ItemObject.All)
			{
				if (item.IsFood)
				{
					itemObject = item;
					float r = MBRandom.RandomFloatRanged(1, 100);
					if (r <= 50f)
					{
						break;
					}
				}
			}
			// Food amount is the number of chosen prisoners held to 10..20: 20 prisoners give 20,
			// none give 10. The gold path reads this same list, which RebuildWhat filled from the
			// current prison roster, so its gift also depends on the prisoners held.
			int num = (int)MathF.Clamp(this.costPrisoners.Count, 10, 20);
			ItemRoster itemRoster = Settlement.CurrentSettlement.ItemRoster;
			itemRoster.AddToCounts(itemObject, num);
		}

		private void RebuildMoneyConsequence(MenuCallbackArgs args)
		{
			// Gold leaves the player with no recipient hero.
			GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, this.costMoney, false);

			this.RebuildSuccess();

			PlayerEncounter.LeaveSettlement();
			PlayerEncounter.Finish(true);
		}

		private bool RebuildPrisonersCondition(MenuCallbackArgs args)
		{
			bool flag = true;

			// Shortfall shown when too few prisoners were found: with 15 chosen out of 20 it reads
			// 5.
			MBTextManager.SetTextVariable("AD_Need_Prisoners_Num", this.prisonersNum - costPrisoners.Count);
			TextObject disabledText= new TextObject("{=strCannotPayPrisoners}{AD_Need_Prisoners_Num}");
			// canPayPrisoners is set true only by RebuildWhat once prisonersNum prisoners were
			// chosen, so this result depends on that handler having run first.
			bool disable = this.canPayPrisoners;
			args.optionLeaveType = GameMenuOption.LeaveType.Manage;
			return MenuHelper.SetOptionProperties(args, disable, flag, disabledText);
		}

		private bool RebuildMoneyCondition(MenuCallbackArgs args)
		{
			bool flag = true;

			// AD_Extra_Cost is the shortfall: a cost of 10000 with 7500 gold shows 2500.
			MBTextManager.SetTextVariable("AD_Extra_Cost", this.costMoney - Hero.MainHero.Gold);
			TextObject disabledText = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
			// Holds whether the player has enough gold, e.g. true at exactly 10000 gold.
			bool disable = this.costMoney <= Hero.MainHero.Gold;
			args.optionLeaveType = GameMenuOption.LeaveType.Trade;
			return MenuHelper.SetOptionProperties(args, disable, flag, disabledText);
		}

		private void DonateMoneyConsequence(MenuCallbackArgs args)
		{
			// costMoney is 5000 here because DonateWhat set it last; the field is shared with the
			// rebuild flow.
			GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, Settlement.CurrentSettlement, this.costMoney);
			this.donateTime = CampaignTime.Now;
			int value = 50;
			Settlement.CurrentSettlement.Village.Hearth += value;

			MBTextManager.SetTextVariable("AD_VALUE", value);
			MBTextManager.SetTextVariable("AD_VALUE1", Settlement.CurrentSettlement.Name);
			ADInfo.Display("{=adHelpPoorAddHearth}", "");
			foreach (Hero notable in Settlement.CurrentSettlement.Notables)
			{
				// Relation gain uses integer division, so 5000 / 2000 adds 2.
				LogicArms.instance.ArmDealerChangeRelation((int)notable.GetRelationWithPlayer() + this.costMoney / 2000, notable);

			}

			DonateReply();
			GameMenu.SwitchToMenu("village");
		}
		/// <summary>
		/// The chance of a return gift grows with the notables' summed relation to the player: a
		/// negative total gives no chance, otherwise the total is divided by 3.5 and compared with
		/// a 1..100 roll. Example: relations 20, 30 and 20 sum to 70, giving a threshold of 20,
		/// about one roll in five.
		/// </summary>
		private void DonateReply()
		{
			float relationValue = 0;
			foreach (Hero notable in Settlement.CurrentSettlement.Notables)
			{
				relationValue += (float)notable.GetRelationWithPlayer();
			}
			if (relationValue < 0)
				relationValue = 0;
			else
				relationValue /= 3.5f;

			float r = MBRandom.RandomFloatRanged(1f, 100f);
			if (r <= relationValue)
			{
				ItemObject itemObject = new ItemObject();
				foreach (ItemObject item in ItemObject.All)
				{
					if (item.IsFood)
					{
						itemObject = item;
						float r2 = MBRandom.RandomFloatRanged(1f, 100f);
						if (r2 <= 50f)
						{
							break;
						}
					}
				}
				// The cast truncates the fraction, so a roll of 7.8 adds 7 units to the player's
				// party.
				int num = (int)MBRandom.RandomFloatRanged(1f, 10f);
				ItemRoster itemRoster = MobileParty.MainParty.ItemRoster;
				itemRoster.AddToCounts(itemObject, num);
				MBTextManager.SetTextVariable("AD_VALUE1", itemObject.Name);
				ADInfo.Display("{=strDonateReply}", Colors.Green, num.ToString());
			}
		}

		private bool DonateMoneyCondition(MenuCallbackArgs args)
		{
			bool flag = true;
			MBTextManager.SetTextVariable("AD_Extra_Cost", this.costMoney - Hero.MainHero.Gold);
			TextObject disabledText = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
			// True when the player holds at least costMoney gold.
			bool disable = Hero.MainHero.Gold >= this.costMoney;
			return MenuHelper.SetOptionProperties(args, disable, flag, disabledText);
		}
		private void DonateWhat(MenuCallbackArgs args)
		{
			this.costMoney = 5000;

			MBTextManager.SetTextVariable("AD_Donate_Cost", this.costMoney);
			GameMenu.SwitchToMenu("ad_menu_donate_village");
		}

		/// <summary>
		/// The prosperity test gives the starting value; being at war with the owner's faction, or
		/// being inside the cooldown window, overrides both the value and the text. The cooldown
		/// applies only while elapsed hours lie between 0 and DonateCooldown, and remaining hours
		/// round up: a 24-hour cooldown with 10.3 elapsed shows 14.
		/// </summary>
		private bool DonateCondition(MenuCallbackArgs args)
		{
			bool flag = true;
			TextObject disabledText = new TextObject("这个村庄不需要捐赠");
			bool disable = !Settlement.CurrentSettlement.Village.GetProsperityLevel().Equals(SettlementComponent.ProsperityLevel.High);
			if (Clan.PlayerClan.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.OwnerClan.MapFaction))
			{
				disabledText = new TextObject("{=adMenuTipsIsAtWar}Is At War");
				disable = false;
			}
			else if (this.donateTime.ElapsedHoursUntilNow < ConfigManager.Instance.Config.DonateCooldown && this.donateTime.ElapsedHoursUntilNow >= 0f)
			{
				MBTextManager.SetTextVariable("AD_Remain_hours", Math.Ceiling(ConfigManager.Instance.Config.DonateCooldown - this.donateTime.ElapsedHoursUntilNow));
				disabledText = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down");
				disable = false;
			}

			return MenuHelper.SetOptionProperties(args, disable, flag, disabledText);
		}



		private void RebuildWhat(MenuCallbackArgs args)
		{
			// This must run first. It clears costPrisoners and prisonerCounts, which CalculatePower
			// fills with Dictionary.Add.
			this.Init();

			// Gold cost of a rebuild; the donate flow overwrites this field with its own amount.
			this.costMoney = 10000;
			MBTextManager.SetTextVariable("AD_Denote_Money", this.costMoney);

			//暂存俘虏实力
			this.CalculatePower();
			// Takes prisoners weakest type first until prisonersNum are chosen. Example: 12 of a
			// weaker type and 15 of a stronger one give 12 plus 8, and canPayPrisoners becomes
			// true; with only 15 prisoners in total the loop ends at 15 and it stays false.
			foreach (var troop in this.prisonersByPower)
			{
				int prisonerCount;
				if (this.prisonerCounts.TryGetValue(troop.Key, out prisonerCount))
				{
					if (prisonerCount > 0)
					{
						while (prisonerCount > 0 && this.costPrisoners.Count < this.prisonersNum)
						{
							this.costPrisoners.Add(troop.Key);
							prisonerCount--;
						}
					}
				}
				if (this.costPrisoners.Count >= this.prisonersNum)
				{
					this.canPayPrisoners = true;
					break;
				}
			}

			GameMenu.SwitchToMenu("ad_menu_rebuild_cost");


		}

		/// <summary>
		/// Unlike DonateCondition there is no prosperity test; only war with the owner's faction or
		/// an active rebuild cooldown changes the result.
		/// </summary>
		private bool RebuildCondition(MenuCallbackArgs args)
		{
			bool flag = true;
			TextObject disableText = new TextObject("");
			bool disable = true;
			if (Clan.PlayerClan.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.OwnerClan.MapFaction))
			{
				disableText = new TextObject("{=adMenuTipsIsAtWar}Is At War");
				disable = false;
			}
			else if (rebuildTime.ElapsedHoursUntilNow < ConfigManager.Instance.Config.RebuildCooldown && rebuildTime.ElapsedHoursUntilNow >= 0f)
			{
				// Remaining hours are truncated here, unlike the donate cooldown, which rounds up:
				// 24 with 10.3 elapsed shows 13.
				MBTextManager.SetTextVariable("AD_Remain_hours", (int)(ConfigManager.Instance.Config.RebuildCooldown - rebuildTime.ElapsedHoursUntilNow));
				disableText = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down");
				disable = false;
			}


			return MenuHelper.SetOptionProperties(args, disable, flag, disableText);
		}
		/// <summary>
		/// Builds the confirmation text from costPrisoners. Mounted troops count as cavalry even if
		/// they are archers, then archers, and the rest as infantry. 12 infantry and 8 archers give
		/// "12步兵 8弓兵 " with a trailing space; an empty list returns null.
		/// </summary>
		private string SetDescriptionForPrisoners()
		{
			var str = (string)null;
			int inf = 0;
			int kni = 0;
			int arc = 0;
			foreach(var cp in costPrisoners)
			{
				if (cp.IsMounted)
				{
					kni++;
					continue;
				}
				if (cp.IsArcher)
				{
					arc++;
					continue;
				}
				inf++;
			}
			if(inf!=0)
				str += inf.ToString() + "步兵 ";
			if (arc != 0)
				str += arc.ToString() + "弓兵 ";
			if (kni != 0)
				str += kni.ToString() + "骑兵 ";
			return str;
		}






		private int prisonersNum;
		/// <summary>
		/// Non-hero prisoner types paired with their power, in ascending order.
		/// </summary>
		private List<KeyValuePair<CharacterObject, float>> prisonersByPower;
		/// <summary>
		/// Prisoners chosen as payment, one element per prisoner, so a type can repeat.
		/// </summary>
		private List<CharacterObject> costPrisoners=new List<CharacterObject>();
		/// <summary>
		/// Head count per prisoner type, filled by CalculatePower.
		/// </summary>
		private Dictionary<CharacterObject, int> prisonerCounts=new Dictionary<CharacterObject, int>();
		private bool canPayPrisoners;
		/// <summary>
		/// Gold cost of whichever flow was entered last: 10000 for rebuilding, 5000 for donating.
		/// </summary>
		private int costMoney;

		//冷却时间
		private CampaignTime rebuildTime;
		private CampaignTime donateTime;
	}
}
