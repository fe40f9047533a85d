/*
 * Builds a companion dialog for recruiting troops from LogicArms' infantry, archer and mounted
 * lists, with per-troop prices kept in costDir. Picking "Add troop" runs Init, which resets each
 * troop's single-unit price. Picking a batch size of 1, 5 or 10 multiplies every price by that
 * size and publishes each one as AD_BuyTroopCost{i}. The final Resume divides the prices back.
 * Each troop option charges its stored price and adds num of that troop to the party. A button's
 * label reads AD_BuyTroopCost{index}, with index counted across the three lists in order, while
 * MutiCostByNum numbers the variables by costDir's key order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.Utils;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Library;

namespace ArmsDealer.Military
{
	internal class BuyTroops : IMilitary
	{
		/// <summary>
		/// Price per troop for the current batch: the single-unit price after Init, multiplied in
		/// place once a batch size is chosen.
		/// </summary>
		Dictionary<CharacterObject, int> costDir;
		/// <summary>
		/// Batch size chosen in the dialog. It is both the number of troops added per purchase and
		/// the price multiplier.
		/// </summary>
		private int num = 1;

		public BuyTroops()
		{
			LogicArms.instance.militaries.Add(this);
			costDir = new Dictionary<CharacterObject, int>();
		}

		private void SetCost(CharacterObject character)
		{
			// Existing entries are overwritten, so calling Init again brings every price back to
			// its single-unit value. A troop that appears in more than one list keeps one entry.
			int cost = (int)LogicArms.instance.CalculateCost(character, "Recuit");
			if(!costDir.ContainsKey(character)){
				costDir.Add(character, cost);
			}else{
			costDir[character] = (int)LogicArms.instance.CalculateCost(character, "Recuit");
			}
		}
		/// <summary>
		/// Runs on every "Add troop" choice, before a batch size multiplies the prices, so repeated
		/// visits do not keep compounding the multiplication.
		/// </summary>
		public void Init()
		{
			foreach(CharacterObject character in LogicArms.instance.infantry)
			{
				SetCost(character);
			}
			foreach(CharacterObject character in LogicArms.instance.archer)
			{
				SetCost(character);
			}
			foreach(CharacterObject character in LogicArms.instance.mounted)
			{
				SetCost(character);
			}
		}

		public void AddChat(CampaignGameStarter campaignGameStarter)
		{
			campaignGameStarter.AddPlayerLine("add_troop", "military_choice_reply", "add_troop_1", "{=strAddTroop}Add troop.", LogicArms.instance.IsConversationPlayerCompanion, delegate
			{
				Init();
			}, 100, null, null);
			campaignGameStarter.AddDialogLine("add_troop_reply", "add_troop_1", "add_troop_reply", "请选择每次招募的勇士数量", null, null, 100, null);
			campaignGameStarter.AddPlayerLine("add_troop_num1", "add_troop_reply", "add_troop_num", "1", null, delegate
			{
				num = 1;
				MutiCostByNum(num);
			}, 100, null, null);
			campaignGameStarter.AddPlayerLine("add_troop_num5", "add_troop_reply", "add_troop_num", "5", null, delegate
			{
				num = 5;
				MutiCostByNum(num);
			}, 100, null, null);
			campaignGameStarter.AddPlayerLine("add_troop_num10", "add_troop_reply", "add_troop_num", "10", null, delegate
			{
				num = 10;
				MutiCostByNum(num);
			}, 100, null, null);
			campaignGameStarter.AddDialogLine("add_troop_num_reply", "add_troop_num", "add_troop_num_reply", "请选择本届比武大会规定的兵种", null, null, 100, null);

			AddTroopsStart(campaignGameStarter);
		}

		/// <summary>
		/// With isEnd set, the method divides instead of multiplying, which undoes an earlier call
		/// with the same num. For example, a base of 120 with num 5 becomes 600, and the end call
		/// turns it back into 120. Walking the keys by index with ElementAt, instead of using
		/// foreach, avoids holding an enumerator open while values are written back.
		/// </summary>
		private void MutiCostByNum(int num, bool isEnd = false)
		{
			int cost = 0;
			for (int i = 0; i < costDir.Keys.Count; i++)
			{
				CharacterObject character = costDir.Keys.ElementAt(i);
				if (costDir.TryGetValue(character, out cost))
				{
					int newCost = 0;
					if (!isEnd)
					{
						newCost = cost * num;

					}
					else
					{
						newCost = cost / num;
					}

					costDir[character] = newCost;
					MBTextManager.SetTextVariable("AD_BuyTroopCost" + i.ToString(), newCost);
				}
			}
		}
		/// <summary>
		/// Returns 0 for a troop that has no entry.
		/// </summary>
		private int GetCost(CharacterObject troop)
		{
			int cost = 0;
			costDir.TryGetValue(troop, out cost);
			return cost;
		}

		public void AddTroopsByType(string start, CharacterObject troop, CampaignGameStarter campaignGameStarter, int index)
		{

			// For example, start "archer" with index 3 gives id "archer_3". The option label then
			// reads the text variable AD_BuyTroopCost3.
			string id = string.Concat(start, "_", index);
			string next = "armsdealer_add_" + start + "_reply";
			// The doubled braces put literal {AD_BuyTroopCost3}{GOLD_ICON} into the label, so the
			// price is filled in when the text is shown.
			campaignGameStarter.AddPlayerLine(id, next, id+"_1", troop.Name + $"({{AD_BuyTroopCost{index}}}{{GOLD_ICON}})", LogicArms.instance.IsConversationPlayerCompanion, delegate
			{
				// Gold is checked again at click time, after the click condition has already run.
				if (Hero.MainHero.Gold >= GetCost(troop))
				{
					GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, GetCost(troop), false);
					Hero.MainHero.PartyBelongedTo.AddElementToMemberRoster(troop, num);
					MBTextManager.SetTextVariable("AD_VALUE1", num.ToString());
					ADInfo.Display("{=strAddTroopInfo}", Colors.Magenta, troop.Name.ToString());
				}
			}, 100, (out TextObject explanation) =>
			{
				explanation = TextObject.Empty;
				// While the player is short of gold, the option is disabled and the explanation
				// shows the missing amount.
				if (Hero.MainHero.Gold < GetCost(troop))
				{
					explanation = new TextObject("还需要" + (GetCost(troop) - Hero.MainHero.Gold) + "{GOLD_ICON}");
					return false;
				}
				return true;
			});
			// The reply leads back to the same type menu, so the player can make several purchases
			// in a row.
			campaignGameStarter.AddDialogLine(id+"_reply", id + "_1", next, "{=strAddTroopReply}", null, null, 100, null);
		}
 
		public void AddTroopsStart(CampaignGameStarter campaignGameStarter)
		{
			string text = "招募比武大会优胜者所需要的的金钱，受您的家族等级和兵种强度的影响";

			campaignGameStarter.AddPlayerLine("armsdealer_add_infantry", "add_troop_num_reply", "armsdealer_add_infantry_1", "{=strAddInfantry}Infantry", LogicArms.instance.IsConversationPlayerCompanion, null, 100, null, null);
			campaignGameStarter.AddDialogLine("armsdealer_add_infantry_reply", "armsdealer_add_infantry_1", "armsdealer_add_infantry_reply", text, null, null, 100, null);
			// index is not reset between the three lists, so archer and mounted buttons continue
			// the numbering after infantry.
			int index = 0;
			foreach (CharacterObject troop in LogicArms.instance.infantry)
			{

				// The Resume line is added after the last troop of the list. IndexOf finds the
				// first match, and an empty list gets no Resume line.
				bool isEnd = LogicArms.instance.infantry.IndexOf(troop) + 1 == LogicArms.instance.infantry.Count;
				AddTroopsByType("infantry", troop, campaignGameStarter, index);
				index ++;
				if(isEnd)
				{
					campaignGameStarter.AddPlayerLine("infantry_resume", "armsdealer_add_infantry_reply", "add_troop_num", "{=adMenuResume}Resume", null, null, 100, null, null);
				}

			}
			campaignGameStarter.AddPlayerLine("armsdealer_add_archer", "add_troop_num_reply", "armsdealer_add_archer_1", "{=strAddArcher}Archer", LogicArms.instance.IsConversationPlayerCompanion, null, 100, null, null);
			campaignGameStarter.AddDialogLine("armsdealer_add_archer_reply", "armsdealer_add_archer_1", "armsdealer_add_archer_reply", text, null, null, 100, null);
			foreach (CharacterObject troop in LogicArms.instance.archer)
			{
				bool isEnd = LogicArms.instance.archer.IndexOf(troop) + 1 == LogicArms.instance.archer.Count;
				AddTroopsByType("archer", troop, campaignGameStarter, index);
				index ++;
				if(isEnd)
				{
					campaignGameStarter.AddPlayerLine("archer_resume", "armsdealer_add_archer_reply", "add_troop_num", "{=adMenuResume}Resume", null, null, 100, null, null);
				}
			}
			campaignGameStarter.AddPlayerLine("armsdealer_add_mounted", "add_troop_num_reply", "armsdealer_add_mounted_1", "{=strAddMounted}Mounted", LogicArms.instance.IsConversationPlayerCompanion, null, 100, null, null);
			campaignGameStarter.AddDialogLine("armsdealer_add_mounted_reply", "armsdealer_add_mounted_1", "armsdealer_add_mounted_reply", text, null, null, 100, null);
			foreach (CharacterObject troop in LogicArms.instance.mounted)
			{
				bool isEnd = LogicArms.instance.mounted.IndexOf(troop) + 1 == LogicArms.instance.mounted.Count;
				AddTroopsByType("mounted", troop, campaignGameStarter, index);
				index ++;
				if(isEnd)
				{
					campaignGameStarter.AddPlayerLine("mounted_resume", "armsdealer_add_mounted_reply", "add_troop_num", "{=adMenuResume}Resume", null, null, 100, null, null);
				}
			}
			// Leaves the recruiting menu and divides the prices by num, back to their single-unit
			// values.
			campaignGameStarter.AddPlayerLine("troop_resume", "add_troop_num_reply", "cheat_choice_1", "{=adMenuResume}Resume", null, delegate
			{
				MutiCostByNum(num, true);
			}, 100, null, null);
		}
	}
}
