/*
 * Maintains three player-defined troop types and the town-keep menus that manage them. On session
 * launch each troop is built from the imperial_palatine_guard entry in the sandbox NPC character
 * XML. The saved name, gender, equipment, skills, face, level and experience are then laid over
 * it, and all of that state is saved and restored through SyncData. Every per-troop field is a
 * three-slot array or list triple, and `_index` picks the slot that menu callbacks, the
 * party-screen upgrade and training act on. GainExp is called from outside with a kill count. It
 * turns kills into weapon-skill experience, raises skills and reports or applies level-ups against
 * the configured difficulty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using System.Text;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using ArmsDealer.Utils;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using Helpers;
using HarmonyLib;

namespace ArmsDealer
{
    /// <summary>
    /// Campaign behaviour holding the three custom troops; the constructor publishes itself through
    /// the static `instance` so other code can reach the single live copy.
    /// </summary>
    class MainTroopLogic : CampaignBehaviorBase
    {
        public static MainTroopLogic instance;
        private List<string> innerTexts = new List<string>();
        /// <summary>
        /// Fresh character objects made when the behaviour is constructed, so
        /// MBObjectManager.Instance must already exist by then; InitTroop may swap a slot for an
        /// already registered object with the same id.
        /// </summary>
        public CharacterObject[] character=
        {
            MBObjectManager.Instance.CreateObject<CharacterObject>(),
            MBObjectManager.Instance.CreateObject<CharacterObject>(),
             MBObjectManager.Instance.CreateObject<CharacterObject>()
        };
        /// <summary>
        /// Starting level of every custom troop and the exclusive lower bound of the experience
        /// sums: costs count levels 12 and up, so a troop at level 11 has paid nothing yet.
        /// </summary>
        public const int initLevel = 11;
        /// <summary>
        /// String ids given to the three troops; slot i of every other array belongs to the
        /// character registered under AD_DIY_TROOP_ID[i].
        /// </summary>
        public static string[] AD_DIY_TROOP_ID = { "自定义兵种", "自定义兵种1", "自定义兵种2" };
        /// <summary>
        /// Default display names, replaced by InitName and saved under the Names key.
        /// </summary>
        String[] _name = { "一号亲卫", "二号亲卫", "三号亲卫" };
        bool[] _isFemale = new bool[] {false,false,false};
        /// <summary>
        /// Last time each troop was trained; CampaignTime.Zero means never, which leaves the
        /// elapsed time far past any cooldown.
        /// </summary>
        CampaignTime[] _trainTime = { CampaignTime.Zero, CampaignTime.Zero, CampaignTime.Zero };
        /// <summary>
        /// Serialized face strings per troop; an empty string tells InitTroop to capture the
        /// template's own face instead of applying one.
        /// </summary>
        public String[] properties = { String.Empty, String.Empty, String.Empty };
        public ItemRoster roster = new ItemRoster();
        /// <summary>
        /// Helper that performs the equipment step for the selected troop when the equipment menu
        /// is confirmed.
        /// </summary>
        public DIYEquipment myTroop = new DIYEquipment();
        /// <summary>
        /// Battle and civilian equipment lists per troop, filled with one of each by InitTroop when
        /// empty and persisted by SyncData.
        /// </summary>
        public List<Equipment> equipment1 = new List<Equipment>();
        public List<Equipment> equipment2 = new List<Equipment>();
        public List<Equipment> equipment3 = new List<Equipment>();
        //技能
        public int[] skillValue1 = new int[8];
        /// <summary>
        /// Together with skillValue1 above, the stored skill levels per troop, indexed 0–7 in the
        /// same order as SkillObject.GetSkill; a zero in slot 0 marks a troop whose skills were
        /// never set.
        /// </summary>
        public int[] skillValue2 = new int[8];
        public int[] skillValue3 = new int[8];
        /// <summary>
        /// Progress toward the next point of each weapon skill; GainExp spends it level by level,
        /// so it stays below the skill value after each call.
        /// </summary>
        public int[] skillXpValue1 = new int[8];
        public int[] skillXpValue2 = new int[8];
        public int[] skillXpValue3 = new int[8];
        /// <summary>
        /// Set once a troop has been named; until then choosing its menu entry asks for a name
        /// instead of opening the detail menu.
        /// </summary>
        public bool[] hasCreateMyTroop = new bool[3];
        /// <summary>
        /// Troops moved out of the main party on the upgrade party screen, held until the cost is
        /// confirmed or abandoned.
        /// </summary>
        public TroopRoster upgradeRoster = new TroopRoster(null);
        /// <summary>
        /// Saved levels, kept equal to character[i].Level by every code path that changes the level
        /// so the value survives a reload.
        /// </summary>
        public int[] level = { 11, 11, 11 };
        /// <summary>
        /// Accumulated kill count per troop; it only grows and is compared against cumulative
        /// costs, never reduced on level-up.
        /// </summary>
        public int[] xp = new int[3];
        /// <summary>
        /// Slot the menus currently work on; each troop entry in DIY_Which sets it before any
        /// detail option runs.
        /// </summary>
        public int _index = 0;

        public MainTroopLogic()
        {
            instance = this;
            // Labels for weapon skills 0–5, in the same order and with the same text GetSkillText
            // returns, used by GainExp when a skill rises.
            innerTexts.Add("单手");
            innerTexts.Add("双手");
            innerTexts.Add("长杆");
            innerTexts.Add("弓");
            innerTexts.Add("弩");
            innerTexts.Add("投掷");
        }

        /// <summary>
        /// Assigning the whole array also writes each name into the matching character's private
        /// _basicName, so the array needs at least as many entries as `character`.
        /// </summary>
        public String[] Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                for (int i = 0; i < character.Length; i++)
                {
                    // The character's display name comes from this private field, so a changed
                    // name shows at once without rebuilding the troop.
                    LogicArms.SetNotPublicVar(character[i], "_basicName", new TextObject(_name[i]));
                }
            }
        }
        public bool[] IsFemale
        {
            get
            {
                return _isFemale;
            }
            set
            {
                // The persona is set before the gender flag; each slot of the new array is applied
                // to the character with the same index.
                _isFemale = value;
                for (int i = 0; i < character.Length; i++)
                {
                    SetPersona(_isFemale[i], character[i]);
                    character[i].IsFemale = _isFemale[i];
                }
            }
        }
        /// <summary>
        /// Copies a persona from an existing character: sword_sister for a female troop when it
        /// exists, otherwise imperial_palatine_guard. A female troop therefore falls back to the
        /// guard persona when sword_sister is absent, and nothing changes when neither exists.
        /// </summary>
        public void SetPersona(bool isFemale, CharacterObject character)
        {
            if (isFemale && CharacterObject.Find("sword_sister") != null)
            {
                LogicArms.SetNotPublicVar(character, "_persona", CharacterObject.Find("sword_sister").GetPersona());
            }
            else if (CharacterObject.Find("imperial_palatine_guard") != null)
            {
                LogicArms.SetNotPublicVar(character, "_persona", CharacterObject.Find("imperial_palatine_guard").GetPersona());
            }
        }
        public override void RegisterEvents()
        {
            // Only session launch is hooked; everything else runs from menu callbacks or outside
            // calls to GainExp.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        public override void SyncData(IDataStore dataStore)
        {
            // Each key is bound to one field by ref, so renaming a key loses that value in
            // existing saves. An exception is swallowed, so the fields after the failing key keep
            // whatever they held before the call.
            try
            {
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsHasBought", ref roster);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment1", ref equipment1);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment2", ref equipment2);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsEquipment3", ref equipment3);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsSkillValue1", ref skillValue1);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsSkillValue2", ref skillValue2);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsSkillValue3", ref skillValue3);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsSkillXpValue1", ref skillXpValue1);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsSkillXpValue2", ref skillXpValue2);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsSkillXpValue3", ref skillXpValue3);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsTrainTimes", ref _trainTime);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsFaces", ref properties);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsHasCreates", ref hasCreateMyTroop);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsLevela", ref level);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsXps", ref xp);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsNames", ref _name);
                ADDataStore.SyncValue(dataStore, "ArmsDealerMyTroopsNumber", ref _index);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs after loading or starting a campaign, once SyncData has restored the saved arrays,
        /// so InitTroop can lay saved state over the template.
        /// </summary>
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // Publishes the three names for the "Manage {AD_DIY_Troop_Name...}" option texts in
            // DIY_Which.
            MBTextManager.SetTextVariable("AD_DIY_Troop_Name", Name[0]);
            MBTextManager.SetTextVariable("AD_DIY_Troop_Name_1", Name[1]);
            MBTextManager.SetTextVariable("AD_DIY_Troop_Name_2", Name[2]);
            // Only used as the culture fallback in InitTroop.
            CharacterObject exist = CharacterObject.Find("sword_sister");
            // Scans the second top-level node of the sandbox NPC file for the
            // imperial_palatine_guard entry; all three troops are built from that one node and the
            // loop stops. If the entry is missing, no troop is initialized but the menus are still
            // added.
            foreach (XmlNode characterNode in Game.Current.ObjectManager.LoadXMLFromFileSkipValidation(BasePath.Name + "Modules/SandBoxCore/ModuleData/spnpccharacters.xml", BasePath.Name + "Modules/SandBoxCore/ModuleData/spnpccharacters.xsd").ChildNodes[1].ChildNodes)
            {
                if (!(characterNode.Attributes != null && characterNode.Attributes["id"].Value != null && (characterNode.Attributes["id"].Value.Equals("imperial_palatine_guard"))))
                    continue;
                InitTroop(0, exist, characterNode);
                InitTroop(1, exist, characterNode);
                InitTroop(2, exist, characterNode);
                break;
            }
            AddGameMenu(campaignGameStarter);
        }
        /// <summary>
        /// Builds one custom troop from the template XML node and lays the saved state for slot
        /// `index` on top of it. The order matters: Deserialize overwrites the object, so id,
        /// culture, gender, name, equipment, skills, face and level must be set afterwards. The
        /// object is registered only when no character with this id exists yet.
        /// </summary>
        private void InitTroop(int index,CharacterObject exist,XmlNode node)
        {
            // Reuses an already registered character with this id rather than the fresh object, so
            // no second character with the same id gets registered.
            if (CharacterObject.Find(AD_DIY_TROOP_ID[index]) != null)
            {
                character[index] = CharacterObject.Find(AD_DIY_TROOP_ID[index]);
            }
            character[index].Deserialize(MBObjectManager.Instance, node);
            character[index].StringId = AD_DIY_TROOP_ID[index];
            // Takes the culture of the first child template, falling back to sword_sister's
            // culture when that one has none.
            character[index].Culture = CharacterObject.ChildTemplates.FirstOrDefault().Culture == null ? exist.Culture : CharacterObject.ChildTemplates.FirstOrDefault().Culture;
            character[index].IsFemale = _isFemale[index];
            LogicArms.SetNotPublicVar(character[index], "_basicName", new TextObject(this.Name[index]));
            // An empty list means nothing was saved for this troop, so it starts with one blank
            // battle set and one blank civilian set.
            if (GetEquipment(index).IsEmpty())
            {
                Equipment equipment = new Equipment(false);
                Equipment civilianEquipment = new Equipment(true);
                GetEquipment(index).Add(equipment);
                GetEquipment(index).Add(civilianEquipment);
            }
            // The persisted list is handed to the character's private equipment fields, both the
            // list and its read-only view, so the troop's gear is the saved gear.
            LogicArms.SetNotPublicVar(character[index], "_equipments", GetEquipment(index));
            MBReadOnlyList<Equipment> readOnlyList = GetEquipment(index).GetReadOnlyList();
            LogicArms.SetNotPublicVar(character[index], "_equipmentsAsReadOnlyList", readOnlyList);
            // A stored value of 0 for skill 0 is taken as "never initialized": all eight skills
            // start at 60, and all three branches below write the same value. Otherwise the eight
            // stored values are applied unchanged.
            if (GetSkillValue(index,0) == 0)
            {
                for (int j = 0; j < 8; j += 1)
                {
                    if (j != 6 && j != 7)
                    {
                        character[index].SetSkillValue(SkillObject.GetSkill(j), 60);
                        SetSkillValue(index, j, 60);
                    }
                    if (j == 6)
                    {
                        character[index].SetSkillValue(SkillObject.GetSkill(j), 60);
                        SetSkillValue(index, j, 60);
                    }
                    if (j == 7)
                    {
                        character[index].SetSkillValue(SkillObject.GetSkill(j), 60);
                        SetSkillValue(index, j, 60);
                    }
                }
            }
            else
            {
                for (int j = 0; j < 8; j += 1)
                {
                    character[index].SetSkillValue(SkillObject.GetSkill(j), GetSkillValue(index, j));
                }
            }
            // A saved face is applied only if it parses and differs from BodyProperties.Default; a
            // string that fails to parse leaves the template face and the stored string as they
            // are.
            if (!(properties[index].Equals(String.Empty)))
            {
                BodyProperties newFace;
                if (BodyProperties.FromString(properties[index], out newFace) && !newFace.Equals(BodyProperties.Default))
                {
                    character[index].StaticBodyPropertiesMin = newFace.StaticProperties;
                    character[index].StaticBodyPropertiesMax = newFace.StaticProperties;
                    LogicArms.SetNotPublicVar(character[index], "_dynamicBodyPropertiesMax", newFace.DynamicProperties);
                }
            }
            else
            {
                // With no saved face, the template's current body properties are serialized so a
                // face string is always saved from now on.
                properties[index] = character[index].GetBodyProperties(null).ToString();
            }
            character[index].Level = level[index];
            // Formation is derived from the character's flags after equipment is applied, so it
            // matches the saved weapons and mount.
            UpdateMyTroopsTag(index);
            if (CharacterObject.Find(AD_DIY_TROOP_ID[index]) == null)
            {
                MBObjectManager.Instance.RegisterObject<CharacterObject>(character[index]);
            }
        }
        /// <summary>
        /// `which` selects the troop: 0 and 1 map to the first two lists and any other value,
        /// including negatives, maps to the third.
        /// </summary>
        public void SetEquipment(int which, List<Equipment> equipment)
        {
            if (which == 0)
            {
                this.equipment1 = equipment;
            }
            else if (which == 1)
            {
                this.equipment2 = equipment;
            }
            else
            {
                this.equipment3 = equipment;
            }
        }
        /// <summary>
        /// Same mapping as SetEquipment: 0, 1, and everything else to the third list.
        /// </summary>
        public List<Equipment> GetEquipment(int which)
        {
            if (which == 0)
            {
                return equipment1;
            }
            else if (which == 1)
            {
                return equipment2;
            }
            else
            {
                return equipment3;
            }
        }

        /// <summary>
        /// `which` picks the troop (0, 1, else the third) and `index` the skill 0–7; an index
        /// outside 0–7 throws.
        /// </summary>
        public void SetSkillXpValue(int which,int index, int num)
        {
            if (which == 0)
            {
                skillXpValue1[index] = num;
            }
            else if (which == 1)
            {
                skillXpValue2[index] = num;
            }
            else
            {
                skillXpValue3[index] = num;
            }
        }
        public int GetSkillXpValue(int which, int index)
        {
            if (which == 0)
            {
                return skillXpValue1[index];
            }else if (which == 1)
            {
                return skillXpValue2[index];
            }
            else
            {
                return skillXpValue3[index];
            }
        }
        /// <summary>
        /// Writes only the stored value; callers also call character.SetSkillValue when the change
        /// must reach the troop itself.
        /// </summary>
        public void SetSkillValue(int which, int index, int num)
        {
            if (which == 0)
            {
                skillValue1[index] = num;
            }
            else if (which == 1)
            {
                skillValue2[index] = num;
            }
            else
            {
                skillValue3[index] = num;
            }
        }
        public int GetSkillValue(int which, int index)
        {
            if (which == 0)
            {
                return skillValue1[index];
            }
            else if (which == 1)
            {
                return skillValue2[index];
            }
            else
            {
                return skillValue3[index];
            }
        }
        /// <summary>
        /// Builds the menu graph: town_keep → DIY_Which (choose a troop) → DIY_detail, with
        /// submenus for upgrading, equipment and the cost confirmation. Every entry from DIY_Which
        /// sets _index first, and later callbacks read _index to find their troop.
        /// </summary>
        private void AddGameMenu(CampaignGameStarter campaignGameStarter)
        {
            // Wrapper used below to add the manual upgrade option with its own condition and
            // consequence.
            ADMenu CreateMenu = new ADMenu(campaignGameStarter);
            campaignGameStarter.AddGameMenuOption("town_keep", "AD_Manage_DIY_Troops", "{=adMenuManageDIYTroops}Manage DIY Troops", DIYTroopsConditon, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("DIY_Which");
            }, false, -1, false);
            campaignGameStarter.AddGameMenu("DIY_Which", "{=adMenuTextDIYWhich}DIY Which", null, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_1", "{=adMenuManageDIYTroops1}Manage {AD_DIY_Troop_Name}", DIYTroopsConditon, delegate (MenuCallbackArgs args)
            {
                // A named troop goes straight to its detail menu; an unnamed one asks for a name
                // first, and InitName opens the detail menu after marking it created.
                if (hasCreateMyTroop[0])
                {
                    _index = 0;
                    GameMenu.SwitchToMenu("DIY_detail");
                    MBTextManager.SetTextVariable("DIY_Name", Name[_index]);
                }
                else
                {
                    _index = 0;
                    TextInquiryData data = new TextInquiryData(new TextObject("{=adInquiryGiveName}Give Name").ToString(), new TextObject("{=adInquiryTextInputName}Input Name").ToString(), true, false, new TextObject("{=adConfirm}Confirm").ToString(), "", InitName, null);
                    InformationManager.ShowTextInquiry(data);
                }
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_2", "{=adMenuManageDIYTroops2}Manage {AD_DIY_Troop_Name_1}", DIYTroopsConditon, delegate (MenuCallbackArgs args)
            {
                if (hasCreateMyTroop[1])
                {
                    _index = 1;
                    GameMenu.SwitchToMenu("DIY_detail");
                    MBTextManager.SetTextVariable("DIY_Name", Name[_index]);
                }
                else
                {
                    _index = 1;
                    TextInquiryData data = new TextInquiryData("赐名", new TextObject("{=adInquiryTextInputName}Input Name").ToString(), true, false, "完成", "", InitName, null);
                    InformationManager.ShowTextInquiry(data);
                }
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("DIY_Which", "DIY_Troops_3", "{=adMenuManageDIYTroops3}Manage {AD_DIY_Troop_Name_2}", DIYTroopsConditon, delegate (MenuCallbackArgs args)
            {
                if (hasCreateMyTroop[2])
                {
                    _index = 2;
                    GameMenu.SwitchToMenu("DIY_detail");
                    MBTextManager.SetTextVariable("DIY_Name", Name[_index]);
                }
                else
                {
                    _index = 2;
                    TextInquiryData data = new TextInquiryData("赐名", new TextObject("{=adInquiryTextInputName}Input Name").ToString(), true, false, "完成", "", InitName, null);
                    InformationManager.ShowTextInquiry(data);
                }
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("DIY_Which", "resume", "{=adMenuResume}Resume", ResumeIcon, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("town_keep");
            }, false, -1, false);


            //详细菜单
            campaignGameStarter.AddGameMenu("DIY_detail", "{=adMenuTextDIYDetail}{DIY_Name}{AD_DIY_Troop_Tier_Text}DIY Detail", delegate (MenuCallbackArgs args)
            {
                // Runs whenever DIY_detail opens and rebuilds the tier line. At level 31 or above
                // the max-tier text is shown; otherwise a positive CalcNextTierNeedExp shows the
                // kills still needed, and zero or less shows the surplus, negated. Example with
                // difficulty 1, level 11 and xp 50: need is 12+13+14+15+16 = 70, so 20 remaining
                // is shown.
                string tierText = "";
                MBTextManager.SetTextVariable("DIY_Name", character[_index].Name);
                if (character[_index].Level >= 31)
                {
                    tierText = new TextObject("{=adMenuTextDIYTroopTierMax}").ToString();
                }
                else
                {
                    int value = CalcNextTierNeedExp();
                    MBTextManager.SetTextVariable("AD_TIER_VALUE", character[_index].Tier);
                    if (value > 0)
                    {
                        MBTextManager.SetTextVariable("AD_KILL_VALUE", value);
                        tierText = new TextObject("{=adMenuTextDIYTroopTierLess}").ToString();
                    }
                    else
                    {
                        MBTextManager.SetTextVariable("AD_KILL_VALUE", -value);
                        tierText = new TextObject("{=adMenuTextDIYTroopTierMore}").ToString();
                    }
                }
                MBTextManager.SetTextVariable("AD_DIY_Troop_Tier_Text", tierText);
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameStarter.AddGameMenuOption("DIY_detail", "Upgrade DIY", "{=adMenuSelectUpgrade}{DIY_Name}", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.DonateTroops;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("AD_DIY_Upgrade_Menu");
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("DIY_detail", "DIY_Equipment", "{=adMenuDIYEquipment}DIY Equipment", DIYEquipmentCondition, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("AD_DIY_Equipment_Menu");
            }, false, -1, false);
            campaignGameStarter.AddGameMenu("AD_DIY_Upgrade_Menu", "{=adMenuTextDIYTroopUpgrade}Upgrade", null, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameStarter.AddGameMenuOption("AD_DIY_Upgrade_Menu", "AD_DIY_Upgrade_Menu_Option_1", "{=adMenuDIYTroopUpgradeConfirm}OK", UpgradeClickCondition, delegate (MenuCallbackArgs args)
            {
                // The cost menu is switched to first so the party screen returns to it;
                // UpgradeConsequence fills its text when the screen closes.
                GameMenu.SwitchToMenu("DIY_Upgrade_Cost");
                OpenUpgradeGUI();
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("AD_DIY_Upgrade_Menu", "resume", "{=adMenuResume}Resume", ResumeIcon, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("DIY_detail");
            }, false, -1, false);


            campaignGameStarter.AddGameMenu("AD_DIY_Equipment_Menu", "{=adMenuTextDIYEquipment}DIY Equipment", null, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameStarter.AddGameMenuOption("AD_DIY_Equipment_Menu", "AD_DIY_Equipment_Menu_Option_1", "{=adMenuDIYEquipmentConfirm}OK", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("DIY_detail");
                // Runs the equipment step for the troop chosen in DIY_Which, with the current
                // settlement passed along.
                myTroop.Create(Settlement.CurrentSettlement, _index);
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("AD_DIY_Equipment_Menu", "resume", "{=adMenuResume}Resume", ResumeIcon, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("DIY_detail");
            }, false, -1, false);
            campaignGameStarter.AddGameMenuOption("DIY_detail", "Train_DIY", "{=adMenuTrainDIY}{DIY_Name}", TrainDIYCondition, TrainDIYConsequence);
            campaignGameStarter.AddGameMenuOption("DIY_detail", "DIY_Name", "{=adMenuDIYName}DIY Name", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, DIYNameConsequence);
            campaignGameStarter.AddGameMenuOption("DIY_detail", "DIY_Face", "{=adMenuDIYFace}DIY Face", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, DIYFaceConsequence);
            // Manual level-up option; its condition hides it when auto upgrade is on or the troop
            // is at level 31 or higher.
            CreateMenu.AddConditionOption("DIY_detail", "DIY_Handoperated_Upgrade", "{=adMenuDIYHandoperatedUpgrade}DIY Handoperated Upgrade", GameMenuOption.LeaveType.Leave, HandoperatedCondition, HandoperatedConsequence);
            campaignGameStarter.AddGameMenuOption("DIY_detail", "resume", "{=adMenuResume}Resume", ResumeIcon, Resume, false, -1, false);


            // The whole menu text is the cost line set by OpenUpgradeGUI and UpgradeConsequence.
            campaignGameStarter.AddGameMenu("DIY_Upgrade_Cost", "{AD_Cost_Info}", null, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameStarter.AddGameMenuOption("DIY_Upgrade_Cost", "DIY_Cost", "{=adMenuContinue}Confirm", UpgradeConfirmCondition, UpgradeConfirmConsequence, false, -1, false);

            campaignGameStarter.AddGameMenuOption("DIY_Upgrade_Cost", "abandon", "{=strAbandon}Abandon", ResumeIcon, delegate (MenuCallbackArgs a)
            {
                // Abandoning puts every picked troop back into the main party with its count,
                // wounded number and experience, then clears the pending roster so nothing is
                // charged.
                foreach (TroopRosterElement troopRosterElement in upgradeRoster)
                {
                    MobileParty.MainParty.MemberRoster.AddToCounts(troopRosterElement.Character, upgradeRoster.GetTroopCount(troopRosterElement.Character), false, troopRosterElement.WoundedNumber, troopRosterElement.Xp, true, -1);
                }
                upgradeRoster = new TroopRoster(null);
                GameMenu.SwitchToMenu("DIY_detail");
            }, false, -1, false);
        }

        /// <summary>
        /// The level jumps to the next breakpoint of 16, 21, 26 or 31. xp stays as it is, since
        /// every tier's cost counts from the first level.
        /// </summary>
        private void HandoperatedConsequence(MenuCallbackArgs args)
        {
            // Both character.Level and level[] are written so the jump survives a reload; at 31 or
            // above no branch matches and only the menu switch happens.
            if (character[_index].Level < 16)
            {
                character[_index].Level = 16;
                level[_index] = 16;
            }
            else if (character[_index].Level < 21)
            {
                character[_index].Level = 21;
                level[_index] = 21;
            }
            else if (character[_index].Level < 26)
            {
                character[_index].Level = 26;
                level[_index] = 26;
            }
            else if (character[_index].Level < 31)
            {
                character[_index].Level = 31;
                level[_index] = 31;
            }
            GameMenu.SwitchToMenu("DIY_detail");
        }
        /// <summary>
        /// Hidden (false) when auto upgrade is configured or the troop is at level 31 or above.
        /// Otherwise the option is shown and disabled, with the remaining kill count as its
        /// tooltip, while CalcNextTierNeedExp is positive.
        /// </summary>
        private bool HandoperatedCondition(MenuCallbackArgs arg)
        {
            if (ConfigManager.Instance.Config.AutoUpgrade)
            {
                return false;
            }
            if (character[_index].Level >= 31)
            {
                return false;
            }
            bool isEnabled = true;
            bool isVisible = true;
            TextObject disabledText = TextObject.Empty;
            if (CalcNextTierNeedExp() > 0)
            {
                MBTextManager.SetTextVariable("AD_Need_XP_To_Handoperation_Upgrade", CalcNextTierNeedExp());
                disabledText = new TextObject("{=adCanNotHandoperationUpgrade}Can Not Upgrade,Need {AD_Need_XP_To_Handoperation_Upgrade}");
                isEnabled = false;
            }
            arg.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return MenuHelper.SetOptionProperties(arg, isEnabled, isVisible, disabledText);
        }

        private void DIYNameConsequence(MenuCallbackArgs args)
        {
            TextInquiryData data = new TextInquiryData(new TextObject("{=adInquiryGiveName}Give Name").ToString(), new TextObject("{=adInquiryTextInputName}Input Name").ToString(), true, false, new TextObject("{=adConfirm}Confirm").ToString(), "", InitName, null);
            InformationManager.ShowTextInquiry(data);
        }

        /// <summary>
        /// Kills still needed to reach the next tier threshold (16, 21, 26, 31). The cost sums
        /// level × UpgradeDifficulty for every level from the threshold down to 12, minus xp; zero
        /// or negative means enough. Example with difficulty 2, level 18 and xp 300: the threshold
        /// is 21, the sum 12..21 is 165, times 2 is 330, so 30 is returned. At level 31 or above it
        /// returns -1, so callers check the level first.
        /// </summary>
        private int CalcNextTierNeedExp()
        {
            int needLevel = -1;
            if (character[_index].Level < 16)
            {
                needLevel = 16;
            }
            else if (character[_index].Level < 21)
            {
                needLevel = 21;
            }
            else if (character[_index].Level < 26)
            {
                needLevel = 26;
            }
            else if (character[_index].Level < 31)
            {
                needLevel = 31;
            }
            else
            {
                return -1;
            }
            int needExp = 0;
            for (int i = needLevel; i > initLevel; --i)
            {
                needExp += i * ConfigManager.Instance.Config.UpgradeDifficulty;
            }
            return needExp - xp[_index];
        }

        /// <summary>
        /// Gold for the pending upgrade: men × current tier of the custom troop × 1000, for example
        /// 5 men at tier 3 cost 15000. An empty roster costs 0.
        /// </summary>
        private int GetUpgradeCost()
        {
            return upgradeRoster.TotalManCount * character[_index].Tier * 1000;
        }
        private void UpgradeConfirmConsequence(MenuCallbackArgs args)
        {
            // The gold goes to no recipient, so it is a plain payment out of the hero's purse.
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, GetUpgradeCost(), false);
            // Adds as many custom troops as were picked, carrying over the wounded count but
            // starting at 0 experience; the picked troops already left the party on the party
            // screen.
            MobileParty.MainParty.MemberRoster.AddToCounts(character[_index], upgradeRoster.TotalManCount, false, upgradeRoster.TotalWounded, 0, true, -1);
            ADInfo.Display("{=strUpgradeInfo}", upgradeRoster.TotalManCount.ToString());
            upgradeRoster = new TroopRoster(null);
            GameMenu.SwitchToMenu("DIY_detail");
        }

        /// <summary>
        /// Returns the count of the first member-roster entry whose id matches the selected troop,
        /// or 0 when the party has none.
        /// </summary>
        private int GetCurrentDIYTroopNum()
        {
            foreach (TroopRosterElement 队员 in MobileParty.MainParty.MemberRoster)
            {
                if (队员.Character.StringId.Equals(AD_DIY_TROOP_ID[_index]))
                {
                    return 队员.Number;
                }
            }
            return 0;
        }
        /// <summary>
        /// Always shown, but disabled while the party holds no troops of the selected type.
        /// </summary>
        private bool DIYEquipmentCondition(MenuCallbackArgs args)
        {
            bool canBeShown = true;
            int num = GetCurrentDIYTroopNum();
            bool isEnabled = true;
            if (num == 0)
            {
                isEnabled = false;
            }
            TextObject disabledText = new TextObject("{=strDIYTroopsNoMembers}DIY Troops No Members");
            args.optionLeaveType = GameMenuOption.LeaveType.DonatePrisoners;
            return MenuHelper.SetOptionProperties(args, isEnabled, canBeShown, disabledText);
        }
        /// <summary>
        /// The tooltip first shows the shortfall in gold. If the gold suffices but no troops were
        /// picked, the option is disabled with the null-choice text instead, which always happens
        /// for an empty roster because its cost is 0.
        /// </summary>
        private bool UpgradeConfirmCondition(MenuCallbackArgs args)
        {
            bool canBeShown = true;
            int upgradeCost = GetUpgradeCost();
            MBTextManager.SetTextVariable("AD_Extra_Cost", upgradeCost - Hero.MainHero.Gold);
            TextObject disabledText = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}", null);
            bool isEnabled = Hero.MainHero.Gold >= upgradeCost;
            if (isEnabled && upgradeRoster.Count == 0)
            {
                disabledText = new TextObject("{=strNullChoice}Null Choice");
                isEnabled = false;
            }
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return MenuHelper.SetOptionProperties(args, isEnabled, canBeShown, disabledText);
        }

        /// <summary>
        /// Offers a single-choice list of the first eight skills with the troop's current level of
        /// each. A skill is kept only if it matches GetSkill(0..7): a match at 8, or none, leaves
        /// index above 7 and the skill is skipped. The selection is handled by TrainDoneLogic.
        /// </summary>
        private void TrainDIYConsequence(MenuCallbackArgs args)
        {
            List<InquiryElement> adSkillList = new List<InquiryElement>();
            foreach (SkillObject skill in SkillObject.All)
            {
                int index;
                for (index = 0; index < 9; index++)
                {
                    if (SkillObject.GetSkill(index).Equals(skill))
                    {
                        break;
                    }
                }
                if (index > 7)
                {
                    continue;
                }
                MBTextManager.SetTextVariable("AD_Skill_Level", character[_index].GetSkillValue(skill).ToString());
                MBTextManager.SetTextVariable("AD_Skill_Name", skill.Name.ToString());
                adSkillList.Add(new InquiryElement(skill.StringId, new TextObject("{=adInquiryItemTrainSkill}{AD_Skill_Level}{AD_Skill_Name}").ToString(), null));
            }
            if (adSkillList.Count != 0)
            {
                InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=adInquiryTrainMyTroop}").ToString(), "", adSkillList, true, 1, new TextObject("{=Giblfhdx}DONE").ToString(), "", TrainDoneLogic, null, ""), false);
            }
        }
        /// <summary>
        /// Label for skill indexes 0–7; any other index yields an empty string.
        /// </summary>
        private string GetSkillText(int skillIndex)
        {
            string skillText = string.Empty;
            switch (skillIndex)
            {
                case 0:
                    skillText = "单手";
                    break;
                case 1:
                    skillText = "双手";
                    break;
                case 2:
                    skillText = "长杆";
                    break;
                case 3:
                    skillText = "弓";
                    break;
                case 4:
                    skillText = "弩";
                    break;
                case 5:
                    skillText = "投掷";
                    break;
                case 6:
                    skillText = "骑术";
                    break;
                case 7:
                    skillText = "跑动";
                    break;
            }
            return skillText;
        }

        /// <summary>
        /// Trains the chosen skill by 10 points for 10000 gold and starts the cooldown. skillIndex
        /// is the position in SkillObject.All and is used as the same 0–7 index as the stored
        /// arrays. Weapon skills (0–5) must be stored below LogicArms.maxSkillLevel and indexes 6
        /// and 7 below 150. Example: a stored 140 at index 6 becomes 150 and training that skill is
        /// then refused. A refused request costs nothing.
        /// </summary>
        private void TrainDoneLogic(List<InquiryElement> obj)
        {
            // An empty selection, for example a cancelled inquiry, does nothing, so the menu is
            // not switched.
            if (obj.Count == 0)
            {
                return;
            }
            string skillId = obj.First().Identifier as string;
            MBTextManager.SetTextVariable("DIY_Name", character[_index].Name.ToString());
            SkillObject skill = SkillObject.All.FirstOrDefault((SkillObject l) => l.StringId.Equals(skillId));
            int currentSkillLevel = character[_index].GetSkillValue(skill);
            int skillIndex = SkillObject.All.IndexOf(skill);
            string skillText = GetSkillText(skillIndex);
            //骑术和跑动训练的处理
            if ((skillIndex < 6 && GetSkillValue(_index, skillIndex) < LogicArms.maxSkillLevel) || (skillIndex>= 6 && GetSkillValue(_index, skillIndex) < 150))
            {
                int skillLevel = currentSkillLevel + 10;
                MBTextManager.SetTextVariable("AD_VALUE1", currentSkillLevel);
                MBTextManager.SetTextVariable("AD_VALUE2", skillLevel);
                character[_index].SetSkillValue(skill, skillLevel);
                SetSkillValue(_index,skillIndex, skillLevel);
                ADInfo.Display("{=strSkillLevelUp}{DIY_Name}",skillText);
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, 10000, false);
                _trainTime[_index] = CampaignTime.Now;
            }
            else
            {
                ADInfo.Display("{=strSkillLevelUpFail}{DIY_Name}", skillText);
            }
            GameMenu.SwitchToMenu("DIY_detail");
        }

        /// <summary>
        /// Shown always. It is disabled without troops of this type, disabled unless gold is
        /// strictly above 10000, and disabled during the cooldown with the remaining hours rounded
        /// up. Example: cooldown 24 and 10.5 hours elapsed shows 14. A negative elapsed time does
        /// not block training.
        /// </summary>
        private bool TrainDIYCondition(MenuCallbackArgs args)
        {
            TextObject disabledText = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            args.optionLeaveType = GameMenuOption.LeaveType.Craft;
            bool canBeShown = true;
            int num = GetCurrentDIYTroopNum();
            bool isEnabled = true;
            if (num == 0)
            {
                isEnabled = false;
                disabledText = new TextObject("{=strDIYTroopsNoMembers}DIY Troops No Members");
                return MenuHelper.SetOptionProperties(args, isEnabled, canBeShown, disabledText);
            }
            else
            {
                MBTextManager.SetTextVariable("AD_Extra_Cost", 10000 - Hero.MainHero.Gold);
                isEnabled = 10000 < Hero.MainHero.Gold;
                if (isEnabled && _trainTime[_index].ElapsedHoursUntilNow < ConfigManager.Instance.Config.TrainCooldown && _trainTime[_index].ElapsedHoursUntilNow >= 0f)
                {
                    MBTextManager.SetTextVariable("AD_Remain_hours", Math.Ceiling(ConfigManager.Instance.Config.TrainCooldown - _trainTime[_index].ElapsedHoursUntilNow));
                    disabledText = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down");
                    isEnabled = false;
                }
                return MenuHelper.SetOptionProperties(args, isEnabled, canBeShown, disabledText);
            }
        }
        /// <summary>
        /// Opens a party screen in troop-manage mode where troops moved to the left side become
        /// upgrade candidates. The manager's private logic and mode are replaced first so
        /// Initialize works on a fresh screen logic. TroopTransferableDelegate limits which troops
        /// may move, and UpgradeConsequence receives the result.
        /// </summary>
        private void OpenUpgradeGUI()
        {
            MBTextManager.SetTextVariable("AD_Cost_Info", new TextObject("{=strNullChoice}Null Choice"));
            LogicArms.SetNotPublicVar(PartyScreenManager.Instance, "_partyScreenLogic", new PartyScreenLogic());
            LogicArms.SetNotPublicVar(PartyScreenManager.Instance, "_currentMode", PartyScreenMode.TroopsManage);
            PartyScreenManager.PartyScreenLogic.Initialize(null, MobileParty.MainParty, false, new TextObject("晋升亲卫", null), 999, UpgradeConsequence, new TextObject("{=uQgNPJnc}Manage Troops", null), false);
            PartyScreenManager.PartyScreenLogic.InitializeTrade(PartyScreenLogic.TransferState.Transferable, PartyScreenLogic.TransferState.NotTransferable, PartyScreenLogic.TransferState.Transferable);
            PartyScreenManager.PartyScreenLogic.SetTroopTransferableDelegate(TroopTransferableDelegate);
            PartyState partyState = Game.Current.GameStateManager.CreateState<PartyState>();
            partyState.InitializeLogic(PartyScreenManager.PartyScreenLogic);
            Game.Current.GameStateManager.PushState(partyState, 0);
        }
        /// <summary>
        /// Only non-hero troops of another type whose tier is at least the custom troop's tier, or
        /// exactly 6, can be moved; UpgradeClickCondition uses the same rule and the two must
        /// change together.
        /// </summary>
        private bool TroopTransferableDelegate(CharacterObject partyCharacter, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty)
        {
            return !partyCharacter.IsHero && !partyCharacter.StringId.Equals(AD_DIY_TROOP_ID[_index]) && (partyCharacter.Tier >= this.character[_index].Tier || partyCharacter.Tier == 6);
        }

        /// <summary>
        /// Done handler of the party screen: the left member roster, the troops taken out of the
        /// main party, becomes the pending upgrade. The cost text is set only when something was
        /// picked, and returning true lets the screen close.
        /// </summary>
        private bool UpgradeConsequence(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, List<MobileParty> leftParties, List<MobileParty> rigthParties)
        {
            this.upgradeRoster = leftMemberRoster;
            if (upgradeRoster.Count > 0)
            {
                MBTextManager.SetTextVariable("AD_Cost_Info", new TextObject("本次将挑选" + leftMemberRoster.TotalManCount.ToString() + "名精锐成为亲卫，即将给他们进行亲卫特训和忠诚教育，这将花费" + GetUpgradeCost().ToString() + "{GOLD_ICON}"));
            }
            return true;
        }

        /// <summary>
        /// Callback of the name inquiry for the slot in _index. It updates the detail name, the
        /// three option-text variables and the stored name. Assigning `Name = _name` reruns the
        /// setter so every character's _basicName matches the array.
        /// </summary>
        private void InitName(string name)
        {
            MBTextManager.SetTextVariable("DIY_Name", name);
            _name[_index] = name;
            MBTextManager.SetTextVariable("AD_DIY_Troop_Name", Name[0]);
            MBTextManager.SetTextVariable("AD_DIY_Troop_Name_1", Name[1]);
            MBTextManager.SetTextVariable("AD_DIY_Troop_Name_2", Name[2]);
            Name = _name;
            hasCreateMyTroop[_index] = true;
            GameMenu.SwitchToMenu("DIY_detail");
        }

        /// <summary>
        /// Enables the upgrade entry when the main party has at least one troop that
        /// TroopTransferableDelegate would let move; it stays visible either way.
        /// </summary>
        private bool UpgradeClickCondition(MenuCallbackArgs args)
        {
            bool canBeShown = true;
            TextObject disabledText = new TextObject("{=strCannotUpgrade}Can not Upgrade", null);
            bool isEnabled = false;
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            foreach (TroopRosterElement 队员 in MobileParty.MainParty.MemberRoster)
            {
                if (!队员.Character.IsHero && !队员.Character.StringId.Equals(AD_DIY_TROOP_ID[_index]) && (队员.Character.Tier >= this.character[_index].Tier || 队员.Character.Tier == 6))
                {
                    isEnabled = true;
                    break;
                }
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, canBeShown, disabledText);
        }

        private void DIYFaceConsequence(MenuCallbackArgs args)
        {
            TextInquiryData data = new TextInquiryData(new TextObject("{=adInquiryInputFaceCode}").ToString(), new TextObject("{=adInquiryTextInputFaceCode}").ToString(), true, true, new TextObject("{=adConfirm}Confirm").ToString(), new TextObject("{=adCancel}Cancel").ToString(), ChangeFace, null);
            InformationManager.ShowTextInquiry(data);
        }
        /// <summary>
        /// The input is wrapped in angle brackets before parsing, and that bracketed string is
        /// stored, so InitTroop can parse the same text on the next load. A parse failure or the
        /// default body leaves the face unchanged and shows an error message.
        /// </summary>
        private void ChangeFace(string obj)
        {
            BodyProperties newFace;
            StringBuilder code = new StringBuilder("<");
            code.Append(obj);
            code.Append(">");
            if (BodyProperties.FromString(code.ToString(), out newFace) && !newFace.Equals(BodyProperties.Default))
            {
                properties[_index] = code.ToString();
                character[_index].StaticBodyPropertiesMin = newFace.StaticProperties;
                character[_index].StaticBodyPropertiesMax = newFace.StaticProperties;
                LogicArms.SetNotPublicVar(character[_index], "_dynamicBodyPropertiesMax", newFace.DynamicProperties);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strChangeFace}Change Face success").ToString(), Colors.Green));
            }
            else
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strNotExistFace}Not Exist Face").ToString(), Colors.Red));
            }
        }

        /// <summary>
        /// Always shown, but enabled only in settlements owned by the player's clan; every troop
        /// entry in DIY_Which uses this same condition.
        /// </summary>
        private bool DIYTroopsConditon(MenuCallbackArgs args)
        {
            bool canBeShown = true;
            TextObject disabledText = TextObject.Empty;
            bool isEnabled = true;
            if (Settlement.CurrentSettlement.OwnerClan != Clan.PlayerClan)
            {
                isEnabled = false;
                disabledText = new TextObject("{=adMenuTipsOnlyPlayerSettlement}Only Player Settlement Can Do");
            }
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            return MenuHelper.SetOptionProperties(args, isEnabled, canBeShown, disabledText);
        }
        private void Resume(MenuCallbackArgs args)
        {
            GameMenu.SwitchToMenu("DIY_Which");
        }
        /// <summary>
        /// Shared condition for all Resume options: always shown, with the Continue icon.
        /// </summary>
        private bool ResumeIcon(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            return true;
        }

        /// <summary>
        /// Sets the formation group (0–3) and class from the troop's flags, checked in order.
        /// Infantry wins first, then an unmounted archer is ranged, a mounted non-archer is cavalry
        /// and a mounted archer is a horse archer. If none match, the previous values stay.
        /// </summary>
        public void UpdateMyTroopsTag(int index)
        {
            if (character[index].IsInfantry)
            {
                character[index].DefaultFormationGroup = 0;
                // DefaultFormationClass is written through HarmonyLib's AccessTools on the base
                // type rather than by direct assignment.
                AccessTools.Property(typeof(BasicCharacterObject), "DefaultFormationClass").SetValue(character[index], FormationClass.Infantry);
            }
            else if (character[index].IsArcher && !character[index].IsMounted)
            {
                character[index].DefaultFormationGroup = 1;
                AccessTools.Property(typeof(BasicCharacterObject), "DefaultFormationClass").SetValue(character[index], FormationClass.Ranged);
            }
            else if (character[index].IsMounted && !character[index].IsArcher)
            {
                character[index].DefaultFormationGroup = 2;
                AccessTools.Property(typeof(BasicCharacterObject), "DefaultFormationClass").SetValue(character[index], FormationClass.Cavalry);
            }
            else if (character[index].IsMounted && character[index].IsArcher)
            {
                character[index].DefaultFormationGroup = 3;
                AccessTools.Property(typeof(BasicCharacterObject), "DefaultFormationClass").SetValue(character[index], FormationClass.HorseArcher);
            }
        }
        /// <summary>
        /// Adds killCount to the troop's xp and to the experience of each weapon skill it carries,
        /// raises skills whose experience covers their level, then checks the level against the
        /// cumulative cost. Any exception is reported through LogicArms rather than thrown to the
        /// caller.
        /// </summary>
        public void GainExp(int killCount,int index)
        {
            try
            {
                xp[index] += killCount;
                String descriptionText = String.Empty;
                int skillIndex = -1;
                Equipment equipment = character[index].Equipment;
                // Walks the weapon slots; each occupied slot grants skill experience again, so two
                // one-handed weapons, or a bow plus arrows, give the skill experience twice. A
                // kill count of 0 skips the loop.
                for (EquipmentIndex ei = 0; killCount > 0 && ei < EquipmentIndex.NumAllWeaponSlots; ei++)
                {
                    if (equipment[ei].IsEmpty || equipment[ei].Item == null)
                        continue;
                    switch (equipment[ei].Item.ItemType)
                    {
                        case ItemObject.ItemTypeEnum.OneHandedWeapon:
                            // Experience is added only while the stored skill is at or below
                            // LogicArms.maxSkillLevel; skillIndex records that at least one skill
                            // gained something.
                            if (GetSkillValue(index, 0) <= LogicArms.maxSkillLevel)
                            {
                                AddSkillXp(0, killCount, index);
                                skillIndex = 0;
                            }
                            break;
                        case ItemObject.ItemTypeEnum.TwoHandedWeapon:
                            if (GetSkillValue(index, 1) <= LogicArms.maxSkillLevel)
                            {
                                AddSkillXp(1, killCount, index);
                                skillIndex = 1;
                            }
                            break;
                        case ItemObject.ItemTypeEnum.Polearm:
                            if (GetSkillValue(index, 2) <= LogicArms.maxSkillLevel)
                            {
                                AddSkillXp(2, killCount, index);
                                skillIndex = 2;
                            }
                            break;
                        case ItemObject.ItemTypeEnum.Arrows:
                        case ItemObject.ItemTypeEnum.Bow:
                            if (GetSkillValue(index, 3) <= LogicArms.maxSkillLevel)
                            {
                                AddSkillXp(3, killCount, index);
                                skillIndex = 3;
                            }
                            break;
                        case ItemObject.ItemTypeEnum.Bolts:
                        case ItemObject.ItemTypeEnum.Crossbow:
                            if (GetSkillValue(index, 4) <= LogicArms.maxSkillLevel)
                            {
                                AddSkillXp(4, killCount, index);
                                skillIndex = 4;
                            }
                            break;
                        case ItemObject.ItemTypeEnum.Thrown:
                            if (GetSkillValue(index, 5) <= LogicArms.maxSkillLevel)
                            {
                                AddSkillXp(5, killCount, index);
                                skillIndex = 5;
                            }
                            break;
                    }
                }
                MBTextManager.SetTextVariable("DIY_Name", character[index].Name.ToString());
                if (skillIndex != -1)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strGetSkillExp}{DIY_Name}").ToString(), Colors.Green));
                    // Each point of a weapon skill costs its current level in experience. Example:
                    // skill 60 with 130 experience becomes 61 with 70 left, then 62 with 9 left.
                    // AD_VALUE1 holds the value before the loop for the message.
                    for (int i = 0; i < 6; i++)
                    {
                        bool skillUpgraded = false;
                        MBTextManager.SetTextVariable("AD_VALUE1", GetSkillValue(index, i));
                        while (GetSkillXpValue(index, i) >= GetSkillValue(index, i))
                        {
                            SetSkillXpValue(index, i, GetSkillXpValue(index, i) - GetSkillValue(index, i));
                            SetSkillValue(index, i, GetSkillValue(index, i) + 1);
                            skillUpgraded = true;
                        }
                        if (skillUpgraded)
                        {
                            // The character is updated only when the stored value rose, so
                            // unchanged skills are not rewritten.
                            character[index].SetSkillValue(SkillObject.GetSkill(i), GetSkillValue(index, i));
                            MBTextManager.SetTextVariable("AD_VALUE2", GetSkillValue(index, i));
                            ADInfo.Display("{=strSkillLevelUp}{DIY_Name}", innerTexts[i]);
                        }
                    }
                }
                if (character[index].Level <= 36)
                {
                    int need = 0;
                    bool upgradeFlag = false;
                    // A tier t is taken as level 5t+6 (tier 1 → 11, tier 2 → 16) and `need` is the
                    // cumulative cost up to that level. The while loop then raises targetLevel, at
                    // most to 36, while xp exceeds need plus the next level's cost. Example with
                    // difficulty 1, tier 1 and xp 80: the target climbs 12, 13, 14, 15 to 16 (need
                    // 70) and stops because 80 is not above 87.
                    int targetLevel = character[index].Tier * 5 + 6;
                    for (int i = targetLevel; i > initLevel; --i)
                    {
                        need += i * ConfigManager.Instance.Config.UpgradeDifficulty;
                    }
                    while (xp[index] > need + (targetLevel + 1) * ConfigManager.Instance.Config.UpgradeDifficulty && targetLevel < 36)
                    {
                        targetLevel += 1;
                        upgradeFlag = true;
                        need += targetLevel * ConfigManager.Instance.Config.UpgradeDifficulty;
                    }
                    if (xp[index] >= need || upgradeFlag)
                    {
                        // With auto upgrade the level jumps straight to targetLevel and reaching
                        // 16, 21, 26 or 31 also announces new equipment. Without it only a hint is
                        // shown, and only up to level 31, leaving the jump to the manual option.
                        if (ConfigManager.Instance.Config.AutoUpgrade)
                        {
                            MBTextManager.SetTextVariable("AD_Origin_Level_Value", character[index].Level);
                            character[index].Level = targetLevel;
                            level[index] = targetLevel;
                            MBTextManager.SetTextVariable("AD_Now_Level_Value", targetLevel);
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strLevelUp}{AD_Origin_Level_Value}{AD_Now_Level_Value}{DIY_Name}").ToString(), Colors.Green));
                            if (targetLevel == 16 || targetLevel == 21 || targetLevel == 26 || targetLevel == 31)
                            {
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strUnlockNewEquipment}{DIY_Name}").ToString(), Colors.Green));
                            }
                        }
                        else
                        {
                            if (targetLevel <= 31)
                            {
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adCanLevelUp}{DIY_Name}").ToString(), Colors.Green));
                            }
                        }
                    }
                    else if (xp[index] < need && !upgradeFlag)
                    {
                        // Below the cost of the current tier level, the remaining kill count is
                        // reported.
                        MBTextManager.SetTextVariable("AD_Level_Up_Need_More_Xp", need - xp[index]);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strLevelUpNeedMoreXp}{AD_Level_Up_Need_More_Xp}{DIY_Name}").ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                LogicArms.instance.ShowException(ex, "Error in GainExp");
            }
        }

        /// <summary>
        /// Skill experience is 3 per kill, doubled at level 36: 4 kills give 12, or 24 at level 36.
        /// `type` is the skill slot and `index` the troop, passed to SetSkillXpValue in that order.
        /// </summary>
        private void AddSkillXp(int type, int killCount, int index)
        {
            int extraMultiple = 1;
            if (character[index].Level == 36)
            {
                extraMultiple = 2;
            }
            SetSkillXpValue(index, type, GetSkillXpValue(index, type) + killCount * 3 * extraMultiple);
        }
    }
}
