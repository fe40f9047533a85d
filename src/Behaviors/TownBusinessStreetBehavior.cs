/*
 * Adds a business street entry to the town menu and builds the street menu, which links to the
 * granary, pigeon company, arms dealer, bank and clinic menus and has a way back to town. All of
 * it is registered through ADMenu when a session launches.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Library;
using ArmsDealer.Utils;

namespace ArmsDealer.Behaviors
{
    public class TownBusinessStreetBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        /// <summary>
        /// Nothing to save, since the behaviour holds no state.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            var menu = new ADMenu(campaignGameStarter);
            // The entry sits in the game's town menu and leads to ad_menu_business_street, which
            // is created just below.
            menu.AddContinueOption("town", "go_business_street",
                "{=adMenuGoToBusinessStreet}Go To Business Street",
                "ad_menu_business_street",
                GameMenuOption.LeaveType.Continue, 7
            );

            // Add the business street menu and its options
            menu.Add("ad_menu_business_street", "{=adMenuTextWelcomeToBusinessStreet}Welcome to business street");

            menu.AddContinueOption("ad_menu_business_street", "go_granary",
                "{=adMenuGoToGranary}Go To Granary",
                "ad_menu_granary",
                GameMenuOption.LeaveType.Continue, -1
            );

            // ad_menu_pigeon_company is the menu that TalkIgnoreDistanceBehavior fills with its
            // talk option.
            menu.AddContinueOption("ad_menu_business_street", "go_pigeon_company",
                "{=adMenuGoToPigeonCompany}Go To Pigeon Company",
                "ad_menu_pigeon_company",
                GameMenuOption.LeaveType.Continue, -1
            );

            menu.AddContinueOption("ad_menu_business_street", "go_arms_dealer",
                "{=adMenuGoToArmsDealer}Search Best Goods",
                "ad_menu_arms_dealer",
                GameMenuOption.LeaveType.Continue, -1
            );

            menu.AddContinueOption("ad_menu_business_street", "go_bank",
                "{=adMenuGoToBank}Calradia Bank",
                "ad_menu_bank",
                GameMenuOption.LeaveType.Continue, -1
            );

            menu.AddContinueOption("ad_menu_business_street", "go_clinic",
                "{=adMenuGoToClinic}Clinic",
                "ad_menu_clinic",
                GameMenuOption.LeaveType.Continue, -1
            );

            // The resume option returns the player from the street menu to the town menu.
            menu.AddResumeOption("ad_menu_business_street", "town");
        }
    }
}
