using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.GUI;
using StoryMode;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Host
{
    /// <summary>Starts the module as the game does, then lets a player act through typed commands.</summary>
    public static class Program
    {
        private const string Help = @"commands:
  menu                      show the current menu and its options
  choose OPTION_ID          pick a menu option
  enter SETTLEMENT_ID       enter a town, castle or village; settlements lists them
  settlements | heroes      list the world's settlements or heroes
  talk HERO_ID              talk to a hero; say N picks a line; lines shows them
  inquiry                   show the open inquiry
  yes | no                  answer a yes/no inquiry (no also closes the others)
  text WORDS                type into a text inquiry and confirm
  select N [N...]           pick elements of a multi-selection inquiry and confirm
  hours N | days N | weeks N   let time pass
  key KEY [KEY...]          press and release keys together (e.g. key LeftControl U, key Escape)
  tick [N]                  run N application frames (default 1)
  screen                    show the open screen
  option NAME VALUE         set an option of the open config screen (on/off or a number)
  click COMMAND             press a button of the open screen (e.g. click ExecuteDone)
  war FACTION_ID            the player's faction declares war on a kingdom or clan
  tutorial                  finish the story's tutorial
  quests                    show the quests in progress and their journal
  save | load               save the game, load the last save
  gold | party | messages   show the player's gold, party or the messages so far
  quit";

        public static void Main()
        {
            Module module = Module.Load();
            module.StartNewCampaign();
            Console.WriteLine("New campaign started. Type help for the commands.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                try
                {
                    Run(module, words);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        private static void Run(Module module, string[] words)
        {
            string argument = string.Join(" ", words.Skip(1));
            GameMenuManager menus = Campaign.Current.GameMenuManager;
            ConversationManager conversation = Campaign.Current.ConversationManager;
            switch (words[0])
            {
                case "help":
                    Console.WriteLine(Help);
                    break;
                case "menu":
                    ShowMenu(menus);
                    break;
                case "choose":
                    menus.ChooseOption(argument);
                    AfterAction(menus, conversation);
                    break;
                case "enter":
                    PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>(argument)
                        ?? throw new ArgumentException("no settlement " + argument));
                    ShowMenu(menus);
                    break;
                case "settlements":
                    foreach (Settlement settlement in MBObjectManager.Instance.GetObjectTypeList<Settlement>())
                    {
                        Console.WriteLine($"  {settlement.StringId}: {settlement.Name} ({SettlementMenus.MenuOf(settlement)}, owner {settlement.OwnerClan?.Name})");
                    }
                    break;
                case "heroes":
                    foreach (Hero hero in MBObjectManager.Instance.GetObjectTypeList<Hero>())
                    {
                        Console.WriteLine($"  {hero.StringId}: {hero.Name} ({hero.Clan?.Name})");
                    }
                    break;
                case "talk":
                    Hero partner = MBObjectManager.Instance.GetObject<Hero>(argument) ?? throw new ArgumentException("no hero " + argument);
                    conversation.StartConversation(partner.CharacterObject);
                    ShowLines(conversation);
                    break;
                case "lines":
                    ShowLines(conversation);
                    break;
                case "say":
                    conversation.ChooseOption(conversation.GetPlayerOptions()[int.Parse(argument)]);
                    AfterAction(menus, conversation);
                    break;
                case "inquiry":
                    ShowInquiry();
                    break;
                case "yes":
                    InformationManager.AnswerInquiry(true);
                    AfterAction(menus, conversation);
                    break;
                case "no":
                    InformationManager.CancelInquiry();
                    AfterAction(menus, conversation);
                    break;
                case "text":
                    if (!InformationManager.AnswerTextInquiry(argument))
                    {
                        Console.WriteLine("The inquiry does not accept that text.");
                    }
                    AfterAction(menus, conversation);
                    break;
                case "select":
                    InformationManager.AnswerMultiSelectionInquiry(words.Skip(1).Select(int.Parse));
                    AfterAction(menus, conversation);
                    break;
                case "hours":
                    module.PassHours(int.Parse(argument));
                    AfterAction(menus, conversation);
                    break;
                case "days":
                    module.PassHours(int.Parse(argument) * 24);
                    AfterAction(menus, conversation);
                    break;
                case "weeks":
                    module.PassHours(int.Parse(argument) * 24 * 7);
                    AfterAction(menus, conversation);
                    break;
                case "key":
                    InputKey[] keys = words.Skip(1).Select(k => (InputKey)Enum.Parse(typeof(InputKey), k, true)).ToArray();
                    foreach (InputKey key in keys)
                    {
                        Input.PressKey(key);
                    }
                    module.Tick();
                    foreach (InputKey key in keys)
                    {
                        Input.ReleaseKey(key);
                    }
                    module.Tick();
                    ShowScreen();
                    break;
                case "tick":
                    for (int i = 0; i < (words.Length > 1 ? int.Parse(words[1]) : 1); i++)
                    {
                        module.Tick();
                    }
                    ShowScreen();
                    break;
                case "screen":
                    ShowScreen();
                    break;
                case "option":
                    string value = words[words.Length - 1];
                    string name = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                    ConfigMenuVM config = (ConfigMenuVM)ScreenDataSource();
                    ConfigOptionsMenuItemVM item = new[] { config.LogicalOptions, config.MeleeOptions, config.RangeOptions, config.ArmorOptions }
                        .SelectMany(c => c.Options).FirstOrDefault(o => o.Name.Contains(name)) ?? throw new ArgumentException("no option " + name);
                    if (item is ToggleOptionDataVM toggle)
                    {
                        toggle.OptionValueAsBoolean = value == "on" || value == "1" || value == "true";
                    }
                    else
                    {
                        ((NumbericOptionDataVM)item).OptionValue = float.Parse(value);
                    }
                    Console.WriteLine($"{item.Name}: {value}");
                    break;
                case "click":
                    ScreenDataSource().ExecuteCommand(argument);
                    module.Tick();
                    ShowScreen();
                    break;
                case "war":
                    IFaction enemy = (IFaction)MBObjectManager.Instance.GetObject<Kingdom>(argument) ?? MBObjectManager.Instance.GetObject<Clan>(argument)
                        ?? throw new ArgumentException("no faction " + argument);
                    DeclareWarAction.Apply(Clan.PlayerClan.MapFaction, enemy);
                    Console.WriteLine($"{Clan.PlayerClan.MapFaction.Name} is at war with {enemy.Name}.");
                    break;
                case "tutorial":
                    StoryModeEvents.OnStoryModeTutorialEndedEvent.Invoke();
                    Console.WriteLine("The tutorial is over.");
                    break;
                case "quests":
                    foreach (QuestBase quest in Campaign.Current.QuestManager.Quests)
                    {
                        Console.WriteLine($"  {quest.StringId}: {quest.Title}");
                        foreach (JournalLog log in quest.JournalEntries)
                        {
                            Console.WriteLine("    " + log.LogText);
                        }
                    }
                    break;
                case "save":
                    module.SaveGame();
                    Console.WriteLine("Saved.");
                    break;
                case "load":
                    module.LoadGame();
                    Console.WriteLine("Loaded.");
                    break;
                case "gold":
                    Console.WriteLine($"Gold: {Hero.MainHero.Gold}");
                    break;
                case "party":
                    ShowParty();
                    break;
                case "messages":
                    foreach (InformationMessage message in InformationManager.Messages)
                    {
                        Console.WriteLine("  " + message.Information);
                    }
                    break;
                default:
                    Console.WriteLine("Unknown command. Type help.");
                    break;
            }
        }

        /// <summary>What the player sees after an action: an open inquiry, the conversation, or the menu.</summary>
        private static void AfterAction(GameMenuManager menus, ConversationManager conversation)
        {
            if (InformationManager.OpenInquiry != null)
            {
                ShowInquiry();
            }
            else if (conversation.IsConversationInProgress)
            {
                ShowLines(conversation);
            }
            else
            {
                ShowMenu(menus);
            }
        }

        private static void ShowMenu(GameMenuManager menus)
        {
            GameMenu menu = menus.CurrentMenu;
            if (menu == null)
            {
                Console.WriteLine("You are on the campaign map.");
                return;
            }
            Console.WriteLine($"[{menu.StringId}] {menu.MenuTitle}");
            if (menu.IsWaitMenu)
            {
                Console.WriteLine($"  progress: {menu.Progress:P0}");
            }
            foreach (KeyValuePair<GameMenuOption, MenuCallbackArgs> option in menus.GetShownOptions())
            {
                string disabled = option.Value.IsEnabled ? "" : " (disabled" + (option.Value.Tooltip != null ? ": " + option.Value.Tooltip : "") + ")";
                Console.WriteLine($"  {option.Key.IdString}: {option.Key.Text}{disabled}");
            }
        }

        private static void ShowLines(ConversationManager conversation)
        {
            if (!conversation.IsConversationInProgress)
            {
                Console.WriteLine("The conversation is over.");
                return;
            }
            List<ConversationSentence> options = conversation.GetPlayerOptions();
            for (int i = 0; i < options.Count; i++)
            {
                Console.WriteLine($"  say {i}: {options[i].Text}");
            }
        }

        private static void ShowInquiry()
        {
            switch (InformationManager.OpenInquiry)
            {
                case InquiryData data:
                    Console.WriteLine($"[inquiry] {data.TitleText}: {data.Text}");
                    Console.WriteLine($"  yes: {data.AffirmativeText}" + (data.IsNegativeOptionShown ? $"  no: {data.NegativeText}" : ""));
                    break;
                case TextInquiryData text:
                    Console.WriteLine($"[text inquiry] {text.TitleText}: {text.Text} (text WORDS to answer)");
                    break;
                case MultiSelectionInquiryData selection:
                    Console.WriteLine($"[selection] {selection.TitleText} (choose up to {selection.MaxSelectableOptionCount})");
                    for (int i = 0; i < selection.InquiryElements.Count; i++)
                    {
                        Console.WriteLine($"  {i}: {selection.InquiryElements[i].Title}");
                    }
                    break;
                default:
                    Console.WriteLine("No inquiry is open.");
                    break;
            }
        }

        private static void ShowScreen()
        {
            ScreenBase screen = ScreenManager.TopScreen;
            Console.WriteLine(screen == null ? "No screen is open." : "Open screen: " + screen.GetType().Name);
        }

        private static ViewModel ScreenDataSource()
        {
            return ScreenManager.TopScreen?.Layers.OfType<GauntletLayer>().SelectMany(l => l.Movies).FirstOrDefault()?.DataSource
                ?? throw new InvalidOperationException("No screen is open.");
        }

        private static void ShowParty()
        {
            foreach (TroopRosterElement element in MobileParty.MainParty.MemberRoster.GetTroopRoster())
            {
                Console.WriteLine($"  {element.Character.Name} ({element.Character.StringId}): {element.Number}, wounded {element.WoundedNumber}");
            }
        }
    }
}
