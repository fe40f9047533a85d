/*
 * A thin helper over CampaignGameStarter for registering game menus and their options. Every
 * option goes through AddConditionOption or the second AddResumeOption. Each of these wraps the
 * caller's condition in one that also sets the option's leave type. The continue and resume
 * variants build consequences that capture a target menu id and switch to it only when the option
 * is chosen. An unknown target id is therefore not noticed at registration.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;

namespace ArmsDealer.Utils
{
    /// <summary>Builds game menus and their options on the campaign starter.</summary>
    public class ADMenu
    {
        public CampaignGameStarter campaignGameStarter;

        public ADMenu(CampaignGameStarter starter)
        {
            campaignGameStarter = starter;
        }

        public void Add(string menuId, string text, GameMenu.OnInitDelegate init = null)
        {
            campaignGameStarter.AddGameMenu(menuId, text, init);
        }

        /// <summary>An option shown while the condition holds.</summary>
        public void AddConditionOption(string menuId, string optionId, string text, GameMenuOption.LeaveType leaveType,
            GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, int index = -1)
        {
            // The leave type is set inside the condition, so it is applied every time the game
            // checks the option, even when the caller passed no condition.
            campaignGameStarter.AddGameMenuOption(menuId, optionId, text, delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = leaveType;
                // A null condition means the option is always shown.
                return condition == null || condition(args);
            }, consequence, false, index);
        }

        /// <summary>An option that is always shown.</summary>
        public void AddBasicOption(string menuId, string optionId, string text, GameMenuOption.LeaveType leaveType,
            GameMenuOption.OnConsequenceDelegate consequence)
        {
            // Relies on the default index -1, the same default AddGameMenuOption uses.
            AddConditionOption(menuId, optionId, text, leaveType, null, consequence);
        }

        /// <summary>An option that opens another menu.</summary>
        public void AddContinueOption(string menuId, string optionId, string text, string targetMenuId,
            GameMenuOption.LeaveType leaveType, int index = -1)
        {
            // A null condition means the option is always shown; the consequence only switches
            // menus and does nothing else.
            AddConditionOption(menuId, optionId, text, leaveType, null, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu(targetMenuId);
            }, index);
        }

        /// <summary>The "Resume" option that goes back to the given menu.</summary>
        public void AddResumeOption(string menuId, string targetMenuId)
        {
            AddResumeOption(menuId, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu(targetMenuId);
            });
        }

        /// <summary>The "Resume" option that runs the given consequence.</summary>
        public void AddResumeOption(string menuId, GameMenuOption.OnConsequenceDelegate consequence)
        {
            // The option id is always "resume" and the text carries the localization key
            // adMenuResume. The option is registered as a leave option whose condition always
            // holds and sets the Leave type.
            campaignGameStarter.AddGameMenuOption(menuId, "resume", "{=adMenuResume}Resume", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, consequence, true);
        }
    }
}
