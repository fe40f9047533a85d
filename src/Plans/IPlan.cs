using TaleWorlds.CampaignSystem;

namespace ArmsDealer.Plans
{
	/// <summary>
	/// A plan option: adds its lines to the conversation when the session is launched.
	/// </summary>
	public interface IPlan
	{
		void AddChat(CampaignGameStarter campaignGameStarter);
	}
}
