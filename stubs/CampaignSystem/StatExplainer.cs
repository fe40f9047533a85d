// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>The lines that explain how a number (a speed, a morale, an influence change) was reached.</summary>
    public class StatExplainer
    {
        public class ExplanationLine
        {
            public string Name { get; }

            public float Number { get; }

            public ExplanationLine(string name, float number)
            {
                Name = name;
                Number = number;
            }
        }

        public List<ExplanationLine> Lines { get; } = new List<ExplanationLine>();

        public void AddLine(string name, float number) => Lines.Add(new ExplanationLine(name, number));
    }

    /// <summary>
    /// A number built from a base and additions; each addition, and the base when it is named, is
    /// written to the explainer, when there is one.
    /// </summary>
    public struct ExplainedNumber
    {
        private readonly StatExplainer _explainer;

        public float ResultNumber { get; private set; }

        public ExplainedNumber(float baseNumber = 0f, StatExplainer explainer = null, TextObject baseText = null)
        {
            _explainer = explainer;
            ResultNumber = baseNumber;
            if (baseText != null)
            {
                _explainer?.AddLine(baseText.ToString(), baseNumber);
            }
        }

        public void Add(float value, TextObject description = null)
        {
            ResultNumber += value;
            _explainer?.AddLine(description?.ToString() ?? "", value);
        }
    }
}
