// Stand-in for the game's TaleWorlds.Localization, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TaleWorlds.Localization
{
    /// <summary>
    /// A text that may start with "{=id}": the id's text from the loaded string files replaces the
    /// fallback after it, and "{NAME}" is filled from the object's own variables, else the global ones.
    /// </summary>
    public class TextObject
    {
        public static readonly TextObject Empty = new TextObject("");

        private static readonly Regex IdPattern = new Regex(@"^\{=([^}]*)\}");
        private static readonly Regex VariablePattern = new Regex(@"\{([A-Za-z_][A-Za-z0-9_.]*)\}");

        private readonly string _value;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        public TextObject(string value = "", Dictionary<string, object> attributes = null)
        {
            _value = value ?? "";
            if (attributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in attributes)
                {
                    _variables[attribute.Key] = attribute.Value?.ToString();
                }
            }
        }

        public TextObject SetTextVariable(string name, string value)
        {
            _variables[name] = value;
            return this;
        }

        public TextObject SetTextVariable(string name, TextObject value) => SetTextVariable(name, value?.ToString());

        public TextObject SetTextVariable(string name, int value) => SetTextVariable(name, value.ToString());

        public TextObject SetTextVariable(string name, float value) => SetTextVariable(name, value.ToString());

        public override string ToString() => Fill(Resolve(_value), _variables, 0);

        /// <summary>The text of "{=id}fallback": the id's loaded text, else the fallback.</summary>
        internal static string Resolve(string value)
        {
            Match match = IdPattern.Match(value);
            if (!match.Success)
            {
                return value;
            }
            string fallback = value.Substring(match.Length);
            return MBTextManager.TryGetText(match.Groups[1].Value, out string text) ? text : fallback;
        }

        private static string Fill(string text, Dictionary<string, string> variables, int depth)
        {
            if (depth > 5)
            {
                return text;
            }
            return VariablePattern.Replace(text, m =>
            {
                string name = m.Groups[1].Value;
                if (variables.TryGetValue(name, out string own))
                {
                    return Fill(Resolve(own ?? ""), variables, depth + 1);
                }
                if (MBTextManager.TryGetVariable(name, out string global))
                {
                    return Fill(Resolve(global ?? ""), variables, depth + 1);
                }
                return m.Value;
            });
        }
    }
}
