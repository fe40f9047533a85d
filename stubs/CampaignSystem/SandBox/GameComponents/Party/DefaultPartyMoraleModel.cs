// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents.Party
{
    /// <summary>A party's morale: a base of 50, kept within 0..100.</summary>
    public class DefaultPartyMoraleModel : PartyMoraleModel
    {
        private const float BaseMorale = 50f;

        public override float GetEffectivePartyMorale(MobileParty mobileParty, StatExplainer explanation = null)
        {
            ExplainedNumber morale = new ExplainedNumber(BaseMorale, explanation, new TextObject("Base"));
            return morale.ResultNumber < 0f ? 0f : (morale.ResultNumber > 100f ? 100f : morale.ResultNumber);
        }
    }
}
