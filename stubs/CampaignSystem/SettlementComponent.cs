// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>What a settlement is (town, castle or village), with its own gold.</summary>
    public abstract class SettlementComponent
    {
        public enum ProsperityLevel
        {
            Low,
            Mid,
            High
        }

        public Settlement Settlement { get; set; }

        public TextObject Name => Settlement?.Name ?? TextObject.Empty;

        /// <summary>The settlement's party.</summary>
        public PartyBase Owner => Settlement?.Party;

        public int Gold { get; private set; }

        public void ChangeGold(int changeAmount) => Gold += changeAmount;
    }

    /// <summary>A town or castle: it holds food stocks.</summary>
    public abstract class Fief : SettlementComponent
    {
        public float FoodStocks { get; set; }
    }
}
