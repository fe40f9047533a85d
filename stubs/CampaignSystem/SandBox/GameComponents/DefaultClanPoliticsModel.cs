// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents
{
    /// <summary>A clan's daily influence change: +1 for being in a kingdom, +1 more for ruling it.</summary>
    public class DefaultClanPoliticsModel : ClanPoliticsModel
    {
        public override float CalculateInfluenceChange(Clan clan, StatExplainer explanation = null)
        {
            ExplainedNumber influence = new ExplainedNumber(0f, explanation, new TextObject("Base"));
            if (clan.Kingdom != null)
            {
                influence.Add(1f, new TextObject("Kingdom membership"));
                if (clan.Kingdom.RulingClan == clan)
                {
                    influence.Add(1f, new TextObject("Ruler"));
                }
            }
            return influence.ResultNumber;
        }
    }
}
