// Stand-in for the game's TaleWorlds.CampaignSystem.GameMenus, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    /// <summary>
    /// A recorded game menu: its text and options. The player sees the options whose conditions
    /// hold and picks one; a wait menu progresses as hours pass.
    /// </summary>
    public class GameMenu
    {
        public enum MenuFlags
        {
            None = 0,
            AutoSelectFirst = 1
        }

        public enum MenuAndOptionType
        {
            RegularMenuOption,
            WaitMenuShowProgressAndHoursOption,
            WaitMenuShowOnlyProgressOption,
            WaitMenuHideProgressAndHoursOption
        }

        public delegate void OnInitDelegate(MenuCallbackArgs args);

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public delegate void OnTickDelegate(MenuCallbackArgs args, CampaignTime dt);

        public string StringId { get; }

        public TextObject MenuTitle { get; }

        public string Text { get; }

        public OnInitDelegate OnInit { get; }

        public OnConditionDelegate OnCondition { get; }

        public OnConsequenceDelegate OnConsequence { get; }

        public OnTickDelegate OnTick { get; }

        public bool IsWaitMenu { get; }

        public float TargetWaitHours { get; }

        public float Progress { get; private set; }

        public bool IsWaitingAutomatically { get; private set; }

        /// <summary>The hours that passed since the wait menu was opened.</summary>
        public float WaitedHours { get; internal set; }

        public List<GameMenuOption> MenuOptions { get; } = new List<GameMenuOption>();

        public GameMenu(string stringId, string text, OnInitDelegate onInit, OnConditionDelegate onCondition = null,
            OnConsequenceDelegate onConsequence = null, OnTickDelegate onTick = null, bool isWaitMenu = false, float targetWaitHours = 0f)
        {
            StringId = stringId;
            Text = text;
            MenuTitle = new TextObject(text);
            OnInit = onInit;
            OnCondition = onCondition;
            OnConsequence = onConsequence;
            OnTick = onTick;
            IsWaitMenu = isWaitMenu;
            TargetWaitHours = targetWaitHours;
        }

        public void AddOption(GameMenuOption option, int index = -1)
        {
            if (index >= 0 && index <= MenuOptions.Count)
            {
                MenuOptions.Insert(index, option);
            }
            else
            {
                MenuOptions.Add(option);
            }
        }

        public void AllowWaitingAutomatically() => IsWaitingAutomatically = true;

        public void SetProgressOfWaitingInMenu(float progress) => Progress = progress;

        /// <summary>Opens another menu in place of the current one.</summary>
        public static void SwitchToMenu(string menuId) => Campaign.Current.GameMenuManager.SwitchToMenu(menuId);

        public static void ExitToLast() => Campaign.Current.GameMenuManager.ExitToLast();

        /// <summary>
        /// Here it does no more than SwitchToMenu; in the game, ActivateGameMenu starts a menu when
        /// none is open, while SwitchToMenu expects a menu to be open already.
        /// </summary>
        public static void ActivateGameMenu(string menuId) => Campaign.Current.GameMenuManager.SwitchToMenu(menuId);
    }

    public class GameMenuOption
    {
        public enum LeaveType
        {
            Default,
            Mission,
            Submenu,
            BribeAndEscape,
            Escape,
            Craft,
            ForceToGiveGoods,
            ForceToGiveTroops,
            Bribe,
            LeaveTroopsAndFlee,
            OrderTroopsToAttack,
            Raid,
            HostileAction,
            Recruit,
            Trade,
            Wait,
            Leave,
            Continue,
            Manage,
            TroopSelection,
            WaitQuest,
            Surrender,
            Conversation,
            DefendAction,
            Devastate,
            Pillage,
            ShowMercy,
            Leaderboard,
            OpenStash,
            ManageGarrison,
            StagePrisonBreak,
            ManagePrisoners,
            Ransom,
            PracticeFight,
            BesiegeTown,
            SneakIn,
            LeadAssault,
            DonateTroops,
            DonatePrisoners,
            SiegeAmbush,
            Warefare,
            TakeHostage
        }

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public string IdString { get; }

        public TextObject Text { get; }

        public OnConditionDelegate OnCondition { get; }

        public OnConsequenceDelegate OnConsequence { get; }

        public bool IsLeave { get; }

        public bool IsRepeatable { get; }

        public GameMenuOption(string idString, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence, bool isLeave, bool isRepeatable)
        {
            IdString = idString;
            Text = new TextObject(text);
            OnCondition = condition;
            OnConsequence = consequence;
            IsLeave = isLeave;
            IsRepeatable = isRepeatable;
        }
    }

    /// <summary>What a menu's init, condition and consequence callbacks are given.</summary>
    public class MenuCallbackArgs
    {
        public MenuContext MenuContext { get; }

        public GameMenuOption.LeaveType optionLeaveType;

        public bool IsEnabled = true;

        public TextObject Tooltip;

        public TextObject MenuTitle;

        public MenuCallbackArgs(MenuContext menuContext)
        {
            MenuContext = menuContext;
        }
    }

    public class MenuContext
    {
        public GameMenu GameMenu { get; }

        public MenuContext(GameMenu gameMenu)
        {
            GameMenu = gameMenu;
        }

        /// <summary>
        /// The player picks up to the most men of the full roster, shown as a multi-selection inquiry
        /// with an element for each man (greyed out when his troop's status may not change); the men
        /// picked go to onDone as a new roster. The answer names the whole selection, so the initial
        /// selections are not kept.
        /// </summary>
        public void OpenTroopSelection(TroopRoster fullRoster, TroopRoster initialSelections, Func<CharacterObject, bool> canChangeStatusOfTroop,
            Action<TroopRoster> onDone, int maxSelectableTroopCount)
        {
            // The game opens its own troop selection screen here, but this stub builds one inquiry
            // element per man, so a roster of 12 men of one troop gives 12 elements.
            List<InquiryElement> elements = new List<InquiryElement>();
            foreach (TroopRosterElement element in fullRoster.GetTroopRoster())
            {
                for (int i = 0; i < element.Number; i++)
                {
                    elements.Add(new InquiryElement(element.Character, element.Character.Name.ToString(), null, canChangeStatusOfTroop(element.Character), null));
                }
            }
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData("", "", elements, true, maxSelectableTroopCount, "", "", chosen =>
            {
                TroopRoster selected = TroopRoster.CreateDummyTroopRoster();
                foreach (InquiryElement element in chosen)
                {
                    selected.AddToCounts((CharacterObject)element.Identifier, 1);
                }
                onDone(selected);
            }, null));
        }
    }
}
