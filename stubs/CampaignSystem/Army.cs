// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>Parties gathered under one leader; a party in one has MobileParty.Army set.</summary>
    public class Army
    {
    }
}
