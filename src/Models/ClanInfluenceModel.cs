/*
 * Wraps the clan politics model it is given and passes each call to it. The only change is to the
 * daily influence of the player's clan: when that clan is in a kingdom and LogicArms has
 * AllowBetray turned off, a labelled penalty line is added to the base result.
 */
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.Localization;

namespace ArmsDealer.Models;

public class ClanInfluenceModel(ClanPoliticsModel previousModel) : ClanPoliticsModel
{
    public override float CalculateSupportForPolicyInClan(Clan clan, PolicyObject policy)
    {
        return previousModel.CalculateSupportForPolicyInClan(clan, policy);
    }

    public override float CalculateRelationshipChangeWithSponsor(Clan clan, Clan sponsorClan)
    {
        return previousModel.CalculateRelationshipChangeWithSponsor(clan, sponsorClan);
    }

    public override int GetInfluenceRequiredToOverrideKingdomDecision(DecisionOutcome popularOption,
        DecisionOutcome overridingOption,
        KingdomDecision decision)
    {
        return previousModel.GetInfluenceRequiredToOverrideKingdomDecision(popularOption, overridingOption, decision);
    }

    public override bool CanHeroBeGovernor(Hero hero)
    {
        return previousModel.CanHeroBeGovernor(hero);
    }

    public override ExplainedNumber CalculateInfluenceChange(Clan clan, bool includeDescriptions = false)
    {
        var baseResult = previousModel.CalculateInfluenceChange(clan, includeDescriptions);

        // Other clans, an allowed-betrayal setting, or a player clan with no kingdom keep the base
        // result unchanged.
        if (clan != Clan.PlayerClan || LogicArms.Instance.AllowBetray || clan.Kingdom == null)
        {
            return baseResult;
        }

        // The penalty is two per other clan in the kingdom. With 6 clans it is -(6 - 1) * 2 = -10,
        // and a kingdom holding only the player clan gives zero.
        var inflNum = -(clan.Kingdom.Clans.Count - 1) * 2F;

        var nameTextObject = new TextObject("{=strPreventBetray}Three Corpses Brain God Pill Plan");

        baseResult.Add(inflNum, nameTextObject);
        return baseResult;
    }
}
