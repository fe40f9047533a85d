// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>What a module is handed at the start of a campaign: the models, the behaviours, and
    /// where menus, conversation lines and texts are registered.</summary>
    public class CampaignGameStarter : IGameStarter
    {
        private readonly List<GameModel> _models = new List<GameModel>();

        public IEnumerable<GameModel> Models => _models;

        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();

        public GameMenuManager GameMenuManager { get; }

        private readonly ConversationManager _conversationManager;

        public CampaignGameStarter(GameMenuManager gameMenuManager, ConversationManager conversationManager)
        {
            GameMenuManager = gameMenuManager;
            _conversationManager = conversationManager;
        }

        public void AddModel(GameModel model) => _models.Add(model);

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            if (campaignBehavior != null)
            {
                CampaignBehaviors.Add(campaignBehavior);
            }
        }

        public void LoadGameTexts(string xmlPath) => MBTextManager.LoadStrings(xmlPath);

        public GameMenu AddGameMenu(string menuId, string menuText, GameMenu.OnInitDelegate initDelegate,
            GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags menuFlags = GameMenu.MenuFlags.None,
            object relatedObject = null)
        {
            // Overlay, menu flags and related object are ignored in this stub, unlike the game,
            // which gives them to the new menu.
            return GameMenuManager.AddMenu(new GameMenu(menuId, menuText, initDelegate));
        }

        public GameMenu AddWaitGameMenu(string idString, string text, GameMenu.OnInitDelegate initDelegate,
            GameMenu.OnConditionDelegate condition, GameMenu.OnConsequenceDelegate consequence, GameMenu.OnTickDelegate tick,
            GameMenu.MenuAndOptionType type, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None,
            float targetWaitHours = 0f, GameMenu.MenuFlags flags = GameMenu.MenuFlags.None, object relatedObject = null)
        {
            // Type, overlay, flags and related object are dropped here, while the game applies
            // them to the wait menu.
            return GameMenuManager.AddMenu(new GameMenu(idString, text, initDelegate, condition, consequence, tick, true, targetWaitHours));
        }

        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition,
            GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false)
        {
            GameMenuManager.AddOption(menuId, new GameMenuOption(optionId, optionText, condition, consequence, isLeave, isRepeatable), index);
        }

        public ConversationSentence AddPlayerLine(string id, string input_token, string output_token, string inputText,
            ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence,
            int priority = 100, ConversationSentence.OnClickableConditionDelegate condition_clickable = null,
            ConversationSentence.OnPersuasionOptionDelegate conditionAndConsequencePersuasionOption = null)
        {
            // The persuasion-option delegate is ignored in this stub, while the game attaches it
            // to the player line.
            return _conversationManager.AddSentence(new ConversationSentence(id, true, input_token, output_token, inputText, condition,
                consequence, priority, condition_clickable));
        }

        public ConversationSentence AddDialogLine(string id, string input_token, string output_token, string text,
            ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence,
            int priority = 100, ConversationSentence.OnClickableConditionDelegate condition_clickable = null)
        {
            return _conversationManager.AddSentence(new ConversationSentence(id, false, input_token, output_token, text, condition,
                consequence, priority, condition_clickable));
        }
    }
}
