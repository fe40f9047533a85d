/*
 * Builds on the default clan politics model: the player clan gets a negative influence entry while
 * it is in a kingdom and NewEvents forbids betrayal. The entry grows with the number of other
 * clans in that kingdom.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.Library;

namespace ArmsDealer
{
    public class ClanInfluenceModel : DefaultClanPoliticsModel
    {
        public override float CalculateInfluenceChange(Clan clan, StatExplainer explanation = null)
        {
            ExplainedNumber influence = new ExplainedNumber(
                base.CalculateInfluenceChange(clan, explanation), explanation);
            if (NewEvents.instance != null && Clan.PlayerClan == clan && !NewEvents.instance.allowBetray && Clan.PlayerClan.Kingdom != null)
            {
                // The count includes the player clan, hence the minus one. A kingdom of 5 clans
                // gives -(5-1)*2 = -8, and a kingdom where the player clan is alone gives 0.
                float value = -(Clan.PlayerClan.Kingdom.Clans.Count - 1) * 2;
                TextObject variable = new TextObject("{=strPreventBetray}ArmsDealer");
                influence.Add(value, variable);
            }
            return influence.ResultNumber;
        }
    }
}
