// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents.Map
{
    /// <summary>A party moves at its base speed; the stand-in has no terrain, weather or load penalties.</summary>
    public class DefaultPartySpeedCalculatingModel : PartySpeedModel
    {
        public override float CalculateFinalSpeed(MobileParty mobileParty, float baseSpeed, StatExplainer explanation)
        {
            return new ExplainedNumber(baseSpeed, explanation, new TextObject("Base")).ResultNumber;
        }
    }
}
