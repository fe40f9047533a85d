/*
 * Runs a text-driven session of the campaign. Main loads the module, starts a new campaign, then
 * reads console lines and hands each split command to Run, whose switch acts on the live game
 * through its managers, actions and object registry. Most commands that change the game end by
 * calling AfterAction, which picks what to print next by priority: a running mission, an open
 * inquiry, an open inventory, a conversation, or the current menu. Screen commands work on the top
 * screen's Gauntlet data source, which ShowValues and SetScreenValue read and write by reflection.
 * Every command relies on Campaign.Current, so nothing works until the campaign has started.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Module = TaleWorlds.MountAndBlade.Module;
using SandBox.ViewModelCollection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Election;
using ArmsDealer.GUI;
using StoryMode;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;
using TaleWorlds.MountAndBlade.ViewModelCollection;
using TaleWorlds.ObjectSystem;

namespace Host
{
    /// <summary>Starts the module as the game does, then lets a player act through typed commands.</summary>
    public static class Program
    {
        /// <summary>
        /// The help command prints this text unchanged. The words in its left column are the words
        /// the switch in Run matches, and the bracketed arguments are optional there as well.
        /// </summary>
        private const string Help = @"commands:
  menu                      show the current menu and its options
  choose OPTION_ID          pick a menu option
  enter SETTLEMENT_ID       enter a town, castle or village; settlements lists them
  settlements | heroes      list the world's settlements (a hideout: free, or infested by its owner) or heroes
  parties | attack PARTY_ID list the parties on the map; attack one (the side with more fit men wins)
  own SETTLEMENT_ID         the player's clan takes the settlement (as after a siege)
  talk HERO_ID              talk to a hero; say N picks a line; lines shows them
  inquiry                   show the open inquiry
  yes | no                  answer a yes/no inquiry (no also closes the others)
  text WORDS                type into a text inquiry and confirm
  select N [N...]           pick elements of a multi-selection inquiry and confirm
  hours N | days N | weeks N   let time pass
  key KEY [KEY...]          press and release keys together (e.g. key LeftControl U, key Escape)
  tick [N]                  run N application frames (default 1)
  screen                    show the open screen (the party or inventory screen's two sides, or its movie's values)
  edit PATH VALUE           change a value on the open screen (e.g. edit MeleeOptions.Options[0].OptionValue 90)
  click COMMAND             click a button of the open screen (e.g. click ExecuteDone, click ExecuteCancel)
  inventory                 show the open inventory screen: the left and the right roster
  move left|right ID [N]    move N (default 1) troops or items to that side of the party or inventory screen
  equip ITEM_ID [SLOT]      put an item on the inventory screen's character in SLOT (e.g. Weapon0, Body); with no
                            inventory screen, put an item of the party's into the player's first free weapon slot
  done                      press Done on the party or inventory screen
  encounter PARTY_ID        meet a party on the map (then choose attack or leave)
  agents                    in a mission: the scoreboard and the agents, by number
  strike N DAMAGE [BY]      agent BY (default: yours) hits agent N in melee for DAMAGE
  shoot N DAMAGE [ITEM_ID]  your agent shoots or throws its ranged weapon (or ITEM_ID) at agent N
  leave                     leave the mission (a battle: from its scoreboard)
  war FACTION_ID            the player's faction declares war on a kingdom or clan
  tutorial                  finish the story's tutorial
  quests                    show the quests in progress and their journal
  save | load               save the game, load the last save
  gold | party | messages   show the player's gold, party (troops, prisoners, items) or the messages so far
  kingdom NAME              your clan founds a kingdom (id player_kingdom) and rules it
  fief SETTLEMENT_ID        the settlement and its villages become your clan's
  set gold|influence|renown|tier N         set what you have earned
  set skill|attribute|trait NAME N         set one of your skills, attributes or traits
  set relation HERO_ID [OTHER_HERO_ID] N   set a hero's relation with you (or with another hero)
  join HERO_ID KINGDOM_ID   the hero's clan leaves its kingdom and joins another
  expel HERO_ID             your kingdom votes the hero's clan out
  siege SETTLEMENT_ID HERO_ID | raid VILLAGE_ID HERO_ID   the hero's party attacks
  explain                   your party's speed and morale and your clan's daily influence, with the reasons
  prisoners [PARTY_ID]      show the prisoners of a party (the player's if none is given)
  quit";

        /// <summary>
        /// The whole session runs on this one thread. Each command finishes, including any frames
        /// it ticks, before the next line is read.
        /// </summary>
        public static void Main()
        {
            // Load comes before StartNewCampaign, and both run before the loop, because Run reads
            // Campaign.Current and its managers for every command.
            Module module = Module.Load();
            module.StartNewCampaign();
            Console.WriteLine("New campaign started. Type help for the commands.");
            string line;
            // ReadLine returns null at the end of input, so piping in a file of commands ends the
            // session after its last line, just as quit does.
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting on spaces with RemoveEmptyEntries drops runs of blanks, so "choose
                // town_leave" gives two words. A tab is not a separator and stays inside a word.
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                // quit is handled here rather than in Run, because only here can it break out of
                // the read loop.
                if (words[0] == "quit")
                {
                    break;
                }
                // Any exception from a command, such as a failed int.Parse, an unknown id or an
                // index out of range, is printed as one error line, and the loop goes on to the
                // next command. The game keeps whatever changes the command made before it failed.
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

        /// <summary>
        /// Dispatches one command, words[0], against the running campaign. The remaining words are
        /// either read one by one by position or joined into argument.
        /// </summary>
        private static void Run(Module module, string[] words)
        {
            // The rest of the line is rejoined with single spaces, so "kingdom Iron  Crown"
            // arrives as "Iron Crown". It is empty when only the command was typed.
            string argument = string.Join(" ", words.Skip(1));
            // These managers are read before the switch for every command, help included, so all
            // cases share them. They are fetched anew on each call rather than cached, so they
            // always come from the current campaign.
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
                    // The option id is the one ShowMenu prints before the colon. AfterAction then
                    // shows where the option led.
                    menus.ChooseOption(argument);
                    AfterAction(menus, conversation);
                    break;
                case "enter":
                    // An unknown id makes GetObject return null, and the ?? turns that into an
                    // ArgumentException that Main prints as an error.
                    PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>(argument)
                        ?? throw new ArgumentException("no settlement " + argument));
                    ShowMenu(menus);
                    break;
                case "settlements":
                    foreach (Settlement settlement in MBObjectManager.Instance.GetObjectTypeList<Settlement>())
                    {
                        // Each line gives the id, the name, the menu from SettlementMenus.MenuOf
                        // and the owner clan, which is empty when there is none. Only hideouts get
                        // the infested or free note.
                        Console.WriteLine($"  {settlement.StringId}: {settlement.Name} ({SettlementMenus.MenuOf(settlement)}, owner {settlement.OwnerClan?.Name}{(settlement.IsHideout ? settlement.Hideout.IsInfested ? ", infested" : ", free" : "")})");
                    }
                    break;
                case "own":
                    Settlement owned = MBObjectManager.Instance.GetObject<Settlement>(argument) ?? throw new ArgumentException("no settlement " + argument);
                    // The settlement is taken off the old owner's list before OwnerClan is
                    // overwritten, since afterwards the old clan can no longer be reached through
                    // it. The player's list gets it last, so both clans' Settlements lists agree
                    // with OwnerClan.
                    owned.OwnerClan?.Settlements.Remove(owned);
                    owned.OwnerClan = Clan.PlayerClan;
                    Clan.PlayerClan.Settlements.Add(owned);
                    Console.WriteLine($"{owned.Name} now belongs to {Clan.PlayerClan.Name}.");
                    break;
                case "heroes":
                    foreach (Hero hero in MBObjectManager.Instance.GetObjectTypeList<Hero>())
                    {
                        // A hero without a clan prints an empty clan. The kingdom is added only
                        // when the clan belongs to one, and the settlement only when the hero is
                        // in one.
                        Console.WriteLine($"  {hero.StringId}: {hero.Name} ({hero.Clan?.Name}{(hero.Clan?.Kingdom != null ? ", " + hero.Clan.Kingdom.Name : "")})" + (hero.CurrentSettlement != null ? $" in {hero.CurrentSettlement.Name}" : ""));
                    }
                    break;
                case "parties":
                    // The player's own party is left out of the list.
                    foreach (MobileParty party in MobileParty.All.Where(p => !p.IsMainParty))
                    {
                        Console.WriteLine($"  {party.StringId}: {party.Name} ({party.MemberRoster.TotalManCount} men)");
                    }
                    break;
                case "attack":
                    MobileParty enemy = MBObjectManager.Instance.GetObject<MobileParty>(argument) ?? throw new ArgumentException("no party " + argument);
                    // The message treats the attacker side as the player's. A WinningSide of
                    // Attacker prints a win, and any other value prints a loss.
                    MapEvent battle = new MapEvent(PartyBase.MainParty, enemy.Party);
                    battle.AutoResolve();
                    Console.WriteLine(battle.WinningSide == BattleSideEnum.Attacker ? "You won the battle." : "You lost the battle.");
                    AfterAction(menus, conversation);
                    break;
                case "talk":
                    Hero partner = MBObjectManager.Instance.GetObject<Hero>(argument) ?? throw new ArgumentException("no hero " + argument);
                    // The conversation starts with the hero's CharacterObject. The player's lines
                    // are printed at once, with the numbers that say expects.
                    conversation.StartConversation(partner.CharacterObject);
                    ShowLines(conversation);
                    break;
                case "lines":
                    ShowLines(conversation);
                    break;
                case "say":
                    // N indexes GetPlayerOptions in the same order ShowLines numbers them, so "say
                    // 0" picks the first listed line. A number past the end throws and is reported
                    // as an error.
                    conversation.ChooseOption(conversation.GetPlayerOptions()[int.Parse(argument)]);
                    AfterAction(menus, conversation);
                    break;
                case "inquiry":
                    ShowInquiry();
                    break;
                case "yes":
                    // Answers the open inquiry affirmatively. AfterAction then shows whatever the
                    // answer opened.
                    InformationManager.AnswerInquiry(true);
                    AfterAction(menus, conversation);
                    break;
                case "no":
                    // Uses CancelInquiry rather than a negative answer. AfterAction then shows
                    // whatever is still open.
                    InformationManager.CancelInquiry();
                    AfterAction(menus, conversation);
                    break;
                case "text":
                    // The whole rest of the line is the answer, spaces included. A refused text
                    // still falls through to AfterAction, so the player sees the inquiry again if
                    // it is still open.
                    if (!InformationManager.AnswerTextInquiry(argument))
                    {
                        Console.WriteLine("The inquiry does not accept that text.");
                    }
                    AfterAction(menus, conversation);
                    break;
                case "select":
                    // Every word after select is parsed as an element index, numbered as
                    // ShowInquiry lists them. "select 0 2" picks the first and third elements.
                    InformationManager.AnswerMultiSelectionInquiry(words.Skip(1).Select(int.Parse));
                    AfterAction(menus, conversation);
                    break;
                case "hours":
                    // Hours are whole numbers. The days and weeks cases convert to hours before
                    // the same call, so "days 3" passes 72 and "weeks 2" passes 24 × 7 × 2 = 336.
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
                    // Key names are matched to InputKey ignoring case, so "key escape" and "key
                    // Escape" are the same. An unknown name throws before any key is pressed.
                    InputKey[] keys = words.Skip(1).Select(k => (InputKey)Enum.Parse(typeof(InputKey), k, true)).ToArray();
                    // All keys go down before the first tick, so a chord such as LeftControl with
                    // U is held in the same frame. The second tick lets the game see the keys
                    // released, so none stays down for the next command.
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
                    // With no count, one frame runs. "tick 10" runs ten frames, and the screen is
                    // printed once after the last.
                    for (int i = 0; i < (words.Length > 1 ? int.Parse(words[1]) : 1); i++)
                    {
                        module.Tick();
                    }
                    ShowScreen();
                    break;
                case "screen":
                    ShowScreen();
                    break;
                case "edit":
                    // words[1] is the path and the rest of the line is the new value, so a value
                    // may contain spaces. The printed value is the one read back from the property
                    // after setting it. A frame then runs so the screen can react.
                    Console.WriteLine($"{words[1]} = {SetScreenValue(words[1], string.Join(" ", words.Skip(2)))}");
                    module.Tick();
                    break;
                case "click":
                    // The command runs on the data source of the last movie found on the top
                    // screen, the same data source that screen prints. A frame then runs before
                    // the outcome is shown.
                    TopDataSource().ExecuteCommand(words[1]);
                    module.Tick();
                    AfterScreenAction();
                    break;
                case "inventory":
                    ShowInventory();
                    break;
                case "move":
                    // The count is optional and defaults to 1. The third word is a troop id on the
                    // party screen and an item id on the inventory screen.
                    bool toLeft = words[1] == "left";
                    int count = words.Length > 3 ? int.Parse(words[3]) : 1;
                    // The party screen is checked first. The roster side handed to MoveTroop is
                    // the opposite of the typed direction, so "move left" passes
                    // PartyRosterSide.Right. Without a party screen, the item goes through the
                    // open inventory's TransferItem. With neither screen, an
                    // InvalidOperationException is reported.
                    bool moved = Game.Current.GameStateManager.ActiveState is PartyState partyState
                        ? partyState.PartyScreenLogic.MoveTroop(CharacterObject.Find(words[2]), count, PartyScreenLogic.TroopType.Member,
                            toLeft ? PartyScreenLogic.PartyRosterSide.Right : PartyScreenLogic.PartyRosterSide.Left)
                        : (OpenInventory() ?? throw new InvalidOperationException("No inventory screen is open.")).TransferItem(
                            MBObjectManager.Instance.GetObject<ItemObject>(words[2]) ?? throw new ArgumentException("no item " + words[2]), count, toLeft);
                    Console.WriteLine(moved ? "Moved." : "That cannot be moved.");
                    ShowScreen();
                    break;
                // This guarded case must stay above the plain equip case. With a slot word it
                // works on the inventory screen, while a lone item id falls through to the later
                // case and Equip, which uses the party's goods.
                case "equip" when words.Length > 2:
                    // The slot name is parsed into EquipmentIndex ignoring case, so "weapon0"
                    // works as well as "Weapon0".
                    Console.WriteLine((OpenInventory() ?? throw new InvalidOperationException("No inventory screen is open.")).EquipItem(
                        MBObjectManager.Instance.GetObject<ItemObject>(words[1]), (EquipmentIndex)Enum.Parse(typeof(EquipmentIndex), words[2], true))
                        ? "Equipped." : "That cannot be equipped there.");
                    ShowScreen();
                    break;
                case "done":
                    // Done goes to the party screen when that is the active state, and otherwise
                    // to the open inventory. AfterAction then shows where the game returned.
                    if (Game.Current.GameStateManager.ActiveState is PartyState partyScreen)
                    {
                        partyScreen.PartyScreenLogic.DoneLogic();
                    }
                    else
                    {
                        (OpenInventory() ?? throw new InvalidOperationException("No inventory screen is open.")).DoneLogic();
                    }
                    AfterAction(menus, conversation);
                    break;
                case "encounter":
                    MobileParty other = MBObjectManager.Instance.GetObject<MobileParty>(argument) ?? throw new ArgumentException("no party " + argument);
                    // This only starts the meeting. Its menu is printed so the player can choose
                    // an option such as attacking or leaving.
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
                    // The ?? binds tighter than ?:, so the throw applies only when no BY number is
                    // given and the player has no agent.
                    Agent striker = words.Length > 3 ? AgentAt(words[3]) : Agent.Main ?? throw new InvalidOperationException("you have no agent");
                    EquipmentIndex wielded = striker.GetWieldedItemIndex(Agent.HandIndex.MainHand);
                    // The striker's main-hand weapon is used, or MissionWeapon.Invalid when that
                    // hand is empty. The typed damage is passed along with it.
                    mission.MeleeHit(striker, AgentAt(words[1]), wielded == EquipmentIndex.None ? MissionWeapon.Invalid : striker.Equipment[wielded], int.Parse(words[2]));
                    // The tick lets the mission process the blow before AfterMissionAction checks
                    // whether an inquiry opened or the mission ended.
                    module.Tick();
                    AfterMissionAction(menus, conversation);
                    break;
                case "shoot":
                    // The optional fourth word names the item to use. Without it, Shoot takes the
                    // first ranged weapon it finds.
                    Shoot(AgentAt(words[1]), int.Parse(words[2]), words.Length > 3 ? words[3] : null);
                    module.Tick();
                    AfterMissionAction(menus, conversation);
                    break;
                case "leave":
                    Mission leaving = Mission.Current ?? throw new InvalidOperationException("no mission");
                    // A battle with a single-player scoreboard is left through that scoreboard.
                    // Other missions must accept EndMissionRequest. When it returns false, nothing
                    // changes and the player is told so.
                    if (leaving.GetMissionBehaviour<BattleObserverMissionLogic>()?.BattleObserver is SPScoreboardVM scoreboard)
                    {
                        scoreboard.OnExitBattle();
                        Console.WriteLine("You left the battle from its scoreboard.");
                        AfterAction(menus, conversation);
                    }
                    else if (leaving.EndMissionRequest())
                    {
                        Console.WriteLine("You left the mission.");
                        AfterAction(menus, conversation);
                    }
                    else
                    {
                        Console.WriteLine("You cannot leave yet.");
                    }
                    break;
                case "war":
                    // Kingdoms are looked up before clans, so an id that names both resolves to
                    // the kingdom. The cast gives the ?? chain the type IFaction.
                    IFaction warEnemy = (IFaction)MBObjectManager.Instance.GetObject<Kingdom>(argument) ?? MBObjectManager.Instance.GetObject<Clan>(argument)
                        ?? throw new ArgumentException("no faction " + argument);
                    // The player's side in the war is Clan.PlayerClan.MapFaction, not the clan
                    // object itself.
                    DeclareWarAction.Apply(Clan.PlayerClan.MapFaction, warEnemy);
                    Console.WriteLine($"{Clan.PlayerClan.MapFaction.Name} is at war with {warEnemy.Name}.");
                    break;
                case "tutorial":
                    // Raises the story mode's tutorial-ended event directly rather than playing
                    // the tutorial through.
                    StoryModeEvents.OnStoryModeTutorialEndedEvent.Invoke();
                    Console.WriteLine("The tutorial is over.");
                    break;
                case "quests":
                    // Prints each quest's id and title, with its journal entries indented beneath
                    // it in stored order.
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
                    // Saving and loading go through the module. Loading only prints "Loaded." and
                    // does not show a screen or menu afterwards.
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
                    // With an argument, the party is looked up by id, and a missing one is an
                    // error. Without an argument, the player's own party's prisoners are shown.
                    ShowTroops("prisoners", (words.Length > 1 ? MBObjectManager.Instance.GetObject<MobileParty>(argument) ?? throw new ArgumentException("no party " + argument) : MobileParty.MainParty).PrisonRoster);
                    break;
                case "messages":
                    foreach (InformationMessage message in InformationManager.Messages)
                    {
                        Console.WriteLine("  " + message.Information);
                    }
                    break;
                case "kingdom":
                    // The kingdom gets the fixed id player_kingdom, takes the whole argument as
                    // its name and has the player clan as ruler. It is registered so that ids like
                    // "war player_kingdom" can find it, and the clan joins it right after.
                    Kingdom kingdom = MBObjectManager.Instance.RegisterObject(new Kingdom { StringId = "player_kingdom", Name = new TextObject(argument), RulingClan = Clan.PlayerClan });
                    ChangeKingdomAction.ApplyByJoinToKingdom(Clan.PlayerClan, kingdom);
                    Console.WriteLine($"You rule {kingdom.Name} (player_kingdom).");
                    break;
                case "fief":
                    Settlement fief = MBObjectManager.Instance.GetObject<Settlement>(argument) ?? throw new ArgumentException("no settlement " + argument);
                    // The fief comes first, then the settlements of the villages bound to it. Each
                    // is moved with the same remove, reassign, add order as the own command.
                    foreach (Settlement settlement in new[] { fief }.Concat(fief.BoundVillages.Select(v => v.Settlement)))
                    {
                        settlement.OwnerClan?.Settlements.Remove(settlement);
                        settlement.OwnerClan = Clan.PlayerClan;
                        Clan.PlayerClan.Settlements.Add(settlement);
                        Console.WriteLine($"{settlement.Name} is yours.");
                    }
                    break;
                case "set":
                    Set(words);
                    break;
                case "join":
                    // The joining clan is the given hero's. The message looks the hero up again
                    // and reads the clan's new kingdom, so it reports the kingdom actually joined.
                    ChangeKingdomAction.ApplyByJoinToKingdom(HeroOf(words[1]).Clan, MBObjectManager.Instance.GetObject<Kingdom>(words[2]) ?? throw new ArgumentException("no kingdom " + words[2]));
                    Console.WriteLine($"{HeroOf(words[1]).Clan.Name} joined {HeroOf(words[1]).Clan.Kingdom.Name}.");
                    break;
                case "expel":
                    Clan expelled = HeroOf(argument).Clan;
                    // The decision is built with the player clan and the expelled clan, then
                    // concluded immediately with an outcome constructed from true.
                    new ExpelClanFromKingdomDecision(Clan.PlayerClan, expelled).Conclude(new ExpelClanFromKingdomDecision.ExpelClanDecisionOutcome(true), true);
                    Console.WriteLine($"{expelled.Name} was expelled.");
                    break;
                case "siege":
                case "raid":
                    Settlement target = MBObjectManager.Instance.GetObject<Settlement>(words[1]) ?? throw new ArgumentException("no settlement " + words[1]);
                    // The attacking party is the one the hero belongs to. The target's
                    // LastAttackerParty is set for both kinds of attack.
                    MobileParty attacker = HeroOf(words[2]).PartyBelongedTo;
                    target.LastAttackerParty = attacker;
                    if (words[0] == "siege")
                    {
                        // A siege gets a SiegeEvent from the attacker. A raid instead marks the
                        // settlement's Village as BeingRaided and creates a MapEvent between the
                        // attacker and the target's party, so raid expects a village id.
                        target.SiegeEvent = new SiegeEvent(attacker);
                    }
                    else
                    {
                        target.Village.VillageState = VillageStates.BeingRaided;
                        new MapEvent(attacker.Party, target.Party);
                    }
                    Console.WriteLine($"{attacker.LeaderHero.Name} attacks {target.Name}.");
                    break;
                case "explain":
                    // Each model writes its reasons into the explainer it is handed. BaseSpeed is
                    // the starting speed given to the speed model.
                    Explain("Speed", explainer => Campaign.Current.Models.PartySpeedCalculatingModel.CalculateFinalSpeed(MobileParty.MainParty, BaseSpeed, explainer));
                    Explain("Morale", explainer => Campaign.Current.Models.PartyMoraleModel.GetEffectivePartyMorale(MobileParty.MainParty, explainer));
                    Explain("Daily influence", explainer => Campaign.Current.Models.ClanPoliticsModel.CalculateInfluenceChange(Clan.PlayerClan, explainer));
                    Console.WriteLine($"Influence: {Clan.PlayerClan.Influence}");
                    break;
                default:
                    Console.WriteLine("Unknown command. Type help.");
                    break;
            }
        }

        /// <summary>A party's speed on the map before the speed model's changes.</summary>
        private const float BaseSpeed = 5f;

        /// <summary>
        /// Looks a hero up by id and turns a missing one into an ArgumentException that names the
        /// id.
        /// </summary>
        private static Hero HeroOf(string id) => MBObjectManager.Instance.GetObject<Hero>(id) ?? throw new ArgumentException("no hero " + id);

        /// <summary>What the player has earned in play: gold, influence, renown, clan tier, skills, attributes, traits, relations.</summary>
        private static void Set(string[] words)
        {
            // The value is always the last word, whatever the form: "set gold 500" gives 500 and
            // "set relation h1 h2 -10" gives -10.
            int value = int.Parse(words[words.Length - 1]);
            switch (words[1])
            {
                case "gold": Hero.MainHero.Gold = value; break;
                case "influence": Clan.PlayerClan.Influence = value; break;
                case "renown": Clan.PlayerClan.Renown = value; break;
                case "tier": Clan.PlayerClan.Tier = value; break;
                // The NAME is read as a public static property of DefaultSkills, or of
                // DefaultTraits for traits. GetProperty matches case exactly, and an unknown name
                // gives null, so GetValue then throws. Attributes instead parse
                // CharacterAttributesEnum ignoring case.
                case "skill": Hero.MainHero.SetSkillValue((SkillObject)typeof(DefaultSkills).GetProperty(words[2]).GetValue(null), value); break;
                case "attribute": Hero.MainHero.SetAttributeValue((CharacterAttributesEnum)Enum.Parse(typeof(CharacterAttributesEnum), words[2], true), value); break;
                case "trait": Hero.MainHero.SetTraitLevel((TraitObject)typeof(DefaultTraits).GetProperty(words[2]).GetValue(null), value); break;
                // Five words means a second hero was given, so the relation is set between
                // words[2] and words[3]. With four words it is set between that hero and the main
                // hero.
                case "relation": HeroOf(words[2]).SetPersonalRelation(words.Length > 4 ? HeroOf(words[3]) : Hero.MainHero, value); break;
                default: throw new ArgumentException("cannot set " + words[1]);
            }
            // Echoes the words after set, so the printed line repeats the command as typed.
            Console.WriteLine($"Set {string.Join(" ", words.Skip(1))}.");
        }

        private static void Explain(string title, Func<StatExplainer, float> calculate)
        {
            // A fresh explainer per call keeps one stat's reasons from mixing with another's.
            StatExplainer explainer = new StatExplainer();
            // The calculation runs while the string is built, so its lines are already in
            // explainer.Lines when the loop below reads them.
            Console.WriteLine($"{title}: {calculate(explainer)}");
            foreach (StatExplainer.ExplanationLine line in explainer.Lines)
            {
                // The format shows a sign on positive and negative numbers, with at most two
                // decimals, and a plain 0 for zero. For example, 1.5 prints as +1.5, -2.25 as
                // -2.25 and 0 as 0.
                Console.WriteLine($"  {line.Name}: {line.Number:+0.##;-0.##;0}");
            }
        }

        /// <summary>What the player sees after an action: an open inquiry, the conversation, the mission, or the menu.</summary>
        private static void AfterAction(GameMenuManager menus, ConversationManager conversation)
        {
            // The mission is shown first only while no inquiry is open, so an inquiry raised
            // during a mission is shown instead. The mission name is read from the active game
            // state, taken as a MissionState.
            if (Mission.Current != null && InformationManager.OpenInquiry == null)
            {
                Console.WriteLine($"[mission] {((MissionState)Game.Current.GameStateManager.ActiveState).MissionName}: agents lists the fighters.");
            }
            else if (InformationManager.OpenInquiry != null)
            {
                ShowInquiry();
            }
            else if (OpenInventory() != null)
            {
                // The inventory is checked before the conversation, so if an inventory screen is
                // open during a conversation, its rosters are shown instead of the lines.
                ShowInventory();
            }
            else if (conversation.IsConversationInProgress)
            {
                ShowLines(conversation);
            }
            else
            {
                // With nothing else open, the current menu is shown, or the note that the player
                // is on the map.
                ShowMenu(menus);
            }
        }

        /// <summary>After a blow: an inquiry that opened, else the mission's end (the menu) if it ended.</summary>
        private static void AfterMissionAction(GameMenuManager menus, ConversationManager conversation)
        {
            // While the mission goes on and no inquiry is open, nothing is printed, so repeated
            // blows stay quiet until agents is asked for.
            if (InformationManager.OpenInquiry != null || Mission.Current == null)
            {
                AfterAction(menus, conversation);
            }
        }

        private static Agent AgentAt(string number)
        {
            // Agents are found by their Index, the number that agents prints, not by their
            // position in the Agents list.
            Mission mission = Mission.Current ?? throw new InvalidOperationException("no mission");
            int index = int.Parse(number);
            return mission.Agents.FirstOrDefault(a => a.Index == index) ?? throw new ArgumentException("no agent " + number);
        }

        private static void ShowAgents()
        {
            Mission mission = Mission.Current ?? throw new InvalidOperationException("no mission");
            // The scoreboard part appears only when the battle observer is a ScoreboardVM. Team
            // sizes count active agents and show 0 when a team is missing.
            if (mission.GetMissionBehaviour<BattleObserverMissionLogic>()?.BattleObserver is ScoreboardVM scoreboard)
            {
                Console.WriteLine($"Scoreboard: your side {mission.PlayerTeam?.ActiveAgents.Count ?? 0}, the enemy {mission.PlayerEnemyTeam?.ActiveAgents.Count ?? 0}"
                    + (scoreboard.IsMainCharacterDead ? "; you are down" : ""));
                // Units from both sides are listed only once they have a kill or a death, so a
                // battle without either prints no score lines.
                foreach (SPScoreboardUnitVM unit in scoreboard.Attackers.Parties.Concat(scoreboard.Defenders.Parties).SelectMany(p => p.Members).Where(u => u.Score.Kill + u.Score.Dead > 0))
                {
                    Console.WriteLine($"  score {unit.Character.StringId}: {unit.Score.Kill} kills, {unit.Score.Dead} dead");
                }
            }
            foreach (Agent agent in mission.Agents)
            {
                // An agent with no team gets an empty side. Otherwise it is on your team, an enemy
                // of the player team, or an ally.
                string side = agent.Team == null ? "" : agent.Team == mission.PlayerTeam ? "your team" : agent.Team.IsEnemyOf(mission.PlayerTeam) ? "enemy" : "ally";
                string leader = agent.Team?.Leader == agent ? ", leader" : "";
                string you = agent == Agent.Main ? " (you)" : "";
                EquipmentIndex wielded = agent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
                MissionWeapon weapon = wielded == EquipmentIndex.None ? MissionWeapon.Invalid : agent.Equipment[wielded];
                // Only your own agent shows its weapon. Reload progress appears only for weapons
                // with reload phases, for example "reload 1/2, loaded".
                string wields = agent != Agent.Main || weapon.Item == null ? ""
                    : $", wields {weapon.Item.StringId}" + (weapon.ReloadPhaseCount > 0 ? $" (reload {weapon.ReloadPhase}/{weapon.ReloadPhaseCount}{(weapon.IsLoaded ? ", loaded" : "")})" : "");
                Console.WriteLine($"  {agent.Index}: {agent.Name}{you} ({agent.Character?.StringId}) {side}{leader}, health {agent.Health}/{agent.HealthLimit}, morale {agent.GetMorale()}{wields}");
            }
        }

        /// <summary>Your agent looses its ranged or thrown weapon (or the given item it carries) at the target.</summary>
        private static void Shoot(Agent target, int damage, string itemId)
        {
            Agent shooter = Agent.Main ?? throw new InvalidOperationException("you have no agent");
            // Slots are searched in order and the first match wins. With no item id, that is the
            // first slot whose current usage is ranged; otherwise it is the first slot whose item
            // id equals itemId.
            for (EquipmentIndex slot = EquipmentIndex.WeaponItemBeginSlot; slot < EquipmentIndex.NumAllWeaponSlots; slot++)
            {
                MissionWeapon weapon = shooter.Equipment[slot];
                if (weapon.Item != null && (itemId == null ? weapon.CurrentUsageItem?.IsRangedWeapon == true : weapon.Item.StringId == itemId))
                {
                    // The weapon is wielded instantly if it is not already in the main hand, so
                    // ShootMissile fires from the slot that was found.
                    if (shooter.GetWieldedItemIndex(Agent.HandIndex.MainHand) != slot)
                    {
                        shooter.TryToWieldWeaponInSlot(slot, Agent.WeaponWieldActionType.Instant, true);
                    }
                    // A negative result means no missile was loosed. That is reported as not
                    // loaded and ends without a hit. Otherwise, the returned missile is made to
                    // hit the target for the typed damage.
                    int missile = Mission.Current.ShootMissile(shooter, slot);
                    if (missile < 0)
                    {
                        Console.WriteLine($"Your {weapon.Item.Name} is not loaded yet.");
                        return;
                    }
                    Mission.Current.MissileHit(missile, target, damage);
                    return;
                }
            }
            // Reached only when no slot matched.
            throw new InvalidOperationException("you carry no " + (itemId ?? "ranged weapon"));
        }

        /// <summary>Takes one of the item from the party's goods into the player's first free weapon slot.</summary>
        private static void Equip(ItemObject item)
        {
            // The hero's battle equipment is changed in place through this reference.
            Equipment equipment = Hero.MainHero.BattleEquipment;
            // Range takes a start and a count, so the candidates are NumAllWeaponSlots indices
            // starting at WeaponItemBeginSlot. FirstOrDefault gives default(EquipmentIndex) when
            // none is empty, and the check below tests whichever slot was returned.
            EquipmentIndex slot = Enumerable.Range((int)EquipmentIndex.WeaponItemBeginSlot, (int)EquipmentIndex.NumAllWeaponSlots)
                .Select(i => (EquipmentIndex)i).FirstOrDefault(i => equipment[i].IsEmpty);
            // Both the party's stock and the slot are tested before anything changes, so a refusal
            // leaves the roster and the equipment as they were.
            if (MobileParty.MainParty.ItemRoster.GetItemNumber(item) <= 0 || !equipment[slot].IsEmpty)
            {
                Console.WriteLine("You have no " + item.StringId + " or no free weapon slot.");
                return;
            }
            // One unit leaves the party's goods before it goes into the slot, so the item is moved
            // rather than added.
            MobileParty.MainParty.ItemRoster.AddToCounts(item, -1);
            equipment[slot] = new EquipmentElement(item);
            Console.WriteLine($"Equipped {item.Name} in {slot}.");
        }

        private static void ShowMenu(GameMenuManager menus)
        {
            // A null current menu is taken to mean the player is on the campaign map.
            GameMenu menu = menus.CurrentMenu;
            if (menu == null)
            {
                Console.WriteLine("You are on the campaign map.");
                return;
            }
            Console.WriteLine($"[{menu.StringId}] {menu.MenuTitle}");
            if (menu.IsWaitMenu)
            {
                // Progress prints as a whole percentage, so 0.25 shows as 25 with the current
                // culture's percent sign.
                Console.WriteLine($"  progress: {menu.Progress:P0}");
            }
            // Only the options the manager currently shows are listed. A disabled option keeps its
            // id and adds its tooltip when it has one.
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
                TextObject reason = null;
                // A line without a clickable condition is always selectable. Otherwise the
                // condition decides and may give a reason, which is shown only when its text is
                // not empty.
                bool clickable = options[i].OnClickableCondition == null || options[i].OnClickableCondition(out reason);
                string disabled = clickable ? "" : " (disabled" + (reason != null && !reason.ToString().Equals("") ? ": " + reason : "") + ")";
                Console.WriteLine($"  say {i}: {options[i].Text}{disabled}");
            }
        }

        private static void ShowInquiry()
        {
            // The cases test the inquiry's runtime type in order. When no inquiry is open, the
            // null matches none of them and lands in default.
            switch (InformationManager.OpenInquiry)
            {
                case InquiryData data:
                    Console.WriteLine($"[inquiry] {data.TitleText}: {data.Text}");
                    // The no option is printed only when the inquiry shows a negative option.
                    Console.WriteLine($"  yes: {data.AffirmativeText}" + (data.IsNegativeOptionShown ? $"  no: {data.NegativeText}" : ""));
                    break;
                case TextInquiryData text:
                    Console.WriteLine($"[text inquiry] {text.TitleText}: {text.Text} (text WORDS to answer)");
                    break;
                case MultiSelectionInquiryData selection:
                    // Elements are numbered from 0 in list order, the same numbers select takes.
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
            // The party and inventory states get their own view of rosters and return early. Every
            // other state falls through to the general dump of the top screen's data source.
            switch (Game.Current.GameStateManager.ActiveState)
            {
                case PartyState party:
                    Console.WriteLine($"[party screen] {party.PartyScreenLogic.Header}: left {party.PartyScreenLogic.LeftPartyName}, right your party");
                    ShowTroops("left", party.PartyScreenLogic.LeftMemberRoster);
                    ShowTroops("right", party.PartyScreenLogic.RightMemberRoster);
                    return;
                case InventoryState inventory:
                    InventoryLogic logic = inventory.InventoryLogic;
                    ShowInventory();
                    // The worn list comes from the hero behind the right roster's initial
                    // character. When that character has no HeroObject, nothing is printed.
                    Equipment worn = logic.InitialCharacterOfRightRoster?.HeroObject?.BattleEquipment;
                    if (worn != null)
                    {
                        // Only filled slots are named, over slots 0 to NumEquipmentSetSlots minus
                        // one. Each appears as its slot name followed by the item's id.
                        Console.WriteLine($"  {logic.InitialCharacterOfRightRoster.Name} wears: " + string.Join(", ", Enumerable.Range(0, (int)EquipmentIndex.NumEquipmentSetSlots)
                            .Where(i => !worn[(EquipmentIndex)i].IsEmpty).Select(i => $"{(EquipmentIndex)i} {worn[(EquipmentIndex)i].Item.StringId}")));
                    }
                    return;
            }
            // The data source is read only when a screen is open, since TopDataSource goes through
            // the top screen.
            ViewModel dataSource = ShowScreenName() ? TopDataSource() : null;
            if (dataSource != null)
            {
                ShowValues(dataSource, "");
            }
        }

        /// <summary>Names the open screen; false when none is open.</summary>
        private static bool ShowScreenName()
        {
            // The open screen is shown by its type name.
            ScreenBase screen = ScreenManager.TopScreen;
            Console.WriteLine(screen == null ? "No screen is open." : "Open screen: " + screen.GetType().Name);
            return screen != null;
        }

        /// <summary>
        /// After a click, an inquiry may have opened, and it is shown before the screen's name.
        /// </summary>
        private static void AfterScreenAction()
        {
            if (InformationManager.OpenInquiry != null)
            {
                ShowInquiry();
            }
            ShowScreenName();
        }

        private static ViewModel TopDataSource()
        {
            // Takes the last movie across all Gauntlet layers of the top screen. Its DataSource is
            // both what screen prints and what click and edit act on. The result is null when
            // there is no movie.
            return ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().SelectMany(layer => layer.Movies).LastOrDefault()?.DataSource;
        }

        /// <summary>Prints the data source's bound values, one line per view model, as the movie shows them.</summary>
        private static void ShowValues(ViewModel viewModel, string path)
        {
            // Collects this view model's plain values. Nested view models print their own lines
            // through recursion.
            List<string> values = new List<string>();
            // A property counts if it carries DataSourceProperty or if its type is a ViewModel.
            // The second test lets child models without the attribute still be walked.
            foreach (PropertyInfo property in viewModel.GetType().GetProperties().Where(p => p.IsDefined(typeof(DataSourcePropertyAttribute), true) || p.PropertyType.IsSubclassOf(typeof(ViewModel))))
            {
                object value = property.GetValue(viewModel);
                if (value is ViewModel child)
                {
                    // The child's path is this path plus the property name and a dot, so a child
                    // under the root gets a path such as "MeleeOptions.".
                    ShowValues(child, path + property.Name + ".");
                }
                else if (value is IEnumerable<ViewModel> list)
                {
                    int i = 0;
                    foreach (ViewModel element in list)
                    {
                        // List elements get an index in the path, so the first option prints as
                        // MeleeOptions.Options[0], the same form edit accepts.
                        ShowValues(element, $"{path}{property.Name}[{i++}].");
                    }
                }
                else if (!property.PropertyType.IsSubclassOf(typeof(ViewModel)))
                {
                    // Reached for plain values. A ViewModel-typed property that holds null is
                    // skipped rather than printed.
                    values.Add($"{property.Name} = {value}");
                }
            }
            if (values.Count > 0)
            {
                // The trailing dot is dropped for the label. The root's own values have an empty
                // path, so they print after a bare colon.
                Console.WriteLine($"  {path.TrimEnd('.')}: {string.Join(", ", values)}");
            }
        }

        /// <summary>Sets a bound value as a widget does, found by its path from the data source.</summary>
        private static object SetScreenValue(string path, string text)
        {
            // Walks the path from the top data source. Each step except the last moves into a
            // property and, when the step has [N], into element N of that collection.
            object target = TopDataSource();
            string[] steps = path.Split('.');
            for (int i = 0; i < steps.Length; i++)
            {
                // The property name is the text before any bracket, so "Options[0]" looks up
                // Options.
                string name = steps[i].Split('[')[0];
                PropertyInfo property = target.GetType().GetProperty(name);
                if (i == steps.Length - 1)
                {
                    // The text is converted to the property's type with the invariant culture, so
                    // "90" becomes 90 for an int property and decimals take a dot. The value is
                    // then read back, so edit prints what the property now holds.
                    property.SetValue(target, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
                    return property.GetValue(target);
                }
                target = property.GetValue(target);
                if (steps[i].Contains("["))
                {
                    // The collection is read through IEnumerable<object> and indexed with
                    // ElementAt, counting from 0.
                    target = ((IEnumerable<object>)target).ElementAt(int.Parse(steps[i].Split('[', ']')[1]));
                }
            }
            // Never reached, since Split always yields at least one step and the last step
            // returns.
            return null;
        }

        /// <summary>
        /// Null unless the active game state is an InventoryState. Callers use this to test whether
        /// the inventory screen is open.
        /// </summary>
        private static InventoryLogic OpenInventory() => (Game.Current.GameStateManager.ActiveState as InventoryState)?.InventoryLogic;

        private static void ShowInventory()
        {
            InventoryLogic inventory = OpenInventory();
            if (inventory == null)
            {
                Console.WriteLine("No inventory screen is open.");
                return;
            }
            // The other side's settlement supplies the merchant: its town, or its village when it
            // has no town.
            Settlement settlement = inventory.OtherParty?.Settlement;
            SettlementComponent merchant = (SettlementComponent)settlement?.Town ?? settlement?.Village;
            // The merchant's gold and yours are shown only while trading with a settlement. The
            // left rank name is added when present.
            Console.WriteLine($"[inventory] {InventoryManager.Instance.CurrentMode}" + (inventory.LeftRankName != null ? $": {inventory.LeftRankName}" : "")
                + (merchant != null && inventory.IsTrading ? $" (its gold: {merchant.Gold}; your gold: {Hero.MainHero.Gold})" : ""));
            foreach (KeyValuePair<string, ItemRoster> side in new[] { new KeyValuePair<string, ItemRoster>("left", inventory.LeftItemRoster), new KeyValuePair<string, ItemRoster>("right", inventory.RightItemRoster) })
            {
                Console.WriteLine($"  {side.Key}:");
                foreach (ItemRosterElement element in side.Value)
                {
                    ItemObject item = element.EquipmentElement.Item;
                    // Prices appear only while trading. GetItemPrice is passed true for items on
                    // the right side and false for the left.
                    Console.WriteLine($"    {item.StringId}: {item.Name} x{element.Amount}" + (inventory.IsTrading ? $", {inventory.GetItemPrice(item, side.Key == "right")} each" : ""));
                }
            }
        }

        private static void ShowTroops(string side, TroopRoster roster)
        {
            // Prints one line per roster, each troop as its id, count and tier, for example "x5
            // (tier 2)" after the id.
            Console.WriteLine($"  {side}: " + string.Join(", ", roster.GetTroopRoster().Select(e => $"{e.Character.StringId} x{e.Number} (tier {e.Character.Tier})")));
        }

        private static void ShowParty()
        {
            // Member lines include wounded counts, and hero members also show their hit points.
            foreach (TroopRosterElement element in MobileParty.MainParty.MemberRoster.GetTroopRoster())
            {
                Console.WriteLine($"  {element.Character.Name} ({element.Character.StringId}): {element.Number}, wounded {element.WoundedNumber}"
                    + (element.Character.IsHero ? $", hit points {element.Character.HeroObject.HitPoints}/{element.Character.HeroObject.MaxHitPoints}" : ""));
            }
            // Prisoners and then items follow, one line each, as id and count.
            Console.WriteLine("  prisoners: " + string.Join(", ", MobileParty.MainParty.PrisonRoster.GetTroopRoster().Select(e => $"{e.Character.StringId} {e.Number}")));
            Console.WriteLine("  items: " + string.Join(", ", MobileParty.MainParty.ItemRoster.Select(e => $"{e.EquipmentElement.Item.StringId} {e.Amount}")));
        }
    }
}
