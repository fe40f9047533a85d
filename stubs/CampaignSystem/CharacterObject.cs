// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class CharacterObject : BasicCharacterObject
    {
        public static CharacterObject OneToOneConversationCharacter => Campaign.Current?.ConversationManager.OneToOneConversationCharacter;

        /// <summary>The character registered with the object manager under this id, if any.</summary>
        public static CharacterObject Find(string idString) => MBObjectManager.Instance.GetObject<CharacterObject>(idString);

        private Hero _heroObject;

        public Hero HeroObject
        {
            get => _heroObject;
            set => _heroObject = value;
        }

        public override bool IsHero => HeroObject != null;

        public override bool IsSoldier => Occupation == Occupation.Soldier;

        /// <summary>A hero's character has the hero's skills.</summary>
        public override int GetSkillValue(SkillObject skill) => IsHero ? HeroObject.GetSkillValue(skill) : base.GetSkillValue(skill);

        public override void SetSkillValue(SkillObject skill, int value)
        {
            if (IsHero)
            {
                HeroObject.SetSkillValue(skill, value);
            }
            else
            {
                base.SetSkillValue(skill, value);
            }
        }

        /// <summary>
        /// The troop's tier, from its level: tier t starts at level 5t+6 (level 11 is tier 1, 36 is
        /// tier 6). Setting it sets the level at which that tier starts.
        /// </summary>
        public int Tier
        {
            get => Level < 6 ? 0 : Math.Min(6, (Level - 6) / 5);
            set => Level = value * 5 + 6;
        }

        /// <summary>Rides a horse: is marked so, or has one in its battle set.</summary>
        public override bool IsMounted => base.IsMounted || (Equipment != null && !Equipment[EquipmentIndex.Horse].IsEmpty);

        /// <summary>Fights with a bow or crossbow: is marked so, or has one among its weapons.</summary>
        public override bool IsArcher
        {
            get
            {
                if (base.IsArcher)
                {
                    return true;
                }
                for (EquipmentIndex index = EquipmentIndex.WeaponItemBeginSlot; Equipment != null && index < EquipmentIndex.NumAllWeaponSlots; index++)
                {
                    ItemObject.ItemTypeEnum? type = Equipment[index].Item?.ItemType;
                    if (type == ItemObject.ItemTypeEnum.Bow || type == ItemObject.ItemTypeEnum.Crossbow)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>A hero's character wears the hero's battle and civilian sets.</summary>
        public override MBReadOnlyList<Equipment> AllEquipments => IsHero && HeroObject.BattleEquipment != null
            ? new List<Equipment> { HeroObject.BattleEquipment, HeroObject.CivilianEquipment ?? new Equipment(true) }.GetReadOnlyList()
            : base.AllEquipments;

        /// <summary>A hero's character looks like the hero.</summary>
        public override BodyProperties GetBodyProperties(Equipment equipment, int seed = -1) => IsHero ? HeroObject.BodyProperties : base.GetBodyProperties(equipment, seed);

        private TraitObject _persona;

        /// <summary>The way the character talks.</summary>
        public TraitObject GetPersona() => _persona;

        /// <summary>The characters built from game data templates, in the order they were read.</summary>
        public static List<CharacterObject> ChildTemplates { get; } = new List<CharacterObject>();

        /// <summary>
        /// Builds the character from an NPCCharacter element of the game data: id, name, level,
        /// is_female, culture ("Culture.empire"), occupation, persona (the way it talks), the face (&lt;face&gt; with BodyProperties
        /// and BodyPropertiesMax), &lt;skills&gt; and the &lt;Equipments&gt; sets (in a new list of sets)
        /// (&lt;EquipmentRoster civilian="true"&gt; with &lt;equipment slot="Item0" id="Item.sword"/&gt;).
        /// </summary>
        public void Deserialize(MBObjectManager objectManager, XmlNode node)
        {
            StringId = node.Attributes["id"]?.Value ?? StringId;
            Name = new TextObject(node.Attributes["name"]?.Value ?? StringId);
            if (int.TryParse(node.Attributes["level"]?.Value, out int level))
            {
                Level = level;
            }
            IsFemale = node.Attributes["is_female"]?.Value == "true";
            string culture = node.Attributes["culture"]?.Value;
            if (culture != null)
            {
                Culture = objectManager.GetObject<CultureObject>(culture.Substring(culture.IndexOf('.') + 1));
            }
            if (Enum.TryParse(node.Attributes["occupation"]?.Value, out Occupation occupation))
            {
                Occupation = occupation;
            }
            if (node.Attributes["persona"] != null)
            {
                _persona = new TraitObject(node.Attributes["persona"].Value);
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "face")
                {
                    BodyProperties min = BodyProperties.Default;
                    BodyProperties max = BodyProperties.Default;
                    foreach (XmlNode faceNode in child.ChildNodes)
                    {
                        if (faceNode.Name == "BodyProperties")
                        {
                            BodyProperties.FromString(faceNode.OuterXml, out min);
                        }
                        else if (faceNode.Name == "BodyPropertiesMax")
                        {
                            BodyProperties.FromString(faceNode.OuterXml, out max);
                        }
                    }
                    SetBodyProperties(min, max == BodyProperties.Default ? min : max);
                }
                else if (child.Name == "skills")
                {
                    foreach (XmlNode skillNode in child.ChildNodes)
                    {
                        SkillObject skill = SkillObject.All.FirstOrDefault(s => s.StringId == skillNode.Attributes?["id"]?.Value);
                        if (skill != null && int.TryParse(skillNode.Attributes["value"]?.Value, out int value))
                        {
                            SetSkillValue(skill, value);
                        }
                    }
                }
                else if (child.Name == "upgrade_targets")
                {
                    _upgradeTargetIds = child.ChildNodes.OfType<XmlElement>().Select(e => e.GetAttribute("id")).Select(id => id.Substring(id.IndexOf('.') + 1)).ToList();
                }
                else if (child.Name == "Equipments")
                {
                    ResetEquipments();
                    foreach (XmlNode rosterNode in child.ChildNodes)
                    {
                        if (rosterNode.Name != "EquipmentRoster")
                        {
                            continue;
                        }
                        bool civilian = rosterNode.Attributes["civilian"]?.Value == "true";
                        Equipment equipment = new Equipment(civilian);
                        foreach (XmlNode itemNode in rosterNode.ChildNodes)
                        {
                            string slot = itemNode.Attributes?["slot"]?.Value;
                            string id = itemNode.Attributes?["id"]?.Value;
                            if (slot == null || id == null)
                            {
                                continue;
                            }
                            EquipmentIndex index;
                            if (slot.StartsWith("Item") && int.TryParse(slot.Substring(4), out int weaponSlot))
                            {
                                index = EquipmentIndex.WeaponItemBeginSlot + weaponSlot;
                            }
                            else if (!Enum.TryParse(slot, out index))
                            {
                                continue;
                            }
                            ItemObject item = objectManager.GetObject<ItemObject>(id.Substring(id.IndexOf('.') + 1));
                            if (item != null)
                            {
                                equipment[index] = new EquipmentElement(item);
                            }
                        }
                        if (civilian)
                        {
                            FirstCivilianEquipment = equipment;
                        }
                        else
                        {
                            FirstBattleEquipment = equipment;
                        }
                    }
                }
            }
            if (!ChildTemplates.Contains(this))
            {
                ChildTemplates.Add(this);
            }
        }

        private List<string> _upgradeTargetIds = new List<string>();

        /// <summary>The troops this one can be upgraded to (upgrade_targets in its data), found by id when asked for.</summary>
        public CharacterObject[] UpgradeTargets => _upgradeTargetIds.Select(Find).Where(c => c != null).ToArray();

        public CultureObject Culture { get; set; }

        private Occupation _occupation;

        public Occupation Occupation
        {
            get => _occupation;
            set => _occupation = value;
        }

        /// <summary>The main hero's character.</summary>
        public static CharacterObject PlayerCharacter => Hero.MainHero?.CharacterObject;

        public bool IsPlayerCharacter => this == PlayerCharacter;

        /// <summary>How strong one such troop is: it grows with the tier.</summary>
        public float GetPower() => Tier + 1f;
    }
}
