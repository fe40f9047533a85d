/*
 * Adds a companion dialog option that flips NewEvents.allowBetray and calls NewEvents.GetClans
 * after each change. The option appears only when the player's clan rules a kingdom, and it cannot
 * be clicked while clan influence is negative. The constructor registers the instance in
 * LogicArms' plans list, and the option is offered from the cheat_choice_reply state.
 */
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.Library;

namespace ArmsDealer.Plans
{
	public class PreventBetary : IPlan
	{
		public PreventBetary()
		{
			LogicArms.instance.plans.Add(this);
		}

		public void AddChat(CampaignGameStarter campaignGameStarter)
		{
			PreventBetrayStart(campaignGameStarter);
		}

		private bool SwitchCondition()
		{
			// The null checks run in this order so that each later member is read only when the
			// one before it exists.
			if (Hero.MainHero == null || Hero.MainHero.Clan == null || Hero.MainHero.Clan.Kingdom == null)
			{
				return false;
			}
			if (Hero.MainHero.Clan.Kingdom.RulingClan != Clan.PlayerClan)
			{
				return false;
			}
			return true;
		}

		private void PreventBetrayStart(CampaignGameStarter campaignGameStarter)
		{
			// Both texts are turned into plain strings once, at registration, and the lambdas
			// below capture those strings.
			TextObject textObject = new TextObject("{=adAllowBetrayYes}");
			string yesText = textObject.ToString();
			TextObject textObject2 = new TextObject("{=adAllowBetrayNo}");
			string noText = textObject2.ToString();
			// The label shows noText while betrayal is disallowed and yesText while it is allowed.
			MBTextManager.SetTextVariable("AD_NON_ALLOW_STATE", (!NewEvents.instance.allowBetray) ? noText : yesText);
			campaignGameStarter.AddPlayerLine("allow_betray", "cheat_choice_reply", "allow_betray_1", "{=strAllowBetray}{AD_NON_ALLOW_STATE}Switch Betray", () => SwitchCondition() && LogicArms.instance.IsConversationPlayerCompanion(), delegate
			{
				NewEvents.instance.allowBetray = !NewEvents.instance.allowBetray;
				NewEvents.instance.GetClans();
				MBTextManager.SetTextVariable("AD_NON_ALLOW_STATE", (!NewEvents.instance.allowBetray) ? noText : yesText);
				// The info message uses the reverse mapping from the label: noText when betrayal
				// has just been allowed.
				ADInfo.Display("{=strAllowBetrayInfo}", NewEvents.instance.allowBetray ? noText : yesText);
			}, 100, SwitchOnPreventBetrayCondition);
			// The first reply matches when betrayal is now disallowed and the second when it is
			// allowed, so only one of them applies.
			campaignGameStarter.AddDialogLine("allow_betray_reply", "allow_betray_1", "cheat_choice_reply", "{=strAllowBetrayReply}", () => !NewEvents.instance.allowBetray, null, 100, null);
			campaignGameStarter.AddDialogLine("allow_betray_reply_fail", "allow_betray_1", "cheat_choice_reply", "{=strAllowBetrayReplyFail}", () => NewEvents.instance.allowBetray, null, 100, null);
		}

		private bool SwitchOnPreventBetrayCondition(out TextObject explanation)
		{
			explanation = TextObject.Empty;
			// Only negative influence blocks the click; zero passes. The explanation shows how far
			// below zero the influence is, so -30 shows 30.
			if (Clan.PlayerClan.Influence < 0f)
			{
				MBTextManager.SetTextVariable("AD_Not_Enough_Influence", 0f - Clan.PlayerClan.Influence);
				explanation = new TextObject("{=strNotEnoughInfluence}{AD_Not_Enough_Influence}{INFLUENCE_ICON}Not Enough Influence");
				return false;
			}
			return true;
		}
	}
}
