/*
 * Runs a town clinic through two game menus that share an in-memory list of main-party roster
 * indices and a cost. Entering the clinic menu rebuilds the list with every member needing care.
 * "Treat" narrows it to a player selection, and "Treat Entire Party" rebuilds it in full; both
 * then open the bill menu. The bill menu turns the list into _treatCost. Paying heals each listed
 * entry, deducts the cost and returns to the clinic menu, whose init rebuilds the list again. The
 * indices are roster positions, so they hold only while the member roster keeps its order between
 * selection and payment.
 */
using System.Collections.Generic;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.Utils;

namespace ArmsDealer.Behaviors;

public class ClinicCampaignBehavior : CampaignBehaviorBase
{
    /// <summary>
    /// Flat fee per hero, however many hit points are missing.
    /// </summary>
    private const int HeroTreatmentCost = 100;
    /// <summary>
    /// Charged per wounded soldier: an element with 3 wounded costs 300, and with one injured hero
    /// the bill is 400.
    /// </summary>
    private const int TroopWoundCostMultiplier = 100;
    private int _treatCost;
    /// <summary>
    /// Positions in MobileParty.MainParty.MemberRoster, not troop ids.
    /// </summary>
    private readonly List<int> _treatIndexList = new List<int>();

    public override void RegisterEvents()
    {
        CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
    }

    public override void SyncData(IDataStore dataStore)
    {
    }

    private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
    {
        var adMenu = new ADMenu(campaignGameStarter);
        adMenu.Add("ad_menu_clinic", "{=adMenuTextClinic}Welcome to the {AD_TOWN_NAME} Clinic.",
            HandleInitClinicMenu);
        // Both treatment options share CanTreat, so both are unavailable while the list is empty.
        adMenu.AddConditionOption("ad_menu_clinic", "treat", "{=addMenuClinicTreat}Treat",
            GameMenuOption.LeaveType.DefendAction, CanTreat, OpenSelectPatientModal);
        adMenu.AddConditionOption("ad_menu_clinic", "treat_all", "{=addMenuClinicTreatAll}Treat Entire Party",
            GameMenuOption.LeaveType.DefendAction, CanTreat, TreatAll);
        adMenu.AddResumeOption("ad_menu_clinic", "ad_menu_business_street");
        adMenu.Add("ad_menu_clinic_cost", "{=adMenuTextClinicCost}Your medical bill is {AD_TREAT_COST}{GOLD_ICON}.",
            HandleInitClinicCostMenu);
        adMenu.AddConditionOption("ad_menu_clinic_cost", "pay_treat", "{=adMenuClinicPayTreat}Pay Medical Bill",
            GameMenuOption.LeaveType.Wait, CanPayForTreatment, PayForTreatment);
        adMenu.AddResumeOption("ad_menu_clinic_cost", "ad_menu_clinic");
    }

    private void HandleInitClinicMenu(MenuCallbackArgs args)
    {
        if (Settlement.CurrentSettlement?.Town == null)
        {
            ADInfo.Display("Error: Current settlement or town is null in clinic menu");
            return;
        }
        MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
        // Rebuilding on every entry means healed members drop out after payment.
        UpdateTreatIndexList();
    }

    private void HandleInitClinicCostMenu(MenuCallbackArgs args)
    {
        // Recomputed on each bill menu entry, so the stored cost always matches the list that
        // PayForTreatment will heal.
        _treatCost = CalculateTreatmentCost();
        MBTextManager.SetTextVariable("AD_TREAT_COST", _treatCost);
    }

    private bool CanTreat(MenuCallbackArgs args)
    {
        if (_treatIndexList.Count == 0)
        {
            TextObject disabledReason =
                new TextObject("{=adMenuTipsClinicTreat}No one in your party needs treatment.");
            return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledReason);
        }

        return true;
    }

    private bool CanPayForTreatment(MenuCallbackArgs args)
    {
        // Gold equal to the bill is enough.
        if (Hero.MainHero.Gold < _treatCost)
        {
            TextObject disabledReason =
                new TextObject("{=adMenuTipsClinicPayTreat}Insufficient funds to pay the medical bill.");
            return Helpers.MenuHelper.SetOptionProperties(args, false, true, disabledReason);
        }

        return true;
    }

    private void OpenSelectPatientModal(MenuCallbackArgs args)
    {
        var inquiryElements = new List<InquiryElement>();
        foreach (var index in _treatIndexList)
        {
            // The inquiry identifier is the roster index, which TreatTarget casts back to int.
            var troopRosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(index);
            inquiryElements.Add(
                new InquiryElement(index, troopRosterElement.Character.Name.ToString(),
                        new CharacterImageIdentifier(CampaignUIHelper
                            .GetCharacterCode(troopRosterElement.Character))));
        }

        var title = new TextObject("{=adInquiryTreatSelect}Select Units to Treat").ToString();
        var confirm = new TextObject("{=adInquiryTreatConfirm}Treat").ToString();
        // The player must pick between 1 and 100 entries; with no cancel callback, cancelling
        // leaves the list as it was.
        MBInformationManager.ShowMultiSelectionInquiry(
            new MultiSelectionInquiryData(title, string.Empty, inquiryElements, true, 1, 100, confirm, string.Empty,
                TreatTarget, null));
    }

    private void TreatTarget(List<InquiryElement> selectedTargets)
    {
        // Replacing the list means the bill and payment cover only the chosen members.
        _treatIndexList.Clear();
        foreach (var item in selectedTargets)
        {
            _treatIndexList.Add((int)item.Identifier);
        }

        GameMenu.SwitchToMenu("ad_menu_clinic_cost");
    }

    private void TreatAll(MenuCallbackArgs args)
    {
        // Rebuilt here because an earlier selection may have narrowed the list.
        UpdateTreatIndexList();
        GameMenu.SwitchToMenu("ad_menu_clinic_cost");
    }

    private void PayForTreatment(MenuCallbackArgs args)
    {
        foreach (var index in _treatIndexList)
        {
            var troopRosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(index);
            if (troopRosterElement.Character.IsHero)
            {
                // Heroes are restored straight to maximum hit points.
                troopRosterElement.Character.HeroObject.HitPoints = troopRosterElement.Character.HeroObject.MaxHitPoints;
            }
            else
            {
                // A negative count equal to the wounded number un-wounds every wounded soldier in
                // that element.
                MobileParty.MainParty.Party.WoundMemberRosterElementsWithIndex(index, -troopRosterElement.WoundedNumber);
            }
        }

        // Charged once for the whole list, after all healing is applied.
        Hero.MainHero.ChangeHeroGold(-_treatCost);
        ADInfo.Display("{=adClinicHasTreated}You paid {AD_VALUE}{GOLD_ICON} for medical treatment, and it has been completed.", Colors.Green, _treatCost.ToString());
        GameMenu.SwitchToMenu("ad_menu_clinic");
    }

    private bool IsNeedTreated(TroopRosterElement troop)
    {
        // Heroes are judged by hit points, regular troops by their wounded count.
        return troop.Character.IsHero ? troop.Character.HeroObject.HitPoints < troop.Character.HeroObject.MaxHitPoints : troop.WoundedNumber > 0;
    }

    private int CalculateTreatmentCost()
    {
        var cost = 0;
        foreach (var index in _treatIndexList)
        {
            var troopRosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(index);
            cost += troopRosterElement.Character.IsHero ? HeroTreatmentCost : troopRosterElement.WoundedNumber * TroopWoundCostMultiplier;
        }

        return cost;
    }

    private void UpdateTreatIndexList()
    {
        _treatIndexList.Clear();
        // Scans every roster element from scratch, so indices stay in ascending roster order.
        for (int i = 0; i < MobileParty.MainParty.MemberRoster.Count; i++)
        {
            var troop = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(i);
            if (IsNeedTreated(troop))
            {
                _treatIndexList.Add(i);
            }
        }
    }
}
