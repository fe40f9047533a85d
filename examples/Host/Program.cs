using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.ViewModelCollection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;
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
  own SETTLEMENT_ID         the player's clan takes the settlement (as after a siege)
  talk HERO_ID              talk to a hero; say N picks a line; lines shows them
  inquiry                   show the open inquiry
  yes | no                  answer a yes/no inquiry (no also closes the others)
  text WORDS                type into a text inquiry and confirm
  select N [N...]           pick elements of a multi-selection inquiry and confirm
  battle PARTY_ID           attack a party: the battle opens with an agent for each healthy man
  strike A B                in the battle, agent number A strikes agent number B down
  leave                     leave the battle from its scoreboard (the enemy wins while any of them stands)
  hours N | days N | weeks N   let time pass
  key KEY [KEY...]          press and release keys together (e.g. key LeftControl U, key Escape)
  tick [N]                  run N application frames (default 1)
  screen                    show the open screen (the party or inventory screen's two sides)
  move ID N left|right      on the party or inventory screen, move N troops or items to that side
  equip ITEM_ID SLOT        on the inventory screen, put an item on the shown character (e.g. Weapon0, Body)
  done                      press Done on the party or inventory screen
  save | load               save the game, load the last save
  gold | party | messages   show the player's gold, party or the messages so far
  prisoners [PARTY_ID]      show the prisoners of a party (the player's if none is given)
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
                case "own":
                    Settlement owned = MBObjectManager.Instance.GetObject<Settlement>(argument) ?? throw new ArgumentException("no settlement " + argument);
                    owned.OwnerClan?.Settlements.Remove(owned);
                    owned.OwnerClan = Clan.PlayerClan;
                    Clan.PlayerClan.Settlements.Add(owned);
                    Console.WriteLine($"{owned.Name} now belongs to {Clan.PlayerClan.Name}.");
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
                case "battle":
                    PlayerEncounter.StartBattle((MBObjectManager.Instance.GetObject<MobileParty>(argument) ?? throw new ArgumentException("no party " + argument)).Party);
                    ShowAgents();
                    break;
                case "strike":
                    Agent striker = Mission.Current.Agents[int.Parse(words[1])];
                    Mission.Current.MeleeHit(striker, Mission.Current.Agents[int.Parse(words[2])], striker.Equipment[EquipmentIndex.Weapon0], 1000);
                    ShowAgents();
                    break;
                case "leave":
                    ((SPScoreboardVM)Mission.Current.GetMissionBehaviour<BattleObserverMissionLogic>().BattleObserver).OnExitBattle();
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
                case "move":
                    bool toLeft = words[3] == "left";
                    bool moved = Game.Current.GameStateManager.ActiveState is PartyState party
                        ? party.PartyScreenLogic.MoveTroop(CharacterObject.Find(words[1]), int.Parse(words[2]), PartyScreenLogic.TroopType.Member,
                            toLeft ? PartyScreenLogic.PartyRosterSide.Right : PartyScreenLogic.PartyRosterSide.Left)
                        : ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic.TransferItem(
                            MBObjectManager.Instance.GetObject<ItemObject>(words[1]), int.Parse(words[2]), toLeft);
                    Console.WriteLine(moved ? "Moved." : "That cannot be moved.");
                    ShowScreen();
                    break;
                case "equip":
                    Console.WriteLine(((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic.EquipItem(
                        MBObjectManager.Instance.GetObject<ItemObject>(words[1]), (EquipmentIndex)Enum.Parse(typeof(EquipmentIndex), words[2], true))
                        ? "Equipped." : "That cannot be equipped there.");
                    ShowScreen();
                    break;
                case "done":
                    if (Game.Current.GameStateManager.ActiveState is PartyState partyScreen)
                    {
                        partyScreen.PartyScreenLogic.DoneLogic();
                    }
                    else
                    {
                        ((InventoryState)Game.Current.GameStateManager.ActiveState).InventoryLogic.DoneLogic();
                    }
                    AfterAction(menus, conversation);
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
                case "prisoners":
                    ShowTroops("prisoners", (words.Length > 1 ? MBObjectManager.Instance.GetObject<MobileParty>(argument) ?? throw new ArgumentException("no party " + argument) : MobileParty.MainParty).PrisonRoster);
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
            switch (Game.Current.GameStateManager.ActiveState)
            {
                case PartyState party:
                    Console.WriteLine($"[party screen] {party.PartyScreenLogic.Header}: left {party.PartyScreenLogic.LeftPartyName}, right your party");
                    ShowTroops("left", party.PartyScreenLogic.LeftMemberRoster);
                    ShowTroops("right", party.PartyScreenLogic.RightMemberRoster);
                    return;
                case InventoryState inventory:
                    InventoryLogic logic = inventory.InventoryLogic;
                    Console.WriteLine($"[inventory screen] {logic.LeftRankName}: left and right items, your gold {Hero.MainHero.Gold}");
                    foreach ((string side, ItemRoster items) in new[] { ("left", logic.LeftItemRoster), ("right", logic.RightItemRoster) })
                    {
                        Console.WriteLine($"  {side}: " + string.Join(", ", items.Where(e => e.Amount > 0).Select(e => $"{e.EquipmentElement.Item.StringId} x{e.Amount} ({logic.GetItemPrice(e.EquipmentElement.Item, false)})")));
                    }
                    Equipment worn = logic.InitialCharacterOfRightRoster?.HeroObject?.BattleEquipment;
                    if (worn != null)
                    {
                        Console.WriteLine($"  {logic.InitialCharacterOfRightRoster.Name} wears: " + string.Join(", ", Enumerable.Range(0, (int)EquipmentIndex.NumEquipmentSetSlots)
                            .Where(i => !worn[(EquipmentIndex)i].IsEmpty).Select(i => $"{(EquipmentIndex)i} {worn[(EquipmentIndex)i].Item.StringId}")));
                    }
                    return;
            }
            ScreenBase screen = ScreenManager.TopScreen;
            Console.WriteLine(screen == null ? "No screen is open." : "Open screen: " + screen.GetType().Name);
        }

        private static void ShowAgents()
        {
            SPScoreboardVM scoreboard = (SPScoreboardVM)Mission.Current.GetMissionBehaviour<BattleObserverMissionLogic>().BattleObserver;
            for (int i = 0; i < Mission.Current.Agents.Count; i++)
            {
                Agent agent = Mission.Current.Agents[i];
                Console.WriteLine($"  {i}: {agent.Name} ({agent.Character.StringId}, {(agent.Team.IsPlayerTeam ? "yours" : "enemy")})");
            }
            foreach (SPScoreboardUnitVM unit in scoreboard.Attackers.Parties.Concat(scoreboard.Defenders.Parties).SelectMany(p => p.Members).Where(u => u.Score.Kill + u.Score.Dead > 0))
            {
                Console.WriteLine($"  score {unit.Character.StringId}: {unit.Score.Kill} kills, {unit.Score.Dead} dead");
            }
        }

        private static void ShowTroops(string side, TroopRoster roster)
        {
            Console.WriteLine($"  {side}: " + string.Join(", ", roster.GetTroopRoster().Select(e => $"{e.Character.StringId} x{e.Number} (tier {e.Character.Tier})")));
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
