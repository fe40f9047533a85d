using TaleWorlds.CampaignSystem;

namespace ArmsDealer.Utils
{
    /// <summary>Adds conversation lines on the campaign starter.</summary>
    public class ADDialog
    {
        public CampaignGameStarter campaignGameStarter;

        public ADDialog(CampaignGameStarter starter)
        {
            campaignGameStarter = starter;
        }

        public void AddPlayerLine(string id, string inputToken, string outputToken, string text,
            ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence,
            int priority, ConversationSentence.OnClickableConditionDelegate clickableCondition,
            ConversationSentence.OnPersuasionOptionDelegate persuasionOption)
        {
            campaignGameStarter.AddPlayerLine(id, inputToken, outputToken, text, condition, consequence, priority, clickableCondition, persuasionOption);
        }

        /// <summary>A player line that ends the conversation.</summary>
        public void AddPlayerCloseLine(string id, string inputToken, string text,
            ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence)
        {
            campaignGameStarter.AddPlayerLine(id, inputToken, "close_window", text, condition, consequence);
        }

        /// <summary>A line of the other side with the text "{=id}", leading on to id + "_out".</summary>
        public void AddSimpleNPCLine(string id, string inputToken)
        {
            campaignGameStarter.AddDialogLine(id, inputToken, id + "_out", "{=" + id + "}", null, null);
        }

        /// <summary>A player line with the text "{=id}", leading on to id + "_out".</summary>
        public void AddSimplePlayerLine(string id, string inputToken)
        {
            campaignGameStarter.AddPlayerLine(id, inputToken, id + "_out", "{=" + id + "}", null, null);
        }
    }
}
