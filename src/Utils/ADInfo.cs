using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.Utils
{
    /// <summary>
    /// Shows a message in the game's log. The text may be a "{=id}" text id; a non-empty value
    /// fills its {AD_VALUE}.
    /// </summary>
    public static class ADInfo
    {
        public static void Display(string text, string value = "")
        {
            Display(text, Colors.White, value);
        }

        public static void Display(string text, Color color, string value = "")
        {
            if (!string.IsNullOrEmpty(value))
            {
                MBTextManager.SetTextVariable("AD_VALUE", value);
            }
            InformationManager.DisplayMessage(new InformationMessage(new TextObject(text).ToString(), color));
        }

        /// <summary>Shows the text (a "{=id}" text id may be given) as a quick notice in the middle of the screen.</summary>
        public static void QuickDisplay(string text)
        {
            InformationManager.AddQuickInformation(new TextObject(text));
        }
    }
}
