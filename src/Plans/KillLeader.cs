/*
 * Adds a companion dialog option that flips the shared LogicArms.hasKillPlan flag, updates the
 * option's label and shows the new state. Two reply lines with opposite conditions follow it.
 */
using ArmsDealer.Military;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace ArmsDealer.Plans
{
	public class KillLeader : IMilitary
	{
		public KillLeader()
		{
			LogicArms.instance.militaries.Add(this);
		}

		public void AddChat(CampaignGameStarter campaignGameStarter)
		{
			KillLeaderStart(campaignGameStarter);
		}

		private void KillLeaderStart(CampaignGameStarter campaignGameStarter)
		{
			// The label variable is set once when the line is registered and again on every
			// toggle. It shows "关闭" while the plan is on and "开启" while it is off.
			MBTextManager.SetTextVariable("AD_NON_KILL_STATE", LogicArms.instance.hasKillPlan ? "关闭" : "开启");
			campaignGameStarter.AddPlayerLine("allow_kill", "military_choice_reply", "allow_kill_1", "{=strAllowKill}{AD_NON_KILL_STATE}Switch kill plan", LogicArms.instance.IsConversationPlayerCompanion, delegate
			{
				LogicArms.instance.hasKillPlan = !LogicArms.instance.hasKillPlan;
				MBTextManager.SetTextVariable("AD_NON_KILL_STATE", LogicArms.instance.hasKillPlan ? "关闭" : "开启");
				// The info message gets the opposite word from the label, so it names the state
				// that the toggle has just set.
				ADInfo.Display("{=strAllowKillInfo}", !LogicArms.instance.hasKillPlan ? "关闭" : "开启");
			}, 100, null, null);
			// The two replies have complementary conditions on the flag, so after a toggle exactly
			// one of them matches.
			campaignGameStarter.AddDialogLine("allow_kill_reply", "allow_kill_1", "military_choice_reply", "{=strAllowKillReply}", () => LogicArms.instance.hasKillPlan, null, 100, null);
			campaignGameStarter.AddDialogLine("allow_kill_reply_fail", "allow_kill_1", "military_choice_reply", "{=strAllowKillReplyFail}", () => !LogicArms.instance.hasKillPlan, null, 100, null);
		}
	}
}
