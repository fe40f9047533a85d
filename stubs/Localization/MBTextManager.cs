// Stand-in for the game's TaleWorlds.Localization, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Xml;

namespace TaleWorlds.Localization
{
    /// <summary>The loaded text ids and the global text variables.</summary>
    public static class MBTextManager
    {
        /// <summary>Starts with the game's own texts that the mod uses: the influence icon (a word here).</summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string> { { "str_html_influence_icon", " influence" } };
        /// <summary>Starts with the game's own global variables: a line break and the gold icon (a word here).</summary>
        private static readonly Dictionary<string, string> Variables = new Dictionary<string, string> { { "newline", "\n" }, { "GOLD_ICON", " gold" } };

        public static void SetTextVariable(string name, string value, bool sendClients = false) => Variables[name] = value;

        public static void SetTextVariable(string name, TextObject value, bool sendClients = false) => Variables[name] = value?.ToString();

        public static void SetTextVariable(string name, int value) => Variables[name] = value.ToString();

        public static void SetTextVariable(string name, float value) => Variables[name] = value.ToString();

        /// <summary>Any other value, by its text.</summary>
        public static void SetTextVariable(string name, object value) => Variables[name] = value?.ToString();

        internal static bool TryGetVariable(string name, out string value) => Variables.TryGetValue(name, out value);

        internal static bool TryGetText(string id, out string text) => Texts.TryGetValue(id, out text);

        /// <summary>Loads a strings file: &lt;string id="..." text="..."/&gt; elements.</summary>
        public static void LoadStrings(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement element in document.GetElementsByTagName("string"))
            {
                Texts[element.GetAttribute("id")] = element.GetAttribute("text");
            }
        }

        public static void Reset()
        {
            Texts.Clear();
            Variables.Clear();
        }
    }
}
