// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>One recorded conversation line: said by the player or the other side, open at its
    /// input token while its condition holds, leading to its output token.</summary>
    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();

        public delegate void OnConsequenceDelegate();

        public delegate bool OnClickableConditionDelegate(out TextObject explanation);

        public delegate PersuasionOptionArgs OnPersuasionOptionDelegate();

        public string Id { get; }

        public bool IsPlayer { get; }

        public string InputToken { get; }

        public string OutputToken { get; }

        public TextObject Text { get; }

        public OnConditionDelegate OnCondition { get; set; }

        public OnConsequenceDelegate OnConsequence { get; }

        public OnClickableConditionDelegate OnClickableCondition { get; }

        public int Priority { get; }

        public ConversationSentence(string id, bool isPlayer, string inputToken, string outputToken, string text,
            OnConditionDelegate onCondition, OnConsequenceDelegate onConsequence, int priority, OnClickableConditionDelegate onClickableCondition)
        {
            Id = id;
            IsPlayer = isPlayer;
            InputToken = inputToken;
            OutputToken = outputToken;
            Text = new TextObject(text);
            OnCondition = onCondition;
            OnConsequence = onConsequence;
            Priority = priority;
            OnClickableCondition = onClickableCondition;
        }
    }

    public class PersuasionOptionArgs
    {
    }
}
