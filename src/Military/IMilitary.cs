using TaleWorlds.CampaignSystem;

namespace ArmsDealer.Military
{
	/// <summary>
	/// A military option: adds its lines to the conversation when the session is launched.
	/// </summary>
	public interface IMilitary
	{
		void AddChat(CampaignGameStarter campaignGameStarter);
	}
}
