/*
 * Adds a cheat-menu dialog option that flips LogicArms.AllowBetray, the flag ClanInfluenceModel
 * reads to decide whether to charge the influence penalty. The option label, the NPC's reply and
 * an on-screen message all follow that flag, so the text variables are reset on every toggle.
 */
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.Plans;

public class PreventBetray : IPlan
{
    private readonly LogicArms _logicArms;
    TextObject _yesText = new TextObject("{=adAllowBetrayYes}Enable");
    TextObject _noText = new TextObject("{=adAllowBetrayNo}Disable");
    public PreventBetray()
    {
        _logicArms = LogicArms.Instance;
        // Registers itself in the shared plan list on construction, so creating the object is
        // enough to enlist it.
        _logicArms.Plans.Add(this);
    }

    public void AddChat(CampaignGameStarter campaignGameStarter)
    {
        AddBetrayDialog(campaignGameStarter);
    }

    /// <summary>
    /// Only the ruler may toggle it: the main hero's clan must be in a kingdom and be that
    /// kingdom's ruling clan.
    /// </summary>
    bool CanSwitchBetray()
    {
        return Hero.MainHero?.Clan?.Kingdom != null && Hero.MainHero.Clan.Kingdom.RulingClan == Clan.PlayerClan;
    }

    void AddBetrayDialog(CampaignGameStarter campaignGameStarter)
    {
        MBTextManager.SetTextVariable("AD_NON_ALLOW_STATE", _logicArms.AllowBetray ? _yesText : _noText);
        campaignGameStarter
            .AddPlayerLine("allow_betray", "cheat_choice_reply",
                "allow_betray_1", "{=strAllowBetray}{AD_NON_ALLOW_STATE} Loyalty Enforcement Plan",
                () => CanSwitchBetray() && _logicArms.IsConversationPlayerCompanion(),
                () =>
                {
                    _logicArms.AllowBetray = !_logicArms.AllowBetray;
                    MBTextManager.SetTextVariable("AD_NON_ALLOW_STATE",
                        _logicArms.AllowBetray ? _yesText : _noText);
                    // AD_STATE is the inverse of the label, because the plan counts as enabled
                    // when AllowBetray is false. With AllowBetray true, the message therefore uses
                    // the Disable text.
                    MBTextManager.SetTextVariable("AD_STATE",
                        _logicArms.AllowBetray ? _noText : _yesText);
                    InformationManager.DisplayMessage(new InformationMessage(
                        new TextObject("{=strAllowBetrayInfo}The Loyalty Enforcement Plan has been {AD_STATE}")
                            .ToString()));
                }, 100, SwitchOnPreventBetrayCondition);

        // Both replies follow the same player line and are chosen by the flag after it has been
        // toggled, so exactly one matches. Either reply returns to the cheat menu state.
        campaignGameStarter.AddDialogLine("allow_betray_reply", "allow_betray_1", "cheat_choice_reply",
            "{=strAllowBetrayReply}Your Majesty, all lords have taken the loyalty pill, ensuring they will not betray again! (Influence decreases by 2 daily per controlled clan.)",
            () => !_logicArms.AllowBetray, null);
        campaignGameStarter.AddDialogLine("allow_betray_reply_fail", "allow_betray_1",
            "cheat_choice_reply",
            "{=strAllowBetrayReplyFail}Your Majesty, all lords have taken the antidote to the loyalty pill!",
            () => _logicArms.AllowBetray, null);
    }

    bool SwitchOnPreventBetrayCondition(out TextObject explanation)
    {
        explanation = new TextObject("");
        // Negative influence makes the option unclickable and shows the deficit as a positive
        // number: influence of -12.5 is shown as 12.5.
        if (Clan.PlayerClan.Influence < 0)
        {
            MBTextManager.SetTextVariable("AD_Not_Enough_Influence", -Clan.PlayerClan.Influence, 2);
            explanation = new TextObject("{=strNotEnoughInfluence}{AD_Not_Enough_Influence}{INFLUENCE_ICON}Not Enough Influence");
            return false;
        }

        return true;
    }
}
