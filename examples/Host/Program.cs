using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection;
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
  encounter PARTY_ID        meet a party on the map (then choose attack or leave)
  equip ITEM_ID             put an item of the party's into the player's first free weapon slot
  agents                    in a mission: the scoreboard and the agents, by number
  strike N DAMAGE [BY]      agent BY (default: yours) hits agent N in melee for DAMAGE
  shoot N DAMAGE [ITEM_ID]  your agent shoots or throws its ranged weapon (or ITEM_ID) at agent N
  leave                     leave the mission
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
                case "encounter":
                    MobileParty other = MBObjectManager.Instance.GetObject<MobileParty>(argument) ?? throw new ArgumentException("no party " + argument);
                    EncounterManager.StartPartyEncounter(PartyBase.MainParty, other.Party);
                    ShowMenu(menus);
                    break;
                case "equip":
                    Equip(MBObjectManager.Instance.GetObject<ItemObject>(argument) ?? throw new ArgumentException("no item " + argument));
                    break;
                case "agents":
                    ShowAgents();
                    break;
                case "strike":
                    Mission mission = Mission.Current ?? throw new InvalidOperationException("no mission");
                    Agent attacker = words.Length > 3 ? AgentAt(words[3]) : Agent.Main ?? throw new InvalidOperationException("you have no agent");
                    EquipmentIndex wielded = attacker.GetWieldedItemIndex(Agent.HandIndex.MainHand);
                    mission.MeleeHit(attacker, AgentAt(words[1]), wielded == EquipmentIndex.None ? MissionWeapon.Invalid : attacker.Equipment[wielded], int.Parse(words[2]));
                    module.Tick();
                    AfterMissionAction(menus, conversation);
                    break;
                case "shoot":
                    Shoot(AgentAt(words[1]), int.Parse(words[2]), words.Length > 3 ? words[3] : null);
                    module.Tick();
                    AfterMissionAction(menus, conversation);
                    break;
                case "leave":
                    if ((Mission.Current ?? throw new InvalidOperationException("no mission")).EndMissionRequest())
                    {
                        Console.WriteLine("You left the mission.");
                        AfterAction(menus, conversation);
                    }
                    else
                    {
                        Console.WriteLine("You cannot leave yet.");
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

        /// <summary>What the player sees after an action: an open inquiry, the conversation, the mission, or the menu.</summary>
        private static void AfterAction(GameMenuManager menus, ConversationManager conversation)
        {
            if (Mission.Current != null && InformationManager.OpenInquiry == null)
            {
                Console.WriteLine($"[mission] {((MissionState)Game.Current.GameStateManager.ActiveState).MissionName}: agents lists the fighters.");
            }
            else if (InformationManager.OpenInquiry != null)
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

        /// <summary>After a blow: an inquiry that opened, else the mission's end (the menu) if it ended.</summary>
        private static void AfterMissionAction(GameMenuManager menus, ConversationManager conversation)
        {
            if (InformationManager.OpenInquiry != null || Mission.Current == null)
            {
                AfterAction(menus, conversation);
            }
        }

        private static Agent AgentAt(string number)
        {
            Mission mission = Mission.Current ?? throw new InvalidOperationException("no mission");
            int index = int.Parse(number);
            return mission.Agents.FirstOrDefault(a => a.Index == index) ?? throw new ArgumentException("no agent " + number);
        }

        private static void ShowAgents()
        {
            Mission mission = Mission.Current ?? throw new InvalidOperationException("no mission");
            if (mission.GetMissionBehaviour<BattleObserverMissionLogic>()?.BattleObserver is ScoreboardVM scoreboard)
            {
                Console.WriteLine($"Scoreboard: your side {mission.PlayerTeam?.ActiveAgents.Count ?? 0}, the enemy {mission.PlayerEnemyTeam?.ActiveAgents.Count ?? 0}"
                    + (scoreboard.IsMainCharacterDead ? "; you are down" : ""));
            }
            foreach (Agent agent in mission.Agents)
            {
                string side = agent.Team == null ? "" : agent.Team == mission.PlayerTeam ? "your team" : agent.Team.IsEnemyOf(mission.PlayerTeam) ? "enemy" : "ally";
                string leader = agent.Team?.Leader == agent ? ", leader" : "";
                string you = agent == Agent.Main ? " (you)" : "";
                Console.WriteLine($"  {agent.Index}: {agent.Name}{you} ({agent.Character?.StringId}) {side}{leader}, health {agent.Health}/{agent.HealthLimit}, morale {agent.GetMorale()}");
            }
        }

        /// <summary>Your agent looses its ranged or thrown weapon (or the given item it carries) at the target.</summary>
        private static void Shoot(Agent target, int damage, string itemId)
        {
            Agent shooter = Agent.Main ?? throw new InvalidOperationException("you have no agent");
            for (EquipmentIndex slot = EquipmentIndex.WeaponItemBeginSlot; slot < EquipmentIndex.NumAllWeaponSlots; slot++)
            {
                MissionWeapon weapon = shooter.Equipment[slot];
                if (weapon.Item != null && (itemId == null ? weapon.CurrentUsageItem?.IsRangedWeapon == true : weapon.Item.StringId == itemId))
                {
                    Mission.Current.MissileHit(Mission.Current.ShootMissile(shooter, weapon), target, damage);
                    return;
                }
            }
            throw new InvalidOperationException("you carry no " + (itemId ?? "ranged weapon"));
        }

        /// <summary>Takes one of the item from the party's goods into the player's first free weapon slot.</summary>
        private static void Equip(ItemObject item)
        {
            Equipment equipment = Hero.MainHero.BattleEquipment;
            EquipmentIndex slot = Enumerable.Range((int)EquipmentIndex.WeaponItemBeginSlot, (int)EquipmentIndex.NumAllWeaponSlots)
                .Select(i => (EquipmentIndex)i).FirstOrDefault(i => equipment[i].IsEmpty);
            if (MobileParty.MainParty.ItemRoster.GetItemNumber(item) <= 0 || !equipment[slot].IsEmpty)
            {
                Console.WriteLine("You have no " + item.StringId + " or no free weapon slot.");
                return;
            }
            MobileParty.MainParty.ItemRoster.AddToCounts(item, -1);
            equipment[slot] = new EquipmentElement(item);
            Console.WriteLine($"Equipped {item.Name} in {slot}.");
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

        private static void ShowParty()
        {
            foreach (TroopRosterElement element in MobileParty.MainParty.MemberRoster.GetTroopRoster())
            {
                Console.WriteLine($"  {element.Character.Name} ({element.Character.StringId}): {element.Number}, wounded {element.WoundedNumber}");
            }
        }
    }
}
