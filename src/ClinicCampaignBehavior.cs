/*
 * Adds a clinic to the town menus where the player pays gold to heal the main party. Entering the
 * clinic menu scans the party roster for heroes below full hit points and troop stacks with
 * wounded men, and keeps their roster indices. The treat option lets the player narrow that list
 * through a multi-selection popup, while treat all keeps the whole list. Both then open a cost
 * menu that prices the list and, once paid, heals each listed entry. The index list and cost are
 * fields shared across these callbacks, so the clinic menu must initialise before the cost menu,
 * and the cost menu before payment.
 */
using Helpers;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;

namespace ArmsDealer
{
    public class ClinicCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Roster indices chosen for treatment, refilled on each clinic menu init and replaced by
        /// the popup selection, then read by the cost calculation and by payment.
        /// </summary>
        List<int> TreatIndexList = new List<int>();

        /// <summary>
        /// Gold price of the current TreatIndexList, set by CalcTreatCostValue when the cost menu
        /// opens and charged by PayForTreat.
        /// </summary>
        int TreatCost = 0;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }
        /// <summary>
        /// Nothing is saved, so the index list and cost exist only while the menus are in use.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            var menu = new ADMenu(campaignGameStarter);

            menu.Add("ad_menu_clinic", "{=adMenuTextClinic}{AD_TOWN_NAME}", this.HandleInitClinicMenu);

            menu.AddConditionOption("ad_menu_clinic",
                "treat",
                "{=addMenuClinicTreat}",
                GameMenuOption.LeaveType.DefendAction,
                TreatCondition,
                OpenSelectPatientModal);

            menu.AddConditionOption("ad_menu_clinic",
                "treat_all",
                "{=addMenuClinicTreatAll}",
                GameMenuOption.LeaveType.DefendAction,
                TreatCondition,
                TreatAll);

            menu.AddResumeOption("ad_menu_clinic", "ad_menu_business_street");

            menu.Add("ad_menu_clinic_cost", "{=adMenuTextClinicCost}", this.HandleInitClinicCostMenu);

            menu.AddConditionOption("ad_menu_clinic_cost",
                "pay_treat",
                "{=adMenuClinicPayTreat}",
                GameMenuOption.LeaveType.Wait,
                PayTreatCondition,
                PayForTreat);

            // Leaving the cost menu returns to the clinic, whose init rescans the roster and drops
            // any popup selection.
            menu.AddResumeOption("ad_menu_clinic_cost", "ad_menu_clinic");
        }



        public void HandleInitClinicMenu(MenuCallbackArgs args)
        {
            MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name, false);
            // Cleared first so an earlier visit or selection leaves no stale indices, and treat
            // all then covers whoever needs care right now.
            TreatIndexList.Clear();
            for(int rosterIndex = 0; rosterIndex < MobileParty.MainParty.MemberRoster.Count; rosterIndex++)
            {
                var rosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(rosterIndex);
                if (IsNeedTreated(rosterElement))
                {
                    TreatIndexList.Add(rosterIndex);
                }
            }
        }



        public void HandleInitClinicCostMenu(MenuCallbackArgs args)
        {
            CalcTreatCostValue();
            MBTextManager.SetTextVariable("AD_TREAT_COST", TreatCost);
        }

        public bool TreatCondition(MenuCallbackArgs args)
        {
            // The list comes from the clinic menu init, so with nobody wounded both treat options
            // get the tooltip through SetOptionProperties instead of plainly returning true.
            if(TreatIndexList.Count == 0)
            {
                TextObject tootipText = new TextObject("{=adMenuTipsClinicTreat}", null);
                return MenuHelper.SetOptionProperties(args, false, true, tootipText);

            }
            return true;
        }

        public bool PayTreatCondition(MenuCallbackArgs args)
        {
            // Compares against the cost computed when this menu opened, so 350 gold against a 400
            // cost goes down this branch.
            if(Hero.MainHero.Gold < TreatCost)
            {
                TextObject tootipText = new TextObject("{=adMenuTipsClinicPayTreat}", null);
                return MenuHelper.SetOptionProperties(args, false, true, tootipText);
            }
            return true;
        }

        public void OpenSelectPatientModal(MenuCallbackArgs args)
        {
            
            List<InquiryElement> targetSelectList = new List<InquiryElement>();
            for (int rosterIndex = 0; rosterIndex < MobileParty.MainParty.MemberRoster.Count; rosterIndex++)
            {
                TroopRosterElement rosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(rosterIndex);
                if (IsNeedTreated(rosterElement))
                {
                    // The roster index is stored as the identifier so TreatTarget can map each
                    // choice back to its roster entry.
                    targetSelectList.Add(new InquiryElement(rosterIndex, rosterElement.Character.Name.ToString(), new ImageIdentifier(CharacterCode.CreateFrom(rosterElement.Character))));
                }
            }

            var title = new TextObject("{=adInquiryTreatSelect}", null).ToString();

            var affirmativeText = new TextObject("{=adInquiryTreatConfirm}", null).ToString();

            // Up to 100 entries can be picked, confirming calls TreatTarget, and no action is
            // given for the negative choice.
            MultiSelectionInquiryData data = new MultiSelectionInquiryData(title,"", targetSelectList, true, 100, affirmativeText, "", new Action<List<InquiryElement>>(TreatTarget), null, "");
            InformationManager.ShowMultiSelectionInquiry(data, false);
        }

        public void TreatTarget(List<InquiryElement> targetList)
        {
            // The selection replaces the list built at menu init, so only the chosen entries are
            // priced and healed.
            TreatIndexList.Clear();
            foreach (InquiryElement element in targetList)
            {
                int index = (int)element.Identifier;
                TreatIndexList.Add(index);
            }

            GameMenu.SwitchToMenu("ad_menu_clinic_cost");
        }

        public void TreatAll(MenuCallbackArgs args)
        {
            // Keeps the full list built by the clinic menu init.
            GameMenu.SwitchToMenu("ad_menu_clinic_cost");
        }



        public void PayForTreat(MenuCallbackArgs args)
        {
            foreach(int targetIndex in TreatIndexList)
            {
                TroopRosterElement rosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(targetIndex);
                if (rosterElement.Character.IsHero)
                {
                    // A hero is restored to full hit points in one step.
                    rosterElement.Character.HeroObject.HitPoints = rosterElement.Character.HeroObject.MaxHitPoints;
                }
                else
                {
                    // Passing the negated wounded count returns every wounded soldier of that
                    // stack to health.
                    MobileParty.MainParty.Party.WoundMemberRosterElementsWithIndex(targetIndex, -rosterElement.WoundedNumber);
                }
            }

            // Charged after healing, and PayTreatCondition has already checked that the gold
            // covers the cost.
            Hero.MainHero.ChangeHeroGold(-TreatCost);

            ADInfo.Display("{=adClinicHasTreated}", Colors.Green, TreatCost.ToString());

            // Returning re-runs the clinic init, which rebuilds the list from the healed roster.
            GameMenu.SwitchToMenu("ad_menu_clinic");
        }



        /// <summary>
        /// Decides who shows up in the clinic: heroes by missing hit points, regular troops by any
        /// wounded count.
        /// </summary>
        private bool IsNeedTreated(TroopRosterElement troopRosterElement)
        {
            // 英雄判定
            if (troopRosterElement.Character.IsHero)
            {
                if(troopRosterElement.Character.HeroObject.HitPoints < troopRosterElement.Character.HeroObject.MaxHitPoints)
                {
                    return true;
                }
            }
            else
            {
                // 士兵判定，直接看负伤数
                if(troopRosterElement.WoundedNumber > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A hero costs a flat 100 whatever the damage, and a troop stack costs 100 per wounded
        /// man. For example, one hero plus a stack with 3 wounded gives 100 + 300 = 400, which is
        /// returned and also stored in TreatCost.
        /// </summary>
        private int CalcTreatCostValue()
        {
            TreatCost = 0;
            foreach(int targetIndex in TreatIndexList)
            {
                TroopRosterElement rosterElement = MobileParty.MainParty.MemberRoster.GetElementCopyAtIndex(targetIndex);
                // 判定是英雄还是士兵
                if (rosterElement.Character.IsHero)
                {
                    TreatCost += 100;
                }
                else
                {
                    TreatCost += rosterElement.WoundedNumber * 100;
                }
            }

            return TreatCost;
        }
    }
}
