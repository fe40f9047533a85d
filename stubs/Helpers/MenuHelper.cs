// Stand-in for the game's Helpers (TaleWorlds.CampaignSystem), not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Localization;

namespace Helpers
{
    public static class MenuHelper
    {
        /// <summary>
        /// Enables or greys out a menu option (a greyed-out one shows the text as its tooltip), and
        /// returns whether the option is shown.
        /// </summary>
        public static bool SetOptionProperties(MenuCallbackArgs args, bool isEnabled, bool isShown, TextObject disabledText)
        {
            args.IsEnabled = isEnabled;
            args.Tooltip = isEnabled ? null : disabledText;
            return isShown;
        }
    }
}
