/*
 * Manages four customizable household guard troop types, each backed by a predefined
 * CharacterObject found by string ID, plus a menu for editing the equipment of any living hero.
 * Per-guard state sits in parallel slots indexed 0–3: the character array, the saved-data objects,
 * the battle and civilian equipment fields, the body-property strings and the training timestamps.
 * _currentCharacterIndex picks which slot the keep menus act on. SyncData round-trips this state
 * through the save, and OnSessionLaunched reapplies it to the character objects through InitTroop
 * before registering the menus. GainExp takes a kill count and adds it to a slot-wide XP total,
 * which drives the guard's level, and to per-skill XP pools, which drive skill values.
 */
using System.IO;
using System;
using ArmsDealer.Configs;
using ArmsDealer.Utils;
using HarmonyLib;
using Helpers;
using SandBox;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade.View;
using TaleWorlds.MountAndBlade.View.Screens;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using static HarmonyLib.AccessTools;
using TaleWorlds.CampaignSystem.GameState;
using static Helpers.PartyScreenHelper;
using System.Linq;
using System.Collections.Generic;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.CampaignSystem.ViewModelCollection.Map;

namespace ArmsDealer;

internal class MainTroopBehavior : CampaignBehaviorBase
{   
    /// <summary>
    /// Slot (0–3) that every DIY_detail callback acts on. HandleTroopSelection sets it, and because
    /// it is static it is shared by all instances and is also written to and read from the save in
    /// SyncData.
    /// </summary>
    public static int _currentCharacterIndex;
    /// <summary>
    /// Set in the constructor, so it always refers to the most recently constructed behavior.
    /// </summary>
    public static MainTroopBehavior Instance;

    // Debug logger
    private static readonly string LogPath = @"D:\Usr\ArmsDealer\ad_debug.log";
    /// <summary>
    /// Appends a timestamped line to a fixed log file and discards any I/O exception, so logging
    /// cannot interrupt the game logic that calls it.
    /// </summary>
    private static void AdLog(string msg) { try { File.AppendAllText(LogPath, $"[{DateTime.Now:HH:mm:ss.fff}] {msg}\n"); } catch {} }

    /// <summary>
    /// Backs the hero equipment menu; ChangeHeroEquipment hands it the chosen hero.
    /// </summary>
    private readonly HeroDiyEquipment _heroDiyEquipment = new ();
    /// <summary>
    /// CharacterObjects cannot be saved in CampaignBehaviorBase, so this is the solution to save character information.
    /// </summary>
    private CharacterObjSavedData CharacterObjSavedData1 = new ();
    /// <summary>
    /// One saved-data object per guard slot, paired with character[0..3] by GetCharacterSaveData.
    /// They carry what the character object itself does not persist, including the kill-point XP
    /// total, the per-skill XP pools and the IsCreated flag.
    /// </summary>
    private CharacterObjSavedData CharacterObjSavedData2 = new ();
    private CharacterObjSavedData CharacterObjSavedData3 = new ();
    private CharacterObjSavedData CharacterObjSavedData4 = new ();
    
    /// <summary>
    /// A slot index maps to the string ID at the same position. InitTroop finds the characters with
    /// these IDs, and roster checks compare StringId against the current slot's entry.
    /// </summary>
    public static readonly string[] AD_DIY_TROOP_ID = ["tor_custom_troop_1", "tor_custom_troop_2", "tor_custom_troop_3", "tor_custom_troop_4"];
    /// <summary>
    /// This order fixes the meaning of each position in SkillValue and SkillXPValue. GainExp
    /// hard-codes 0–5 for weapon skills, 6 for Athletics and 7 for Riding, so reordering or
    /// inserting entries would send saved values and XP to the wrong skills.
    /// </summary>
    public static readonly string[] skillStringIds = ["OneHanded", "TwoHanded", "Polearm", "Bow", "Crossbow", "Throwing", "Athletics", "Riding", "Mariner"];
    /// <summary>
    /// Filled by InitTroop. An entry stays null when its ID is not found, and SyncData skips null
    /// entries.
    /// </summary>
    public CharacterObject[] character = new CharacterObject[4];
    /// <summary>
    /// Time of the last paid training for each slot. CampaignTime.Zero means never trained, so
    /// elapsed hours are counted from the start of campaign time.
    /// </summary>
    private CampaignTime[] _trainTime = Enumerable.Repeat(CampaignTime.Zero, 4).ToArray();
    /// <summary>
    /// Body-property strings, one per slot, saved under the Faces key. An empty entry tells
    /// InitializeBodyProperties to capture the character's current face.
    /// </summary>
    public string[] properties = new string[4];

    /// <summary>
    /// Equipment editor opened from the armory menu with the current settlement and slot index.
    /// </summary>
    public DIYEquipment myTroop = new();
    /// <summary>
    /// Slots 0–3 use equipment1–4 for battle gear and equipment5–8 for civilian gear; GetEquipment
    /// and SetEquipment translate a slot index into the matching field.
    /// </summary>
    public Equipment equipment1 = new(Equipment.EquipmentType.Battle);
    public Equipment equipment2 = new(Equipment.EquipmentType.Battle);
    public Equipment equipment3 = new(Equipment.EquipmentType.Battle);
    public Equipment equipment4 = new(Equipment.EquipmentType.Battle);
    public Equipment equipment5 = new(Equipment.EquipmentType.Civilian);
    public Equipment equipment6 = new(Equipment.EquipmentType.Civilian);
    public Equipment equipment7 = new(Equipment.EquipmentType.Civilian);
    public Equipment equipment8 = new(Equipment.EquipmentType.Civilian);
    /// <summary>
    /// Troops picked on the promotion party screen. They are held here until the cost menu either
    /// turns them into guards or returns them to the party.
    /// </summary>
    public TroopRoster upgradeRoster = new(null);

    /// <summary>
    /// Construct New Instance
    /// </summary>
    public MainTroopBehavior()
    {
        // Other classes reach the behavior through this static reference.
        Instance = this;

        // Starts every face entry as an empty string rather than null, which
        // InitializeBodyProperties treats as a face not yet captured.
        for (var i = 0; i < properties.Length; i++) 
            properties[i] = string.Empty;
    }   
    
    /// <summary>
    /// Register when the Campaign loaded
    /// </summary>
    public override void RegisterEvents()
    {
        // Only the session launch event is hooked; it drives the cleanup, the per-slot setup and
        // the menu registration.
        CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
    }
    
    /// <summary>
    /// Use to save data
    /// </summary>
    /// <param name="dataStore"></param>
    public override void SyncData(IDataStore dataStore)
    {
        
        // Runs for both saving and loading. Live character data is first copied into the
        // saved-data objects, each object is serialized to a string, then equipment, strings and
        // the other values are synced under fixed keys, and finally the strings are deserialized
        // back into the saved-data objects. On load the character array is still empty, because
        // only InitTroop fills it, so the stored strings replace the default objects. The key
        // names must stay fixed or existing saves lose their values.
        try
        {
            // checking if it is a new game, if it is a new game, it will sync original save data
            if (character[0] is not null) 
                TransformCharacterObjToSavedData(character[0], CharacterObjSavedData1);

            if (character[1] is not null) 
                TransformCharacterObjToSavedData(character[1], CharacterObjSavedData2);

            if (character[2] is not null) 
                TransformCharacterObjToSavedData(character[2], CharacterObjSavedData3);

            if (character[3] is not null) 
                TransformCharacterObjToSavedData(character[3], CharacterObjSavedData4);

            // Serializing character saved data
            string serializedData1 = Utils.ADSerialize.Serialize(CharacterObjSavedData1);
            string serializedData2 = Utils.ADSerialize.Serialize(CharacterObjSavedData2);
            string serializedData3 = Utils.ADSerialize.Serialize(CharacterObjSavedData3);
            string serializedData4 = Utils.ADSerialize.Serialize(CharacterObjSavedData4);

            // Synchronize equipments and serialized character data
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment1", ref equipment1);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment2", ref equipment2);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment3", ref equipment3);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment4", ref equipment4);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment5", ref equipment5);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment6", ref equipment6);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment7", ref equipment7);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment8", ref equipment8);
            
            // These strings carry each slot's name, gender, level, skill values, XP and creation
            // flag.
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsInfo1", ref serializedData1);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsInfo2", ref serializedData2);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsInfo3", ref serializedData3);
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsInfo4", ref serializedData4);

            // Deserializing character save data
            CharacterObjSavedData1 = Utils.ADSerialize.Deserialize(CharacterObjSavedData1, serializedData1);
            CharacterObjSavedData2 = Utils.ADSerialize.Deserialize(CharacterObjSavedData2, serializedData2);
            CharacterObjSavedData3 = Utils.ADSerialize.Deserialize(CharacterObjSavedData3, serializedData3);
            CharacterObjSavedData4 = Utils.ADSerialize.Deserialize(CharacterObjSavedData4, serializedData4);

            // Synchronize all data
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsTrainTimes", ref _trainTime);
            // Face strings are synced as a string array, one body-properties string per slot.
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsFaces", ref properties);
            // The static selected-slot index is persisted and restored along with the rest.
            Utils.ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsNumber", ref _currentCharacterIndex);
        }
        catch (Exception ex)
        {
            // A failure is reported instead of rethrown; values synced before the failing step
            // keep their new state.
            LogicArms.Instance.ShowException(ex, "Error in SyncData");
        }
    }

    /// <summary>
    /// Register GameMenus when game was launched
    /// </summary>
    /// <param name="campaignGameStarter"></param>
    private void OnSessionLaunched(CampaignGameStarter campaignGameStarter) 
    {
        // Clean up stale temporary heroes from previously aborted edit sessions.
        CleanupTemporaryGuardHeroes();

        // Init troops
        for (var i = 0; i < 4; i++) 
            InitTroop(i);

        // Add new game menus
        AddGameMenus(campaignGameStarter);
    }
    
    /// <summary>
    /// Rebuilds one guard slot from persisted state, and the order of steps matters. The identity
    /// is restored before saved data is layered on top. Equipment is normalised before it is pushed
    /// to the character, and before UpdateMyTroopsTag reads the battle set to choose a formation.
    /// If the ID is not found, the slot stays null and nothing else runs.
    /// </summary>
    private void InitTroop(int index)
    {
        // Find the_custom_troop
        CharacterObject c = CharacterObject.Find(AD_DIY_TROOP_ID[index]);

        if (c == null)
            return;

        character[index] = c;

        // The same call that CleanupTemporaryGuardHeroes makes for leftover edit heroes; it is
        // applied before saved data so the saved name, level and skills are not overwritten.
        GuardTroopState.RestoreGuardIdentity(c);

        // Set the character's Culture to the player's culture at the start of the game.
        if (CharacterObject.PlayerCharacter.Culture != null)
            LogicArms.SetNonPublicField(c, "_culture", CharacterObject.PlayerCharacter.Culture);

        // Transform character save data into character object
        TransformSavedDataToCharacterObj(GetCharacterSaveData(index), character[index]);

        // Update and initialize various aspects.
        UpdateTextVariables(index);

        // Must come before the next two calls, because both read the equipment sets.
        InitializeEquipment(index); 

        UpdateCharacterEquipmentRoster(index);

        InitializeBodyProperties(index);

        // Runs last because it derives the formation flags from the battle equipment set.
        UpdateMyTroopsTag(index);
    }

    /// <summary>
    /// Clears leftovers of edit sessions. Every living hero that GuardTroopState classifies as a
    /// temporary edit hero is detached from its clan and party and marked uninitialised. Then one
    /// troop of each matching character is removed from the main party roster.
    /// </summary>
    private void CleanupTemporaryGuardHeroes()
    {
        try
        {
            // Iterates over a snapshot copy so that changing the heroes during the loop cannot
            // break the enumeration.
            foreach (Hero hero in Hero.AllAliveHeroes.ToList())
            {
                if (GuardTroopState.IsTemporaryEditHero(hero))
                {
                    // Set Clan to null so Hero.IsActive returns false and hideout killers ignore it.
                    hero.Clan = null;
                    // The party link and the initialised flag are cleared through LogicArms'
                    // non-public setter.
                    LogicArms.SetNonPublicProperty(hero, "PartyBelongedTo", null);
                    LogicArms.SetNonPublicProperty(hero, "IsInitialized", false);
                    if (hero.CharacterObject is not null) GuardTroopState.RestoreGuardIdentity(hero.CharacterObject);
                }
            }

            // Without a main party, the sweep ends after the hero pass.
            TroopRoster memberRoster = MobileParty.MainParty?.MemberRoster;
            if (memberRoster is null)
                return;

            // Also iterates over a copy, because RemoveTroop changes the roster being scanned.
            // Only one troop is removed for each matching entry.
            foreach (TroopRosterElement element in memberRoster.GetTroopRoster().ToList())
            {
                if (GuardTroopState.IsTemporaryEditCharacter(element.Character))
                    memberRoster.RemoveTroop(element.Character, 1);
            }
        }
        catch (Exception ex)
        {
            // LogicArms.Instance may be null at this point, hence the conditional call; an error
            // here never stops session launch.
            LogicArms.Instance?.ShowException(ex, "Error cleaning temporary guard heroes");
        }
    }

    private void UpdateTextVariables(int index)
    {
        // Slot 0 uses the bare variable name and slots 1–3 get a suffix, which matches the names
        // used in the DIY_Which option texts, e.g. slot 2 → AD_DIY_Troop_Name_2.
        string tag = index == 0 ? "AD_DIY_Troop_Name" : $"AD_DIY_Troop_Name_{index}";
        MBTextManager.SetTextVariable(tag, character[index].Name);
    }

    private void InitializeEquipment(int index)
    {
        // An empty set is replaced by a fresh one of the proper type through SetEquipment, which
        // also casts it. A loaded set that holds items is kept unchanged.
        if (GetEquipment(index, false).IsEmpty())
            SetEquipment(index, new Equipment(Equipment.EquipmentType.Battle), false);

        if (GetEquipment(index, true).IsEmpty())
            SetEquipment(index, new Equipment(Equipment.EquipmentType.Civilian), true);
    }

    private void UpdateCharacterEquipmentRoster(int index)
    {
        // Pushes the slot's battle and civilian sets onto the guard character through
        // GuardTroopState.
        GuardTroopState.SetEquipmentRoster(character[index], GetEquipment(index, false), GetEquipment(index, true), true);
    }

    private void InitializeBodyProperties(int index)
    {
        // First run for a slot: the character's current body properties are stored as a string so
        // later sessions can apply them again.
        if (string.IsNullOrEmpty(properties[index]))
        {
            properties[index] = character[index].GetBodyProperties(null).ToString();
        }
        else if (BodyProperties.FromString(properties[index], out BodyProperties bodyProperties) && bodyProperties != BodyProperties.Default)
        {
            // A parsed, non-default face is used as both the minimum and the maximum of the range,
            // so the range collapses to that single face. A string that does not parse, or parses
            // to the default, is ignored and the character keeps its own range.
            character[index].BodyPropertyRange.Init(bodyProperties, bodyProperties);
        }
    }
    
    /// <summary>
    /// Add menus
    /// </summary>
    /// <param name="campaignGameStarter"></param>
    private void AddGameMenus(CampaignGameStarter campaignGameStarter)
    {
        // ADMenu is used only for the conditional upgrade option further down.
        var adMenu = new ADMenu(campaignGameStarter);

        // Add game menu options
        campaignGameStarter.AddGameMenuOption("town_keep", "AD_Manage_DIY_Troops", "{=adMenuManageDIYTroops}Manage Household Guard", DIYTroopsConditon, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("DIY_Which"); }, false, 3);
        // Menu flow: town_keep offers the guard list (DIY_Which) and the hero picker. DIY_Which
        // opens DIY_detail for one slot, which branches into the upgrade, equipment and cost
        // menus, and these lead back to DIY_detail.
        campaignGameStarter.AddGameMenuOption("town_keep", "AD_Manage_DIY_Hero_Equipment", "{=adMenuManageHeroEquipment}Manage Hero Equipments", DIYTroopsConditon, ShowHeroList, false, 4);

        // Add Game menus
        campaignGameStarter.AddGameMenu("DIY_Which", "{=adMenuTextDIYWhich}Having different guards appear at the same time will increase the growth rate of the guards.", null);
        // Each option captures a fixed slot index. All four share DIYTroopsConditon, so settlement
        // ownership gates every slot alike.
        campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_1", "{=adMenuManageDIYTroops1}Manage {AD_DIY_Troop_Name}", DIYTroopsConditon, (MenuCallbackArgs a) => { HandleTroopSelection(0); });
        campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_2", "{=adMenuManageDIYTroops2}Manage {AD_DIY_Troop_Name_1}", DIYTroopsConditon, (MenuCallbackArgs a) => { HandleTroopSelection(1); });
        campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_3", "{=adMenuManageDIYTroops3}Manage {AD_DIY_Troop_Name_2}", DIYTroopsConditon, (MenuCallbackArgs a) => { HandleTroopSelection(2); });
        campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_4", "{=adMenuManageDIYTroops4}Manage {AD_DIY_Troop_Name_3}", DIYTroopsConditon, (MenuCallbackArgs a) => { HandleTroopSelection(3); });
        campaignGameStarter.AddGameMenuOption("DIY_Which", "resume", "{=adMenuResume}Resume", ResumeIcon, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("town_keep"); });


        // The init callback refreshes DIY_Name and the tier text each time this menu opens, so
        // other code can switch here without setting them first.
        campaignGameStarter.AddGameMenu("DIY_detail", "{=adMenuTextDIYDetail}{AD_DIY_Troop_Tier_Text}. When the troops are re-equipped, only the local culture's gear and the gear in your inventory will be displayed, and these equipment levels will not exceed the tier of {DIY_Name}'s troop type. {newline} Moreover, the weapon proficiency of {DIY_Name} can be increased not only by killing enemies but also through training. {newline} Now, choose your unique personal guard troops. They will never betray you and will die rather than surrender.", InitializeDIYDetailMenu);
        campaignGameStarter.AddGameMenuOption("DIY_detail", "Upgrade DIY", "{=adMenuSelectUpgrade}Choose {DIY_Name} members", args => { args.optionLeaveType = GameMenuOption.LeaveType.Recruit; return true; }, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("AD_DIY_Upgrade_Menu"); });
        campaignGameStarter.AddGameMenuOption("DIY_detail", "DIY_Equipment", "{=adMenuDIYEquipment}Customize {DIY_Name} Equipments", DIYEquipmentCondition, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("AD_DIY_Equipment_Menu"); });
        // The 10000 in this label must match the amount that TrainDIYCondition checks and
        // TrainDoneLogic deducts.
        campaignGameStarter.AddGameMenuOption("DIY_detail", "Train_DIY", "{=adMenuTrainDIY}Train {DIY_Name} (10000{GOLD_ICON})", TrainDIYCondition, TrainDIYConsequence);
        campaignGameStarter.AddGameMenuOption("DIY_detail", "DIY_Name", "{=adMenuDIYName}Customize Guard Name", args => { args.optionLeaveType = GameMenuOption.LeaveType.Continue; return true; }, DIYNameConsequence);
        campaignGameStarter.AddGameMenuOption("DIY_detail", "DIY_Face", "{=adMenuDIYFace}Customize {DIY_Name} Face", args => { args.optionLeaveType = GameMenuOption.LeaveType.Continue; return true; }, DIYFaceConsequence);
        // Added through ADMenu with HandoperatedCondition, which hides the option entirely under
        // auto-upgrade or from level 31 on.
        adMenu.AddConditionOption("DIY_detail", "DIY_Handoperated_Upgrade", "{=adMenuDIYHandoperatedUpgrade}Guard Upgrade", GameMenuOption.LeaveType.Continue, HandoperatedCondition, HandoperatedConsequence);

        campaignGameStarter.AddGameMenuOption("DIY_detail", "resume", "{=adMenuResume}Resume", ResumeIcon, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("DIY_Which"); });


        campaignGameStarter.AddGameMenu("AD_DIY_Upgrade_Menu", "{=adMenuTextDIYTroopUpgrade}Only elite troops with a tier equal to or higher than that of the guard troop can be promoted to guards.{newline}Additionally, any tier of guards can also be promoted from tier 5 troops.", null);
        // Switches to the cost menu first and then pushes the party screen over it. When the
        // screen closes, the player is on DIY_Upgrade_Cost with the text that UpgradeConsequence
        // prepared.
        campaignGameStarter.AddGameMenuOption("AD_DIY_Upgrade_Menu", "AD_DIY_Upgrade_Menu_Option_1", "{=adMenuDIYTroopUpgradeConfirm}Begin selecting elite troops", UpgradeClickCondition, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("DIY_Upgrade_Cost"); OpenUpgradeGUI(); });
        campaignGameStarter.AddGameMenuOption("AD_DIY_Upgrade_Menu", "resume", "{=adMenuResume}Resume", ResumeIcon, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("DIY_detail"); });

        campaignGameStarter.AddGameMenu("AD_DIY_Equipment_Menu", "{=adMenuTextDIYEquipment}The local armory has stated that all the equipment needed for your guard troops will be crafted for free; you only need to specify or provide an equipment template. {newline} However, they will not assist in crafting weapons that you personally forge at the blacksmith's shop. {newline} They do have a small request, though: they hope you will continue to maintain the armory's tax-exempt policy.", null);
        // Returns to DIY_detail and opens the equipment editor for the current slot at the current
        // settlement.
        campaignGameStarter.AddGameMenuOption("AD_DIY_Equipment_Menu", "AD_DIY_Equipment_Menu_Option_1", "{=adMenuDIYEquipmentConfirm}Very well, take what you need", args => { args.optionLeaveType = GameMenuOption.LeaveType.Continue; return true; }, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("DIY_detail"); myTroop.Create(Settlement.CurrentSettlement, _currentCharacterIndex); });
        campaignGameStarter.AddGameMenuOption("AD_DIY_Equipment_Menu", "resume", "{=adMenuResume}Resume", ResumeIcon, (MenuCallbackArgs a) => { GameMenu.SwitchToMenu("DIY_detail"); });
        
        // The whole body text is the AD_Cost_Info variable; OpenUpgradeGUI resets it and
        // UpgradeConsequence replaces it once troops are picked.
        campaignGameStarter.AddGameMenu("DIY_Upgrade_Cost", "{AD_Cost_Info}", null);
        campaignGameStarter.AddGameMenuOption("DIY_Upgrade_Cost", "DIY_Cost", "{=adMenuContinue}Confirm", UpgradeConfirmCondition, UpgradeConfirmConsequence);
        // Abandon puts the held troops back into the party before returning.
        campaignGameStarter.AddGameMenuOption("DIY_Upgrade_Cost", "abandon", "{=strAbandon}Abandon", ResumeIcon, (MenuCallbackArgs a) => { AbandonUpgrade(); });
    }

    /// <summary>
    /// Next menu manage x-th troop
    /// Checking if the troop was initialized, if not we will open inquiry window to ask player naming the troop.
    /// </summary>
    /// <param name="index"></param>
    private void HandleTroopSelection(int index)
    {
        // Stored before either branch so that the name inquiry and every detail-menu callback act
        // on this slot.
        _currentCharacterIndex = index;
        // InitName sets IsCreated; until then, choosing the slot asks for a name before the detail
        // menu opens.
        if (GetCharacterSaveData(index).IsCreated)
        {
            GameMenu.SwitchToMenu("DIY_detail");
            MBTextManager.SetTextVariable("DIY_Name", character[index].Name);
        }
        else
        {
            // Inquiry to input a name.
            InformationManager.ShowTextInquiry(new TextInquiryData(new TextObject("{=adInquiryGiveName}Give Household Guard Name").ToString(), new TextObject("{=adInquiryTextInputName}Input Household Guard Name").ToString(), true, false, new TextObject("{=adConfirm}Confirm").ToString(), "", name => { InitName(name, index); }, null, false), false, false);
        }
    }
    
    /// <summary>
    /// Initialize DIY detail menu
    /// </summary>
    /// <param name="args"></param>
    private void InitializeDIYDetailMenu(MenuCallbackArgs args)
    {
        // Guards go up to level 36. From 36 the tier sentence uses the maximum-tier wording; below
        // that, FormatTierText builds it.
        MBTextManager.SetTextVariable("DIY_Name", character[_currentCharacterIndex].Name);

        var tierText = character[_currentCharacterIndex].Level >= 36
            ? new TextObject("{=adMenuTextDIYTroopTierMax}The troop tier of {DIY_Name} has reached the maximum level, and all equipment is now available for use.").ToString()
            : FormatTierText();

        MBTextManager.SetTextVariable("AD_DIY_Troop_Tier_Text", tierText);
    }
    
    /// <summary>
    /// Format tier text
    /// </summary>
    /// <returns></returns>
    private string FormatTierText()
    {
        // A positive result means kill points are still missing; zero or negative means a surplus,
        // shown as its absolute value. For example, 20 gives "requires 20" and -15 gives "surplus
        // of 15".
        var expNeeded = CalcNextTierNeedExp();
        MBTextManager.SetTextVariable("AD_TIER_VALUE", character[_currentCharacterIndex].Tier);

        if (expNeeded > 0)
        {
            MBTextManager.SetTextVariable("AD_KILL_VALUE", expNeeded);
            return new TextObject("{=adMenuTextDIYTroopTierLess}The troop tier of {DIY_Name} is level {AD_TIER_VALUE}, and {AD_KILL_VALUE} kill points are required to upgrade to the next tier. {newline} Kill points can only be gained by having the guards kill enemies.").ToString();
        }
        else
        {
            MBTextManager.SetTextVariable("AD_KILL_VALUE", -expNeeded);
            return new TextObject("{=adMenuTextDIYTroopTierMore}The troop tier of {DIY_Name} is {AD_TIER_VALUE}, with a surplus of {AD_KILL_VALUE} kill points.{newline}Kill points must be gained by bodyguards killing enemies.").ToString();
        }
    }

    /// <summary>
    /// Handle AbandonUpgrade to back roster
    /// </summary>
    private void AbandonUpgrade()
    {
        // Back troops
        foreach (var troop in upgradeRoster.GetTroopRoster())
            MobileParty.MainParty.MemberRoster.AddToCounts(troop.Character, upgradeRoster.GetTroopCount(troop.Character), false, troop.WoundedNumber, troop.Xp);

        // Cleared after the troops are re-added so that a later confirm cannot count them again.
        upgradeRoster.Clear();
        GameMenu.SwitchToMenu("DIY_detail");
    }
    
    /// <summary>
    /// Applies gender to all four slots, so isFemales needs at least four entries. SetPersona is
    /// called even for a null slot, where it does nothing.
    /// </summary>
    public void SetFemale(bool[] isFemales)
    {
        for (int i = 0; i < character.Length; i++)
        {
            SetPersona(character[i], isFemales[i]);
            if (character[i] is not null)
                character[i].IsFemale = isFemales[i];
        }
    }

    public void SetPersona(CharacterObject character, bool isFemale)
    {
        if (character is not null)
        {
            // A female guard takes the persona of the sword_sister template when that template
            // exists; every other case uses imperial_palatine_guard.
            var template = isFemale && CharacterObject.Find("sword_sister") is not null
                ? CharacterObject.Find("sword_sister")
                : CharacterObject.Find("imperial_palatine_guard");

            // If the chosen template is not found, the persona is left unchanged.
            if (template is not null)
                LogicArms.SetNonPublicField(character, "_persona", template.GetPersona());
        }
    }

    /// <summary>
    /// Stores the result of CloneAsType for the requested equipment type, so a set passed for
    /// civilian use becomes Civilian. Indexes outside 0–3 are ignored.
    /// </summary>
    public void SetEquipment(int which, Equipment equipment, bool isCivilian)
    {
        var castedEquipment = GuardTroopState.CloneAsType(equipment, isCivilian ? Equipment.EquipmentType.Civilian : Equipment.EquipmentType.Battle);

        if (isCivilian)
        {
            switch (which)
            {
                case 0: equipment5 = castedEquipment; break;
                case 1: equipment6 = castedEquipment; break;
                case 2: equipment7 = castedEquipment; break;
                case 3: equipment8 = castedEquipment; break;
            }
        }
        else
        {
            switch (which)
            {
                case 0: equipment1 = castedEquipment; break;
                case 1: equipment2 = castedEquipment; break;
                case 2: equipment3 = castedEquipment; break;
                case 3: equipment4 = castedEquipment; break;
            }
        }
    }
    

    /// <summary>
    /// Any index other than 0–2 reads slot 3, whereas SetEquipment ignores such indexes.
    /// </summary>
    public Equipment GetEquipment(int which, bool isCivilian) => isCivilian
        ? which switch { 0 => equipment5, 1 => equipment6, 2 => equipment7, _ => equipment8 }
        : which switch { 0 => equipment1, 1 => equipment2, 2 => equipment3, _ => equipment4 };

    /// <summary>
    /// Set Character skill points
    /// </summary>
    /// <param name="characterIndex"></param>
    /// <param name="skillObject"></param>
    /// <param name="num"></param>
    public void SetCharacterSkillValue(int characterIndex, SkillObject skillObject, int num)
    {
        // Writes the value into the character's default skill set and mirrors it in the saved
        // SkillValue array so it is restored on load. A skill that is not in skillStringIds
        // changes the character but is not stored.
        if (skillObject is null)
            return;

        var defaultSkillsBefore = character[characterIndex].GetDefaultCharacterSkills();
        var valueBefore = character[characterIndex].GetSkillValue(skillObject);

        // If the character has no default skill set, the character is left unchanged and only a
        // log line records it.
        if (defaultSkillsBefore is not null) defaultSkillsBefore.Skills.SetPropertyValue(skillObject, num);
        else AdLog($"SetCharacterSkillValue: GetDefaultCharacterSkills() returned NULL for charIndex={characterIndex}");

        var valueAfter = character[characterIndex].GetSkillValue(skillObject);
        AdLog($"SetCharacterSkillValue: charIdx={characterIndex} skill={skillObject.StringId} {valueBefore}→{valueAfter} (target={num})");

        // The saved array is updated even when the character could not be changed.
        var index = Array.IndexOf(skillStringIds, skillObject.StringId);
        if (index >= 0)
            GetCharacterSaveData(characterIndex).SkillValue[index] = num;
    }
    
    /// <summary>
    /// Looks the skill up by StringId; an ID that is not in Skills.All passes null to
    /// GetSkillValue.
    /// </summary>
    public int GetSkillValueByStringId(int characterIndex, string skillStringId) => character[characterIndex].GetSkillValue(Skills.All.FirstOrDefault(s => s.StringId == skillStringId));

    /// <summary>
    /// The index is a position in skillStringIds, e.g. 6 → Athletics.
    /// </summary>
    public int GetSkillValueByIndex(int characterIndex, int mySkillIndex) => GetSkillValueByStringId(characterIndex, skillStringIds[mySkillIndex]);
    
        /// <summary>
    /// Show my own hero list
    /// </summary>
    /// <param name="args"></param>
    private void ShowHeroList(MenuCallbackArgs args)
    {
        // Lists every living hero in the campaign, not only the player's clan; each element
        // carries the Hero itself as its identifier.
        var heroList = Hero.AllAliveHeroes.Select(hero => new InquiryElement(
            hero,
            hero.Name.ToString(),
            new CharacterImageIdentifier(CharacterCode.CreateFrom(hero.CharacterObject))
        )).ToList();

        // Exactly one selection is allowed (minimum and maximum 1), so ChangeHeroEquipment can
        // take the first element.
        MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(
            new TextObject("{=AD_ChooseHero}Choose Hero").ToString(),
            new TextObject("{=AD_ChooseHeroDetail}Select the hero whose equipment you want to modify").ToString(),
            heroList, true, 1, 1,
            new TextObject("{=AD_Confirm}Confirm").ToString(),
            new TextObject("{=AD_Cancel}Cancel").ToString(),
            ChangeHeroEquipment, null, "", true
        ), true, false);
    }
    
    /// <summary>
    /// Create a window which is enable to change hero equipment
    /// </summary>
    /// <param name="heroList"></param>
    private void ChangeHeroEquipment(List<InquiryElement> heroList) => _heroDiyEquipment.Create(heroList.First().Identifier as Hero);
    
    /// <summary>
    /// Opens a text input window for naming.
    /// </summary>
    /// <param name="args"></param>
    private void DIYNameConsequence(MenuCallbackArgs args)
    {
            // Unlike the first-time inquiry, this one has a cancel button. Confirming renames
            // whichever slot is currently selected.
            InformationManager.ShowTextInquiry(new TextInquiryData(
            new TextObject("{=adInquiryGiveName}Give Household Guard Name").ToString(),
            new TextObject("{=adInquiryTextInputName}Input Name").ToString(),
            true, true, new TextObject("{=adConfirm}Confirm").ToString(), new TextObject("{=adCancel}Cancel").ToString(),
            name => { InitName(name, _currentCharacterIndex); }, null
        ), false, false);
    }

    /// <summary>
    /// Shared by first-time naming and renaming. It updates the displayed name, renames the
    /// character through reflection on CharacterObject.SetName, refreshes the slot's menu variable
    /// and marks the slot as created, so HandleTroopSelection goes straight to the detail menu next
    /// time.
    /// </summary>
    private void InitName(string name, int index)
    {
        MBTextManager.SetTextVariable("DIY_Name", name);
        Method(typeof(CharacterObject), "SetName").Invoke(character[index], [new TextObject(name)]);

        UpdateTextVariables(index);
        GetCharacterSaveData(index).IsCreated = true;

        GameMenu.SwitchToMenu("DIY_detail");
    }
    
    /// <summary>
    /// Reads CharacterObjSavedData according character number.
    /// </summary>
    /// <param name="characterIndex"></param>
    /// <returns></returns>
    private CharacterObjSavedData GetCharacterSaveData(int characterIndex)
    {
        // Any index above 2 selects the fourth object; callers pass 0–3.
        CharacterObjSavedData result = characterIndex switch
        {
            0 => CharacterObjSavedData1,
            1 => CharacterObjSavedData2,
            2 => CharacterObjSavedData3,
            _ => CharacterObjSavedData4
        };

        // Every access pads arrays that came from older saves, so callers can index any skill
        // position without checking.
        EnsureSavedDataArrays(result);
        return result;
    }

    private static void EnsureSavedDataArrays(CharacterObjSavedData savedData)
    {
        // An array of the wrong length is rebuilt to skillStringIds.Length. Existing values are
        // kept, new skill positions default to 60, and new XP positions default to 0. For example,
        // an 8-entry array gets a ninth value of 60, and a longer array is cut short.
        if (savedData.SkillValue is null || savedData.SkillValue.Length != skillStringIds.Length)
        {
            var newSkillValues = Enumerable.Repeat(60, skillStringIds.Length).ToArray();
            if (savedData.SkillValue is not null)
                Array.Copy(savedData.SkillValue, newSkillValues, Math.Min(savedData.SkillValue.Length, newSkillValues.Length));
            savedData.SkillValue = newSkillValues;
        }

        if (savedData.SkillXPValue is null || savedData.SkillXPValue.Length != skillStringIds.Length)
        {
            var newSkillXpValues = new int[skillStringIds.Length];
            if (savedData.SkillXPValue is not null)
                Array.Copy(savedData.SkillXPValue, newSkillXpValues, Math.Min(savedData.SkillXPValue.Length, newSkillXpValues.Length));
            savedData.SkillXPValue = newSkillXpValues;
        }
    }
    
    /// <summary>
    /// Catch the troop need's kills to next tier.
    /// </summary>
    /// <returns></returns>
    private int CalcNextTierNeedExp()
    {
        var currentLevel = character[_currentCharacterIndex].Level;

        // Tier boundaries are levels 16, 21, 26 and 31; from level 31 on there is no further
        // manual target.
        var nextTier = currentLevel switch
        {
            < 16 => 16,
            < 21 => 21,
            < 26 => 26,
            < 31 => 31,
            _ => -1
        };

        // Returns -1 when there is no next tier; callers treat any value that is not positive as
        // enough kill points.
        if (nextTier == -1) return -1;

        // The total cost of reaching nextTier is the sum of every level from 12 to nextTier, times
        // UpgradeDifficulty; Range(12, nextTier - 11) yields exactly 12..nextTier. For example,
        // level 14 aims at 16: 12+13+14+15+16 = 70, so difficulty 2 needs 140, and with 100 XP
        // saved the result is 40.
        var needExp = Enumerable.Range(12, nextTier - 11).Sum(i => i * ConfigManager.Instance.Config.UpgradeDifficulty);
        return needExp - GetCharacterSaveData(_currentCharacterIndex).XP;
    }
    
    /// <summary>
    /// Get upgrade cost.
    /// </summary>
    /// <returns></returns>
    private int GetUpgradeCost() => upgradeRoster.TotalManCount * character[_currentCharacterIndex].Tier * 1000;

    /// <summary>
    /// Handle upgrade to selected troops.
    /// </summary>
    /// <param name="args"></param>
    private void UpgradeConfirmConsequence(MenuCallbackArgs args)
    {
        // Take the money of hero.
        GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, GetUpgradeCost(), false);
        // Consumes the held troops. The party gains as many guards as were selected, with the same
        // number wounded, after the cost (selected men × guard tier × 1000, e.g. 4 × 3 × 1000 =
        // 12000) has been paid. The XP of the selected troops is not carried over.
        MobileParty.MainParty.MemberRoster.AddToCounts(character[_currentCharacterIndex], upgradeRoster.TotalManCount, false, upgradeRoster.TotalWounded);
        // Display message about number of upgraded troops
        ArmsDealer.Utils.ADInfo.Display("{=strUpgradeInfo}{AD_VALUE} elite troops have been promoted to the Guard", upgradeRoster.TotalManCount.ToString());
        // roster clear
        upgradeRoster.Clear();
        GameMenu.SwitchToMenu("DIY_detail");
    }

    /// <summary>
    /// Catching current DIY troop members count.
    /// </summary>
    /// <returns></returns>
    private int GetCurrentDIYTroopNum()
    {
        // TroopRosterElement is a struct, so when the guard is absent FirstOrDefault yields an
        // element with a null Character, and the count is 0.
        var troopRosterElement = MobileParty.MainParty.MemberRoster.GetTroopRoster()
            .FirstOrDefault(t => t.Character is not null && t.Character.StringId.Equals(AD_DIY_TROOP_ID[_currentCharacterIndex]));
        return troopRosterElement.Character is not null ? troopRosterElement.Number : 0;
    }
    
    /// <summary>
    /// setting option about equipment.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool DIYEquipmentCondition(MenuCallbackArgs args)
    {
        // The equipment editor is offered only when at least one guard of this slot is in the main
        // party.
        args.optionLeaveType = GameMenuOption.LeaveType.Trade;
        var hasTroop = GetCurrentDIYTroopNum() > 0;
        return MenuHelper.SetOptionProperties(args, hasTroop, !hasTroop, new TextObject("{=strDIYTroopsNoMembers}Your bodyguard troop has no members"));
    }

    /// <summary>
    /// about Upgrade button option condition
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool UpgradeConfirmCondition(MenuCallbackArgs args)
    {
        var cost = GetUpgradeCost();
        // Shortfall used in the tooltip. It is negative when the player can already pay, but it is
        // shown only when gold is short.
        MBTextManager.SetTextVariable("AD_Extra_Cost", cost - Hero.MainHero.Gold);

        // Needs both enough gold and at least one selected troop. An empty selection takes
        // priority over the gold message in the tooltip.
        bool canUpgrade = Hero.MainHero.Gold >= cost && upgradeRoster.Count > 0;
        var tooltip = canUpgrade ? null :
                      upgradeRoster.Count == 0 ? new TextObject("{=strNullChoice}No troop selected for upgrade") :
                      new TextObject("{=strCannotPayMoney}You still need {AD_Extra_Cost}{GOLD_ICON}");

        args.optionLeaveType = GameMenuOption.LeaveType.Continue;
        return MenuHelper.SetOptionProperties(args, canUpgrade, !canUpgrade, tooltip);
    }
    
        /// <summary>
    /// Open a select list window to show skills, the skill which can accepted that I want to let selected hero train, you can choose that skill.
    /// </summary>
    /// <param name="args"></param>
    private void TrainDIYConsequence(MenuCallbackArgs args)
    {
        // Offers only those skills from skillStringIds that exist in Skills.All. The text
        // variables are global, so each label is built right after its two variables are set.
        var vlist = skillStringIds
            .Where(skillId => Skills.All.Any(s => s.StringId == skillId))
            .Select(skillId =>
            {
                var skill = Skills.All.FirstOrDefault(s => s.StringId == skillId);
                MBTextManager.SetTextVariable("AD_Skill_Level", character[_currentCharacterIndex].GetSkillValue(skill).ToString());
                MBTextManager.SetTextVariable("AD_Skill_Name", skill.Name.ToString());
                return new InquiryElement(skillId, new TextObject("{=adInquiryItemTrainSkill}{AD_Skill_Name} (Current Level: {AD_Skill_Level})").ToString(), null);
            })
            .ToList();

        // With no valid skills, no inquiry is shown.
        if (vlist.Count == 0) return;

        MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=adInquiryTrainMyTroop}Please select a training skill").ToString(), "", vlist, true, 1, 1, new TextObject("{=adConfirm}DONE").ToString(), "", TrainDoneLogic, null, "", false), false, false);
    }

    private void TrainDoneLogic(List<InquiryElement> elements)
    {
        // An empty confirmation changes nothing and does not switch menus.
        if (!elements.Any()) return;

        var skillId = elements.First().Identifier as string;
        var skill = Skills.All.FirstOrDefault(s => s.StringId.Equals(skillId));
        var skillValueNow = character[_currentCharacterIndex].GetSkillValue(skill);

        MBTextManager.SetTextVariable("DIY_Name", character[_currentCharacterIndex].Name.ToString());

        // Adds a flat 10 only while the current value is below TroopSkillLevelLimit, so the result
        // can pass the limit by up to 9 (limit 200, value 195 → 205).
        if (skillValueNow < ArmsDealer.Configs.ConfigManager.Instance.Config.TroopSkillLevelLimit)
        {
            var skillValuePost = skillValueNow + 10;
            MBTextManager.SetTextVariable("AD_VALUE1", skillValueNow);
            MBTextManager.SetTextVariable("AD_VALUE2", skillValuePost);
            SetCharacterSkillValue(_currentCharacterIndex, skill, skillValuePost);

            // Show message "Mytroop skill level increase from x to xx"
            ArmsDealer.Utils.ADInfo.Display("{=strSkillLevelUp}{DIY_Name}'s {AD_VALUE} skill has increased from {AD_VALUE1} to {AD_VALUE2}", skill.Name.ToString());
            // training cost
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, 10000, false);
            // Starts the cooldown that TrainDIYCondition checks. Only a successful training
            // records it, so a capped skill costs no gold and starts no wait.
            _trainTime[_currentCharacterIndex] = CampaignTime.Now;
        }
        else
        {
            // Show message "Your troop skill is limited."
            ArmsDealer.Utils.ADInfo.Display("{=strSkillLevelUpFail}{DIY_Name}'s {AD_VALUE} skill has reached the limit and cannot be increased", skill.Name.ToString());
        }
        
        GameMenu.SwitchToMenu("DIY_detail");
    }

    private bool TrainDIYCondition(MenuCallbackArgs args)
    {
        args.optionLeaveType = GameMenuOption.LeaveType.Craft;
        
        // With no guards of this slot in the party, training is disabled before cost or cooldown
        // are checked.
        if (GetCurrentDIYTroopNum() == 0)
            return MenuHelper.SetOptionProperties(args, false, true, new TextObject("{=strDIYTroopsNoMembers}Your guard troop has no members"));

        MBTextManager.SetTextVariable("AD_Extra_Cost", 10000 - Hero.MainHero.Gold);
        bool canAfford = Hero.MainHero.Gold >= 10000;
        TextObject tooltip = new TextObject("{=strCannotPayMoney}You still need {AD_Extra_Cost}{GOLD_ICON}");

        // The cooldown is checked only when the player can pay, so the gold message wins when both
        // apply. A stored time later than now gives a negative elapsed value and does not block.
        if (canAfford && _trainTime[_currentCharacterIndex].ElapsedHoursUntilNow < ConfigManager.Instance.Config.TrainCooldown && _trainTime[_currentCharacterIndex].ElapsedHoursUntilNow >= 0f) 
        {
            // Remaining hours are rounded up; for example, a 24-hour cooldown with 10.5 hours
            // elapsed shows 14.
            MBTextManager.SetTextVariable("AD_Remain_hours", Math.Ceiling(ConfigManager.Instance.Config.TrainCooldown - _trainTime[_currentCharacterIndex].ElapsedHoursUntilNow));
            tooltip = new TextObject("{=strRemainHours}Available in approximately {AD_Remain_hours} hours");
            canAfford = false;
        }

        return MenuHelper.SetOptionProperties(args, canAfford, !canAfford, tooltip);
    }
    
    /// <summary>
    /// Open GUI
    /// </summary>
    private void OpenUpgradeGUI()
    {
        // Resets the cost text so that closing the screen without picking anyone shows the
        // no-selection message.
        MBTextManager.SetTextVariable("AD_Cost_Info", new TextObject("{=strNullChoice}No troop selected for upgrade"));
        var promotionScreenHandler = new PartyScreenLogic();

        // The main party is the right side and an empty dummy roster is the left; troops moved to
        // the left become the promotion selection. TroopTransferableDelegate limits what can move:
        // not a hero, not this guard type, and a tier at least the guard's tier or at least 5.
        var partyScreenData = new PartyScreenLogicInitializationData
        {
            RightOwnerParty = PartyBase.MainParty,
            RightMemberRoster = PartyBase.MainParty.MemberRoster,
            RightPrisonerRoster = PartyBase.MainParty.PrisonRoster,
            RightLeaderHero = PartyBase.MainParty.LeaderHero,
            RightPartyMembersSizeLimit = PartyBase.MainParty.PartySizeLimit,
            RightPartyPrisonersSizeLimit = PartyBase.MainParty.PrisonerSizeLimit,
            LeftMemberRoster = TroopRoster.CreateDummyTroopRoster(),
            LeftPrisonerRoster = TroopRoster.CreateDummyTroopRoster(),
            LeftPartyName = new TextObject("{=AD_level_troop}Promote the Household Guard"),
            RightPartyName = new TextObject("{=uQgNPJnc}Manage Troops"),
            TroopTransferableDelegate = TroopTransferableDelegate,
            PartyPresentationDoneButtonDelegate = UpgradeConsequence,
            Header = new TextObject("{=AD_level_troop}Promote the Household Guard"),
            IsDismissMode = true,
            IsTroopUpgradesDisabled = true,
            MemberTransferState = PartyScreenLogic.TransferState.Transferable,
            PrisonerTransferState = PartyScreenLogic.TransferState.NotTransferable,
            AccompanyingTransferState = PartyScreenLogic.TransferState.NotTransferable
        };

        promotionScreenHandler.Initialize(partyScreenData);
        var partyState = Game.Current.GameStateManager.CreateState<PartyState>();
        partyState.PartyScreenLogic = promotionScreenHandler;
        partyState.PartyScreenMode = PartyScreenMode.TroopsManage;

        // Pushing the party state opens the screen; UpgradeConsequence runs when the player
        // confirms it.
        Game.Current.GameStateManager.PushState(partyState);
    }

    /// <summary>
    /// Troops that can be moved to the promotion side
    /// </summary>
    /// <param name="character"></param>
    private bool TroopTransferableDelegate(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty) => !character.IsHero && !character.StringId.Equals(AD_DIY_TROOP_ID[_currentCharacterIndex]) && (character.Tier >= this.character[_currentCharacterIndex].Tier || character.Tier >= 5);

    /// <summary>
    /// upgrade roster check
    /// </summary>
    /// <param name="leftMemberRoster"></param>
    /// <param name="leftPrisonRoster"></param>
    /// <param name="rightMemberRoster"></param>
    /// <param name="rightPrisonRoster"></param>
    /// <param name="takenPrisonerRoster"></param>
    /// <param name="releasedPrisonerRoster"></param>
    /// <param name="isForced"></param>
    /// <param name="leftParty"></param>
    /// <param name="rightParty"></param>
    /// <returns></returns>
    private bool UpgradeConsequence(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty = null, PartyBase rightParty = null)
    {
        // Handling of the prison
        if (!releasedPrisonerRoster.IsEmpty())
        {
            // Prisoner changes made on the same screen are applied through the standard release
            // and capture actions.
            EndCaptivityAction.ApplyByReleasedByChoice(releasedPrisonerRoster);
        }

        if (!takenPrisonerRoster.IsEmpty())
        {
            TakePrisonerAction.ApplyByTakenFromPartyScreen(takenPrisonerRoster);
        }

        // Rebuilt from scratch each time the screen is confirmed, so only the latest selection
        // counts.
        upgradeRoster.Clear();

        foreach (var troop in leftMemberRoster.GetTroopRoster())
        {
            upgradeRoster.Add(troop);
        }

        // The cost sentence joins two translated fragments with the raw count and cost; for
        // example, 3 men for a tier-4 guard cost 12000.
        if (upgradeRoster.Count > 0)
            MBTextManager.SetTextVariable("AD_Cost_Info", new TextObject(new TextObject("{=AD_ChooseElite}This time, we will select").ToString() + $"{upgradeRoster.TotalManCount}" + new TextObject("{=AD_EliteSelection} elite soldiers to become the guard, and they will undergo special training and loyalty education, which will cost").ToString() + $"{GetUpgradeCost()}" + "{GOLD_ICON}"));

        // Returning true accepts the screen result.
        return true;
    }
    
    /// <summary>
    /// button only enabled when the troops can be upgrade
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool UpgradeClickCondition(MenuCallbackArgs args)
    {
        args.optionLeaveType = GameMenuOption.LeaveType.Continue;
        // Uses the same rule as TroopTransferableDelegate, so the option is enabled exactly when
        // the screen would let at least one troop move. For example, a tier-6 guard still accepts
        // tier-5 troops through the second clause.
        bool hasUpgradable = MobileParty.MainParty.MemberRoster.GetTroopRoster().Any(t => !t.Character.IsHero && !t.Character.StringId.Equals(AD_DIY_TROOP_ID[_currentCharacterIndex]) && (t.Character.Tier >= character[_currentCharacterIndex].Tier || t.Character.Tier >= 5));
        return MenuHelper.SetOptionProperties(args, hasUpgradable, !hasUpgradable, new TextObject("{=strCannotUpgrade}There are no elite troops in your party that can be upgraded!"));
    }

    /// <summary>
    /// Open native creating my troop window.
    /// </summary>
    /// <param name="args"></param>
    private void DIYFaceConsequence(MenuCallbackArgs args)
    {
        FaceGen.ShowDebugValues = true;
        // Edits the guard CharacterObject itself, which every troop of this slot refers to.
        ScreenManager.PushScreen(ViewCreator.CreateMBFaceGeneratorScreen(character[_currentCharacterIndex]));
    }

    /// <summary>
    /// Native edit my troop window opener.
    /// </summary>
    /// <param name="hero"></param>
    public void Edit(Hero hero)
    {
        // A hero without a CharacterObject is ignored.
        if (hero.CharacterObject is not null)
        {
            FaceGen.ShowDebugValues = true;
            ScreenManager.PushScreen(ViewCreator.CreateMBFaceGeneratorScreen(hero.CharacterObject));
        }
    }

    /// <summary>
    /// Turn availability of options off if condition unmet.
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool DIYTroopsConditon(MenuCallbackArgs args)
    {
        args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
        // Unless IgnoreManagerCondition is set, a settlement that the player's clan does not own
        // gets the option turned off, with an explanatory tooltip.
        if (!ConfigManager.Instance.Config.IgnoreManagerCondition && Settlement.CurrentSettlement.OwnerClan != Clan.PlayerClan)
        {
            return MenuHelper.SetOptionProperties(args, false, true, new TextObject("{=adMenuTipsOnlyPlayerSettlement}You can only manage guard troops in your own settlements"));
        }
        return MenuHelper.SetOptionProperties(args, true, true);
    }
    
    /// <summary>
    /// Only used in GameMenus
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool ResumeIcon(MenuCallbackArgs args)
    {
        // Shared condition for every Resume and Abandon option; it only sets the leave icon.
        args.optionLeaveType = GameMenuOption.LeaveType.Leave;
        return true;
    }
    
    /// <summary>
    /// Apply new MyTroops Tag
    /// </summary>
    public void UpdateMyTroopsTag(int index)
    {
        // Derives the mounted and ranged flags from the battle set only: a filled horse slot makes
        // the guard mounted, and a bow or crossbow makes it ranged. Thrown weapons do not count as
        // ranged here.
        var character = this.character[index];
        var equipment = GetEquipment(index, false);

        bool isMounted = !equipment.Horse.IsEmpty;
        bool isRanged = equipment.HasWeaponOfClass(WeaponClass.Bow) || equipment.HasWeaponOfClass(WeaponClass.Crossbow);

        LogicArms.SetNonPublicField(character, "_isMounted", isMounted);
        LogicArms.SetNonPublicField(character, "_isRanged", isRanged);

        // For example, a horse plus a crossbow gives group 3, HorseArcher; no horse and no bow
        // gives group 0, Infantry.
        var (formationGroup, formationClass) = (isMounted, isRanged) switch
        {
            (false, false) => (0, FormationClass.Infantry),
            (false, true) => (1, FormationClass.Ranged),
            (true, false) => (2, FormationClass.Cavalry),
            (true, true) => (3, FormationClass.HorseArcher)
        };

        character.DefaultFormationGroup = formationGroup;
        // Set through reflection with AccessTools.Property on the base class.
        Property(typeof(BasicCharacterObject), "DefaultFormationClass").SetValue(character, formationClass);
    }

    /// <summary>
    /// Add soldier kill count to Skill Exp
    /// </summary>
    /// <param name="killCount"></param>
    /// <param name="characterIndex"></param>
    public void GainExp(int killCount, int characterIndex)
    {
        // The kill count feeds two pools: the slot's XP total, which UpdateCharacterLevel turns
        // into levels, and per-skill XP for each weapon slot on the character's current equipment,
        // which ProcessSkillLevelUp turns into skill values.
        try
        {
            var savedData = GetCharacterSaveData(characterIndex);
            // Added before anything else, so kill points count toward level even when no weapon
            // skill gains XP.
            savedData.XP += killCount;

            var myEquipments = character[characterIndex].Equipment;
            // Tracks the last weapon skill found; -1 means no recognised weapon, which skips
            // Athletics, Riding and the skill level-up pass.
            var j = -1;
            
            // Iterate through the weapon slots
            for (var i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; i++)
            {
                // Zero or negative kills give no skill XP; breaking here leaves j at -1, which
                // also skips Athletics and Riding.
                if (killCount <= 0) break;
                
                var element = myEquipments[i];
                if (element.IsEmpty || element.Item is null) continue;

                // Each slot is credited on its own, so a bow plus a stack of arrows gives Bow XP
                // twice. Shields and other item types map to -1.
                var skillIndex = element.Item.ItemType switch
                {
                    ItemObject.ItemTypeEnum.OneHandedWeapon => 0,
                    ItemObject.ItemTypeEnum.TwoHandedWeapon => 1,
                    ItemObject.ItemTypeEnum.Polearm => 2,
                    ItemObject.ItemTypeEnum.Bow => 3,
                    ItemObject.ItemTypeEnum.Arrows => 3,
                    ItemObject.ItemTypeEnum.Crossbow => 4,
                    ItemObject.ItemTypeEnum.Bolts => 4,
                    ItemObject.ItemTypeEnum.Thrown => 5,
                    _ => -1
                };

                if (skillIndex < 0) continue;

                j = skillIndex;
                // Only skills strictly above the limit get no XP; a skill exactly at the limit
                // still gains.
                if (GetSkillValueByIndex(characterIndex, skillIndex) > ArmsDealer.Configs.ConfigManager.Instance.Config.TroopSkillLevelLimit) continue;
                AddSkillXp(characterIndex, skillIndex, killCount);
            }
            var hasHorse = !myEquipments.Horse.IsEmpty;

            // Athletics (6), and Riding (7) only with a horse, gain the kill XP once per call
            // rather than once per weapon.
            if (j != -1)
            {
                // Train Athletics
                if (GetSkillValueByIndex(characterIndex, 6) <= ArmsDealer.Configs.ConfigManager.Instance.Config.TroopSkillLevelLimit)
                    AddSkillXp(characterIndex, 6, killCount);

                // Train Riding
                if (hasHorse && GetSkillValueByIndex(characterIndex, 7) <= ArmsDealer.Configs.ConfigManager.Instance.Config.TroopSkillLevelLimit)
                    AddSkillXp(characterIndex, 7, killCount);

                // Although it is passed the last matched skill index, ProcessSkillLevelUp scans
                // every skill.
                ProcessSkillLevelUp(characterIndex, j);
            }
            // Runs even when no weapon matched, so kill points alone can still change the level.
            UpdateCharacterLevel(characterIndex);
        }
        catch (Exception ex)
        {
            LogicArms.Instance.ShowException(ex, "Error in GainExp");
        }
    }
     /// <summary>
     /// Turns banked skill XP into skill levels; each step costs XP equal to the current level. For
     /// example, level 60 with 130 XP: 130 → 70 at 61, then 70 → 9 at 62, and 9 is not above 62, so
     /// the skill becomes 62 with 9 XP left.
     /// </summary>
     private void ProcessSkillLevelUp(int characterIndex, int skillIndex)
    {
        MBTextManager.SetTextVariable("DIY_Name", character[characterIndex].Name.ToString());
        // This message appears on every call, whether or not any skill actually goes up.
        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strGetSkillExp}{DIY_Name} has gained weapon skill experience by killing enemies").ToString(), Colors.Green));

        var savedData = GetCharacterSaveData(characterIndex);
        for (var i = 0; i < savedData.SkillXPValue.Length; i++)
        {
            var skillLevel = GetSkillValueByIndex(characterIndex, i);
            var leveledUp = false;
            
            // Strictly greater: XP equal to the current level stays banked for later.
            while (savedData.SkillXPValue[i] > skillLevel)
            {
                savedData.SkillXPValue[i] -= skillLevel;
                skillLevel++;
                leveledUp = true;
            }

            if (leveledUp)
            {
                var skillObject = Skills.All.FirstOrDefault(s => s.StringId == skillStringIds[i]);
                // Saved through SetCharacterSkillValue so the new value persists. The message
                // reports only the last single step, e.g. 61 → 62 even after two steps.
                SetCharacterSkillValue(characterIndex, skillObject, skillLevel);
                MBTextManager.SetTextVariable("AD_VALUE1", skillLevel - 1);
                MBTextManager.SetTextVariable("AD_VALUE2", skillLevel);
                ArmsDealer.Utils.ADInfo.Display("{=strSkillLevelUp}{DIY_Name}'s {AD_VALUE} skill has increased from {AD_VALUE1} to {AD_VALUE2}", skillObject.Name.ToString());
            }
        }
    }

    /// <summary>
    /// Update the character's level based on their XP and configuration.
    /// </summary>
    private void UpdateCharacterLevel(int characterIndex)
    {
        // Levels above 36 are left alone; at exactly 36 the while loop cannot advance any further.
        if (character[characterIndex].Level > 36)
            return;

        var xpNeeded = 0;
        // The start level comes from the tier as tier × 5 + 6, e.g. tier 2 → 16, matching the
        // boundaries in CalcNextTierNeedExp.
        var level = character[characterIndex].Tier * 5 + 6;
        var isUpgraded = false;

        // xpNeeded becomes the cumulative cost of levels 12 up to the start level; level 11 and
        // below cost nothing, so a start at 11 needs 0.
        for (var lv = level; lv > 11; lv--)
        {
            xpNeeded += lv * ArmsDealer.Configs.ConfigManager.Instance.Config.UpgradeDifficulty;
        }

        // Each step requires XP to exceed the cost including the next level. Example with
        // difficulty 1 and tier 2: the start is 16, needing 70. With 100 XP, 100 > 70 + 17 raises
        // the level to 17 (cost 87); then 100 > 87 + 18 fails, so the target is 17.
        while (GetCharacterSaveData(characterIndex).XP > xpNeeded + (level + 1) * ArmsDealer.Configs.ConfigManager.Instance.Config.UpgradeDifficulty && level < 36)
        {
            level += 1;
            xpNeeded += level * ArmsDealer.Configs.ConfigManager.Instance.Config.UpgradeDifficulty;
            isUpgraded = true;
        }

        MBTextManager.SetTextVariable("DIY_Name", character[characterIndex].Name.ToString());

        // Entered when the start level is already paid for or the loop advanced; otherwise the
        // else branch reports the shortfall.
        if (GetCharacterSaveData(characterIndex).XP >= xpNeeded || isUpgraded)
        {
            // With auto-upgrade, the level is applied to the character and saved. Otherwise
            // readiness is only announced for targets up to 31, and HandoperatedConsequence makes
            // the change.
            if (ArmsDealer.Configs.ConfigManager.Instance.Config.AutoUpgrade)
            {
                MBTextManager.SetTextVariable("AD_Origin_Level_Value", character[characterIndex].Level);
                character[characterIndex].Level = level;
                GetCharacterSaveData(characterIndex).Level = level;
                MBTextManager.SetTextVariable("AD_Now_Level_Value", level);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strLevelUp}{DIY_Name}'s level has increased from {AD_Origin_Level_Value} to {AD_Now_Level_Value}").ToString(), Colors.Green));

                // These levels are the tier starts, where more equipment becomes customisable.
                if (level is 6 or 11 or 16 or 21 or 26 or 31)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strUnlockNewEquipment}Due to {DIY_Name}'s level increase, more equipment can now be customized").ToString(), Colors.Green));
                }
            }
            else if (level <= 31)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adCanLevelUp}{DIY_Name} is ready to level up").ToString(), Colors.Green));
            }
        }
        else if (GetCharacterSaveData(characterIndex).XP < xpNeeded || isUpgraded)
        {
            // Shortfall against the cost of the start level; for example, 70 needed with 50 XP
            // gives 20.
            MBTextManager.SetTextVariable("AD_Level_Up_Need_More_Xp", xpNeeded - GetCharacterSaveData(characterIndex).XP);
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strLevelUpNeedMoreXp}{DIY_Name} needs {AD_Level_Up_Need_More_Xp} more kill points to level up").ToString()));
        }
    }
    
    /// <summary>
    /// Transform CharacterObject to CharacterObjSavedData
    /// </summary>
    /// <param name="characterObject"></param>
    /// <param name="savedData"></param>
    private void TransformCharacterObjToSavedData(CharacterObject characterObject, CharacterObjSavedData savedData)
    {
        // Copies only gender, level, name and skill values. IsCreated, XP and SkillXPValue already
        // live on the saved-data object and are left unchanged.
        savedData.IsFemale = characterObject.IsFemale;
        savedData.Level = characterObject.Level;
        savedData.Name = characterObject.Name.ToString();
        // A fresh zeroed array, so any skillStringIds entry that is not in Skills.All is stored as
        // 0.
        savedData.SkillValue = new int[skillStringIds.Length];
        foreach (var skill in Skills.All)
        {
            var index = Array.IndexOf(skillStringIds, skill.StringId);
            if (index >= 0)
                savedData.SkillValue[index] = characterObject.GetSkillValue(skill);
        }
    }

    /// <summary>
    /// Transform CharacterObjSavedData to CharacterObject
    /// </summary>
    /// <param name="savedData"></param>
    /// <param name="characterObject"></param>
    private void TransformSavedDataToCharacterObj(CharacterObjSavedData savedData, CharacterObject characterObject)
    {
        // Pads the arrays first so the loop below can index every skill position.
        EnsureSavedDataArrays(savedData);

        // A slot that was never named keeps the character's built-in values entirely.
        if (!savedData.IsCreated)
        {
            AdLog("TransformSavedDataToChar: SKIP char=" + characterObject.StringId + ", IsCreated=false");
            return;
        }
            
        AdLog($"TransformSavedDataToChar: restoring {characterObject.StringId}, level={savedData.Level}");
        characterObject.IsFemale = savedData.IsFemale;
        
        // An empty saved name keeps the character's current name.
        if (!string.IsNullOrEmpty(savedData.Name))
            Method(typeof(CharacterObject), "SetName").Invoke(characterObject, [new TextObject(savedData.Name)]);
        
        // Only set level if it's a valid positive number, otherwise keep the current level
        if (savedData.Level > 0)
            characterObject.Level = savedData.Level;

        // Skill values are written into the default skill set; when it is null they cannot be
        // applied, and only the log records it.
        var skills = characterObject.GetDefaultCharacterSkills();
        if (skills is null)
            AdLog("TransformSavedDataToChar: GetDefaultCharacterSkills() returned NULL!");
        for (var i = 0; i < skillStringIds.Length; i++)
        {
            var skillObject = Skills.All.FirstOrDefault(s => s.StringId == skillStringIds[i]);
            if (skillObject is not null)
            {
                var valBefore = characterObject.GetSkillValue(skillObject);
                skills?.Skills.SetPropertyValue(skillObject, savedData.SkillValue[i]);
                var valAfter = characterObject.GetSkillValue(skillObject);
                AdLog($"  restore [{skillStringIds[i]}]: saved={savedData.SkillValue[i]} old={valBefore} new={valAfter}");
            }
        }
    }

    /// <summary>
    /// Add to proficiencies after each win
    /// </summary>
    /// <param name="killCount"></param>
    /// <param name="characterIndex"></param>
    private void AddSkillXp(int characterIndex, int skillIndex, int killCount)
    {
        // Each kill is worth 3 skill XP, doubled at level 36: 5 kills give 15, or 30 at level 36.
        int expMultiplier = character[characterIndex].Level == 36 ? 2 : 1;
        GetCharacterSaveData(characterIndex).SkillXPValue[skillIndex] += killCount * 3 * expMultiplier;
    }
    
    /// <summary>
    /// Upgrade specific DIY troop by using XP from Kills
    /// </summary>
    /// <param name="args"></param>
    private void HandoperatedConsequence(MenuCallbackArgs args)
    {
        // XP stays as it is: CalcNextTierNeedExp counts every tier's cost from level 12.
        var c = character[_currentCharacterIndex];
        // Raises the level straight to the next tier start, e.g. 18 → 21; HandoperatedCondition
        // has already required enough kill points.
        var currentLevel = character[_currentCharacterIndex].Level;
        
        var newLevel = currentLevel switch
        {
            < 16 => 16,
            < 21 => 21,
            < 26 => 26,
            < 31 => 31,
            _ => character[_currentCharacterIndex].Level
        };

        c.Level = newLevel;
        // The saved level must follow the character's level, or TransformSavedDataToCharacterObj
        // would restore the old one on load.
        GetCharacterSaveData(_currentCharacterIndex).Level = character[_currentCharacterIndex].Level;
        GameMenu.SwitchToMenu("DIY_detail");
    }
    
    /// <summary>
    /// Create manual upgrade option when able to upgrade
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool HandoperatedCondition(MenuCallbackArgs args)
    {
        // Condition checks
        if (ConfigManager.Instance.Config.AutoUpgrade || character[_currentCharacterIndex].Level >= 31)
            return false;

        args.optionLeaveType = GameMenuOption.LeaveType.Continue;

        var nextTierNeedExp = CalcNextTierNeedExp();
        // A positive value means kill points are still short; the option is then turned off with
        // the missing amount, e.g. 40 more kill points.
        if (nextTierNeedExp > 0)
        {
            MBTextManager.SetTextVariable("AD_Need_XP_To_Handoperation_Upgrade", nextTierNeedExp);
            return MenuHelper.SetOptionProperties(args, false, true, new TextObject("{=adCanNotHandoperationUpgrade}{AD_Need_XP_To_Handoperation_Upgrade} more kill points are required to upgrade"));
        }

        return MenuHelper.SetOptionProperties(args, true, true);
    }
}
