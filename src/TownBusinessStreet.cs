/*
 * Adds a business street entry to the game's town menu and builds the street menu as a hub. Its
 * options lead to the granary, pigeon company, arms dealer, bank and clinic menus by their string
 * IDs, with a way back to town. These IDs must match the menus registered by the behaviors that
 * define them, such as ad_menu_clinic in ClinicCampaignBehavior, which resumes back to
 * ad_menu_business_street.
 */
using Helpers;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;

namespace ArmsDealer
{
    public class TownBusinessStreet : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }
        public override void SyncData(IDataStore dataStore)
        {
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            var menu = new ADMenu(campaignGameStarter);

            // Attached to the existing town menu ID, so the street is entered from a town's main
            // menu.
            menu.AddContinueOption("town",
                "go_business_street",
                "{=adMenuGoToBusinessStreet}Go To Business Street",
                "ad_menu_business_street",
                GameMenuOption.LeaveType.Manage);


            // Passing null gives the street menu no init handler, since it sets no text variables.
            menu.Add("ad_menu_business_street", "{=adMenuTextWelcomeToBusinessStreet}Welcome to business street", null);

            menu.AddContinueOption("ad_menu_business_street",
                "go_granary",
                "{=adMenuGoToGranary}Go To Granary",
                "ad_menu_granary",
                GameMenuOption.LeaveType.Manage);

            menu.AddContinueOption("ad_menu_business_street",
                "go_pigeon_company",
                "{=adMenuGoToPigeonCompany}Go To Pigeon Company",
                "ad_menu_pigeon_company",
                GameMenuOption.LeaveType.Manage);

            menu.AddContinueOption("ad_menu_business_street",
                "go_arms_dealer",
                "{=adMenuGoToArmsDealer}Search Best Goods",
                "ad_menu_arms_dealer",
                GameMenuOption.LeaveType.Manage);

            menu.AddContinueOption("ad_menu_business_street",
                "go_bank",
                "{=adMenuGoToBank}Calradia Bank",
                "ad_menu_bank",
                GameMenuOption.LeaveType.Manage);

            menu.AddContinueOption("ad_menu_business_street",
                "go_clinic",
                "{=adMenuGoToClinic}Clinic",
                "ad_menu_clinic",
                GameMenuOption.LeaveType.Manage);

            // Resuming to town closes the loop, so a player can leave the street without picking a
            // shop.
            menu.AddResumeOption("ad_menu_business_street", "town");
        }

    }
}
