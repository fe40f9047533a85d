// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: the recorded game menus
// and the one the player is in.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.GameMenus;

namespace TaleWorlds.CampaignSystem
{
    public class GameMenuManager
    {
        private readonly Dictionary<string, GameMenu> _menus = new Dictionary<string, GameMenu>();
        private readonly List<KeyValuePair<string, KeyValuePair<GameMenuOption, int>>> _pendingOptions = new List<KeyValuePair<string, KeyValuePair<GameMenuOption, int>>>();

        public GameMenu CurrentMenu { get; private set; }

        public string PreviousMenuId { get; private set; }

        public IReadOnlyDictionary<string, GameMenu> Menus => _menus;

        public GameMenu AddMenu(GameMenu menu)
        {
            _menus[menu.StringId] = menu;
            foreach (KeyValuePair<string, KeyValuePair<GameMenuOption, int>> pending in _pendingOptions.ToArray())
            {
                if (pending.Key == menu.StringId)
                {
                    menu.AddOption(pending.Value.Key, pending.Value.Value);
                    _pendingOptions.Remove(pending);
                }
            }
            return menu;
        }

        public void AddOption(string menuId, GameMenuOption option, int index)
        {
            if (_menus.TryGetValue(menuId, out GameMenu menu))
            {
                menu.AddOption(option, index);
            }
            else
            {
                _pendingOptions.Add(new KeyValuePair<string, KeyValuePair<GameMenuOption, int>>(menuId, new KeyValuePair<GameMenuOption, int>(option, index)));
            }
        }

        public GameMenu GetMenu(string menuId) => _menus.TryGetValue(menuId, out GameMenu menu) ? menu : null;

        public void SwitchToMenu(string menuId)
        {
            PreviousMenuId = CurrentMenu?.StringId;
            CurrentMenu = GetMenu(menuId);
            GameMenu menu = CurrentMenu;
            if (menu != null && menu.IsWaitMenu)
            {
                menu.WaitedHours = 0;
                menu.SetProgressOfWaitingInMenu(0);
            }
            menu?.OnInit?.Invoke(new MenuCallbackArgs(new MenuContext(menu)));
            // A wait menu's condition says whether time may run in it.
            if (menu != null && menu.IsWaitMenu && CurrentMenu == menu)
            {
                menu.OnCondition?.Invoke(new MenuCallbackArgs(new MenuContext(menu)));
            }
        }

        public void ExitToLast()
        {
            if (PreviousMenuId != null)
            {
                SwitchToMenu(PreviousMenuId);
            }
            else
            {
                CurrentMenu = null;
            }
        }

        public void ExitMenu() => CurrentMenu = null;

        /// <summary>The current menu's options that show (their condition holds), each with the
        /// arguments the condition filled: enabled or not, and why.</summary>
        public List<KeyValuePair<GameMenuOption, MenuCallbackArgs>> GetShownOptions()
        {
            List<KeyValuePair<GameMenuOption, MenuCallbackArgs>> shown = new List<KeyValuePair<GameMenuOption, MenuCallbackArgs>>();
            if (CurrentMenu == null)
            {
                return shown;
            }
            foreach (GameMenuOption option in CurrentMenu.MenuOptions.ToArray())
            {
                MenuCallbackArgs args = new MenuCallbackArgs(new MenuContext(CurrentMenu));
                if (option.OnCondition == null || option.OnCondition(args))
                {
                    shown.Add(new KeyValuePair<GameMenuOption, MenuCallbackArgs>(option, args));
                }
            }
            return shown;
        }

        /// <summary>The player picks a shown, enabled option of the current menu.</summary>
        public void ChooseOption(string optionId)
        {
            KeyValuePair<GameMenuOption, MenuCallbackArgs> choice = GetShownOptions().Find(o => o.Key.IdString == optionId);
            if (choice.Key == null || !choice.Value.IsEnabled)
            {
                throw new InvalidOperationException("Option '" + optionId + "' is not open in menu '" + CurrentMenu?.StringId + "'.");
            }
            CampaignEvents.GameMenuOptionSelectedEvent.Invoke(choice.Key);
            choice.Key.OnConsequence?.Invoke(choice.Value);
        }
    }
}
