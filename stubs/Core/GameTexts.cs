// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    /// <summary>The game's own texts by id, from the loaded string files.</summary>
    public static class GameTexts
    {
        /// <summary>The loaded text with this id (the id itself when none is loaded).</summary>
        public static TextObject FindText(string id, string variation = null)
        {
            return new TextObject("{=" + id + "}" + id);
        }

        /// <summary>Sets a global text variable.</summary>
        public static void SetVariable(string name, TextObject value) => MBTextManager.SetTextVariable(name, value);

        public static void SetVariable(string name, string value) => MBTextManager.SetTextVariable(name, value);
    }
}
