// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>A siege: the besiegers' camp before a settlement.</summary>
    public class SiegeEvent
    {
        public BesiegerCamp BesiegerCamp { get; }

        public SiegeEvent(MobileParty besiegerParty)
        {
            BesiegerCamp = new BesiegerCamp(besiegerParty);
        }
    }

    public class BesiegerCamp
    {
        public MobileParty BesiegerParty { get; }

        public BesiegerCamp(MobileParty besiegerParty)
        {
            BesiegerParty = besiegerParty;
        }
    }
}
