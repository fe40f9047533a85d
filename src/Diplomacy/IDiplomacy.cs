using TaleWorlds.CampaignSystem;

namespace ArmsDealer.Diplomacy {
    /// <summary>
    /// A diplomacy option: adds its lines to the conversation when the session is launched.
    /// </summary>
    public interface IDiplomacy {
        void AddChat(CampaignGameStarter campaignGameStarter);
    }
}
