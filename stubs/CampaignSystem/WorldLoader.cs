// Stand-in for the game's making of a new campaign world, not the game's code: it reads the stand-in's
// small world (GameData/*.xml and Modules/SandBoxCore/ModuleData/spnpccharacters.xml beside the
// binaries) and the modules' data files, and makes and links the game objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>
    /// Makes the world of a new campaign. The data files hold, under their root element, elements
    /// Culture, Item, NPCCharacter, Kingdom, Faction (a clan), Settlement, Hero and MobileParty, and
    /// a root element Player; a reference to another object is written "Type.id"
    /// (faction="Faction.clan_empire_1"). Other elements (such as the string files) are skipped.
    /// </summary>
    public static class WorldLoader
    {
        /// <summary>
        /// Forgets the old world, then reads the stand-in's data and the given module files and
        /// registers every object with MBObjectManager, linked: clans and kingdoms, heroes and clans,
        /// settlements and their owners, towns and their villages, parties and their leaders, and the
        /// player's hero, clan and party.
        /// </summary>
        public static void LoadNewWorld(IEnumerable<string> moduleDataXmlPaths)
        {
            ClearWorld();
            List<string> paths = new List<string> { BasePath.Name + "Modules/SandBoxCore/ModuleData/spnpccharacters.xml" };
            paths.AddRange(Directory.GetFiles(BasePath.Name + "GameData", "*.xml").OrderBy(p => p, StringComparer.Ordinal));
            paths.AddRange(moduleDataXmlPaths);
            List<XmlElement> elements = new List<XmlElement>();
            List<XmlElement> players = new List<XmlElement>();
            foreach (string path in paths)
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                if (document.DocumentElement.Name == "Player")
                {
                    players.Add(document.DocumentElement);
                }
                elements.AddRange(document.DocumentElement.ChildNodes.OfType<XmlElement>());
            }
            MBObjectManager objects = MBObjectManager.Instance;
            foreach (XmlElement element in Named(elements, "Scene"))
            {
                ReadScene(element);
            }
            foreach (XmlElement element in Named(elements, "Culture"))
            {
                objects.RegisterObject(new CultureObject { StringId = element.GetAttribute("id") });
            }
            foreach (XmlElement element in Named(elements, "Item"))
            {
                objects.RegisterObject(ReadItem(element));
            }
            foreach (XmlElement element in Named(elements, "NPCCharacter"))
            {
                CharacterObject character = new CharacterObject();
                character.Deserialize(objects, element);
                objects.RegisterObject(character);
            }
            foreach (XmlElement element in Named(elements, "Culture"))
            {
                objects.GetObject<CultureObject>(element.GetAttribute("id")).BasicTroop = Ref<CharacterObject>(element, "basic_troop");
            }
            foreach (XmlElement element in Named(elements, "Kingdom"))
            {
                objects.RegisterObject(new Kingdom { StringId = element.GetAttribute("id"), Name = new TextObject(element.GetAttribute("name")) });
            }
            foreach (XmlElement element in Named(elements, "Faction"))
            {
                objects.RegisterObject(new Clan
                {
                    StringId = element.GetAttribute("id"),
                    Name = new TextObject(element.GetAttribute("name")),
                    Kingdom = Ref<Kingdom>(element, "super_faction"),
                    Tier = Int(element, "tier"),
                    Renown = Float(element, "renown"),
                    Influence = Float(element, "influence"),
                    IsMinorFaction = Bool(element, "is_minor_faction"),
                    IsBanditFaction = Bool(element, "is_bandit"),
                    Culture = Ref<CultureObject>(element, "culture")
                });
            }
            // Towns and castles first, so that their villages find them.
            foreach (XmlElement element in Named(elements, "Settlement").OrderBy(e => e.SelectSingleNode("Components/Village") == null ? 0 : 1))
            {
                objects.RegisterObject(ReadSettlement(element));
            }
            List<XmlElement> heroElements = Named(elements, "Hero").ToList();
            foreach (XmlElement element in heroElements)
            {
                objects.RegisterObject(ReadHero(element));
            }
            foreach (XmlElement element in heroElements)
            {
                Hero hero = objects.GetObject<Hero>(element.GetAttribute("id"));
                hero.Spouse = Ref<Hero>(element, "spouse");
                if (hero.Spouse != null)
                {
                    hero.Spouse.Spouse = hero;
                }
                hero.Father = Ref<Hero>(element, "father");
                hero.Mother = Ref<Hero>(element, "mother");
            }
            foreach (XmlElement element in Named(elements, "Faction"))
            {
                objects.GetObject<Clan>(element.GetAttribute("id")).Leader = Ref<Hero>(element, "owner");
            }
            foreach (XmlElement element in Named(elements, "Kingdom"))
            {
                Kingdom kingdom = objects.GetObject<Kingdom>(element.GetAttribute("id"));
                kingdom.RulingClan = Ref<Clan>(element, "ruling_clan");
                foreach (string enemy in element.GetAttribute("at_war_with").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    FactionManager.DeclareWar(kingdom, (IFaction)Find<Kingdom>(enemy) ?? Find<Clan>(enemy) ?? throw new InvalidDataException($"Kingdom {kingdom.StringId}: no faction {enemy}"));
                }
            }
            foreach (XmlElement element in Named(elements, "MobileParty"))
            {
                objects.RegisterObject(ReadParty(element));
            }
            foreach (XmlElement element in players)
            {
                Hero.MainHero = Ref<Hero>(element, "hero");
                Clan.PlayerClan = Hero.MainHero.Clan;
                MobileParty.MainParty = Ref<MobileParty>(element, "party");
            }
        }

        /// <summary>No objects, no wars, no player and no current settlement or encounter.</summary>
        private static void ClearWorld()
        {
            MBObjectManager.Instance.Clear();
            CharacterObject.ChildTemplates.Clear();
            FactionManager.Clear();
            Hero.MainHero = null;
            Clan.PlayerClan = null;
            MobileParty.MainParty = null;
            Settlement.CurrentSettlement = null;
            PlayerEncounter.LocationEncounter = null;
        }

        private static IEnumerable<XmlElement> Named(List<XmlElement> elements, string name) => elements.Where(e => e.Name == name);

        /// <summary>
        /// An item: id, name, value, weight, Type (ItemTypeEnum), tier (1 to 6), culture,
        /// item_category, is_food, and under ItemComponent a Weapon per usage (weapon_class, thrust_
        /// and swing_ damage and speed, missile_speed, stack_amount, and WeaponFlags), an Armor
        /// (head_, body_, leg_, arm_armor) or a Horse (hit_point_bonus, maneuver, charge_damage, speed).
        /// </summary>
        private static ItemObject ReadItem(XmlElement element)
        {
            ItemObject item = new ItemObject
            {
                StringId = element.GetAttribute("id"),
                Name = new TextObject(element.GetAttribute("name")),
                Value = Int(element, "value"),
                Weight = Float(element, "weight"),
                ItemType = (ItemObject.ItemTypeEnum)Enum.Parse(typeof(ItemObject.ItemTypeEnum), element.GetAttribute("Type")),
                Tier = (ItemObject.ItemTiers)(Int(element, "tier", 1) - 1),
                Culture = Ref<CultureObject>(element, "culture"),
                IsFood = Bool(element, "is_food")
            };
            string category = Attr(element, "item_category");
            if (category != null)
            {
                item.ItemCategory = MBObjectManager.Instance.GetObject<ItemCategory>(category)
                    ?? MBObjectManager.Instance.RegisterObject(new ItemCategory { StringId = category });
            }
            foreach (XmlElement component in element.SelectNodes("ItemComponent/*").OfType<XmlElement>())
            {
                if (component.Name == "Weapon")
                {
                    WeaponComponentData weapon = new WeaponComponentData
                    {
                        WeaponClass = (WeaponClass)Enum.Parse(typeof(WeaponClass), component.GetAttribute("weapon_class")),
                        ThrustDamage = Int(component, "thrust_damage"),
                        ThrustSpeed = Int(component, "thrust_speed"),
                        SwingDamage = Int(component, "swing_damage"),
                        SwingSpeed = Int(component, "swing_speed"),
                        MissileSpeed = Int(component, "missile_speed"),
                        MaxDataValue = (short)Int(component, "stack_amount")
                    };
                    foreach (XmlAttribute flag in component.SelectNodes("WeaponFlags/@*").OfType<XmlAttribute>().Where(a => a.Value == "true"))
                    {
                        weapon.WeaponFlags |= (WeaponFlags)Enum.Parse(typeof(WeaponFlags), flag.Name);
                    }
                    item.Weapons.Add(weapon);
                }
                else if (component.Name == "Armor")
                {
                    item.ArmorComponent = new ArmorComponent
                    {
                        HeadArmor = Int(component, "head_armor"),
                        BodyArmor = Int(component, "body_armor"),
                        LegArmor = Int(component, "leg_armor"),
                        ArmArmor = Int(component, "arm_armor")
                    };
                }
                else if (component.Name == "Horse")
                {
                    item.HorseComponent = new HorseComponent
                    {
                        HitPointBonus = Int(component, "hit_point_bonus"),
                        Maneuver = Int(component, "maneuver"),
                        ChargeDamage = Int(component, "charge_damage"),
                        Speed = Int(component, "speed")
                    };
                }
            }
            return item;
        }

        /// <summary>A scene: id, and its Entity elements (tag, x, y, z; facing along y).</summary>
        private static void ReadScene(XmlElement element)
        {
            Engine.Scene scene = Engine.Scene.Load(element.GetAttribute("id"));
            scene.Entities.Clear();
            foreach (XmlElement entity in element.SelectNodes("Entity").OfType<XmlElement>())
            {
                Vec3 origin = new Vec3(Float(entity, "x"), Float(entity, "y"), Float(entity, "z"));
                Mat3 rotation = new Mat3(new Vec3(1f, 0f, 0f), new Vec3(0f, 1f, 0f), new Vec3(0f, 0f, 1f));
                scene.Entities.Add(new Engine.GameEntity(new MatrixFrame(rotation, origin), entity.GetAttribute("tag")));
            }
        }

        /// <summary>
        /// A settlement: id, name, owner (a clan), culture, and under Components a Town (is_castle,
        /// prosperity, security, loyalty, food_stocks, food_stocks_limit, food_change, wall_level,
        /// gold), a Village (bound, the town or castle it belongs to, hearth, state, gold) or a Hideout; the
        /// goods of its market under Market; its places (arena, ...) under Locations (Location: id, scenes, one
        /// per upgrade level). A village without owner or culture takes its town's.
        /// </summary>
        private static Settlement ReadSettlement(XmlElement element)
        {
            Settlement settlement = new Settlement
            {
                StringId = element.GetAttribute("id"),
                Name = new TextObject(element.GetAttribute("name")),
                OwnerClan = Ref<Clan>(element, "owner"),
                Culture = Ref<CultureObject>(element, "culture")
            };
            if (element.SelectSingleNode("Components/Town") is XmlElement town)
            {
                settlement.Town = new Town
                {
                    IsCastle = Bool(town, "is_castle"),
                    Prosperity = Float(town, "prosperity"),
                    Security = Float(town, "security"),
                    Loyalty = Float(town, "loyalty"),
                    FoodStocks = Float(town, "food_stocks"),
                    FoodStocksLimit = Int(town, "food_stocks_limit", 100),
                    FoodChange = Float(town, "food_change"),
                    WallLevel = Int(town, "wall_level", 1)
                };
                settlement.Town.ChangeGold(Int(town, "gold"));
            }
            else if (element.SelectSingleNode("Components/Village") is XmlElement village)
            {
                Settlement bound = Ref<Settlement>(village, "bound");
                settlement.Village = new Village
                {
                    Hearth = Float(village, "hearth"),
                    VillageState = Attr(village, "state") is string state ? (VillageStates)Enum.Parse(typeof(VillageStates), state) : VillageStates.Normal,
                    MarketTown = bound.Town
                };
                settlement.Village.ChangeGold(Int(village, "gold"));
                bound.BoundVillages.Add(settlement.Village);
                settlement.OwnerClan = settlement.OwnerClan ?? bound.OwnerClan;
                settlement.Culture = settlement.Culture ?? bound.Culture;
            }
            else if (element.SelectSingleNode("Components/Hideout") != null)
            {
                settlement.Hideout = new Hideout();
            }
            settlement.OwnerClan?.Settlements.Add(settlement);
            ReadItems(element, "Market", settlement.ItemRoster);
            foreach (XmlElement location in element.SelectNodes("Locations/Location").OfType<XmlElement>())
            {
                settlement.LocationComplex.Locations.Add(new Location(location.GetAttribute("id"),
                    location.GetAttribute("scenes").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
            }
            return settlement;
        }

        /// <summary>
        /// A hero: id, character (the NPCCharacter, by default the one with the hero's id, whose name,
        /// sex, culture, skills and equipment the hero takes), faction (a clan), age, gold, hit_points (100 by default), state
        /// (Hero.CharacterStates, Active by default), is_noble, is_wanderer, born_settlement,
        /// settlement (where the hero stays), notable_in (where the hero stays as a notable), and its
        /// Traits and Attributes (elements with id and value). Spouse and parents are linked after.
        /// </summary>
        private static Hero ReadHero(XmlElement element)
        {
            string id = element.GetAttribute("id");
            CharacterObject character = MBObjectManager.Instance.GetObject<CharacterObject>(Attr(element, "character")?.Split('.').Last() ?? id)
                ?? throw new InvalidDataException("No NPCCharacter for hero " + id);
            Hero hero = new Hero
            {
                StringId = id,
                Name = character.Name,
                IsFemale = character.IsFemale,
                Culture = character.Culture,
                Clan = Ref<Clan>(element, "faction"),
                Age = Float(element, "age"),
                Gold = Int(element, "gold"),
                HitPoints = Int(element, "hit_points", 100),
                IsNoble = Bool(element, "is_noble"),
                IsWanderer = Bool(element, "is_wanderer"),
                BornSettlement = Ref<Settlement>(element, "born_settlement"),
                StayingInSettlement = Ref<Settlement>(element, "settlement"),
                BattleEquipment = character.FirstBattleEquipment?.Clone(),
                CivilianEquipment = character.FirstCivilianEquipment?.Clone()
            };
            foreach (SkillObject skill in SkillObject.All)
            {
                hero.SetSkillValue(skill, character.GetSkillValue(skill));
            }
            character.HeroObject = hero;
            hero.SetCharacterObject(character);
            hero.ChangeState(Attr(element, "state") is string state ? (Hero.CharacterStates)Enum.Parse(typeof(Hero.CharacterStates), state) : Hero.CharacterStates.Active);
            if (Ref<Settlement>(element, "notable_in") is Settlement home)
            {
                home.Notables.Add(hero);
                hero.StayingInSettlement = home;
                hero.BornSettlement = hero.BornSettlement ?? home;
            }
            hero.UpdateHomeSettlement();
            foreach (XmlElement trait in element.SelectNodes("Traits/Trait").OfType<XmlElement>())
            {
                TraitObject traitObject = (TraitObject)typeof(DefaultTraits).GetProperty(trait.GetAttribute("id")).GetValue(null);
                hero.SetTraitLevel(traitObject, Int(trait, "value"));
            }
            foreach (XmlElement attribute in element.SelectNodes("Attributes/Attribute").OfType<XmlElement>())
            {
                hero.SetAttributeValue((CharacterAttributesEnum)Enum.Parse(typeof(CharacterAttributesEnum), attribute.GetAttribute("id")), Int(attribute, "value"));
            }
            return hero;
        }

        /// <summary>
        /// A party: id, name, leader (a hero, who heads the members), clan (by default the leader's),
        /// settlement (where it is), is_caravan, is_villager, and MemberRoster and PrisonRoster
        /// (Troop elements: id, number, wounded) and ItemRoster (Item elements: id, amount). A hero
        /// among the troops belongs to the party.
        /// </summary>
        private static MobileParty ReadParty(XmlElement element)
        {
            Hero leader = Ref<Hero>(element, "leader");
            MobileParty party = new MobileParty
            {
                StringId = element.GetAttribute("id"),
                Name = new TextObject(Attr(element, "name") ?? leader.Name + "'s Party"),
                LeaderHero = leader,
                ActualClan = Ref<Clan>(element, "clan") ?? leader?.Clan,
                CurrentSettlement = Ref<Settlement>(element, "settlement"),
                IsCaravan = Bool(element, "is_caravan"),
                IsVillager = Bool(element, "is_villager")
            };
            if (leader != null)
            {
                party.MemberRoster.AddToCounts(leader.CharacterObject, 1);
                leader.PartyBelongedTo = party;
            }
            ReadTroops(element, "MemberRoster", party, party.MemberRoster);
            ReadTroops(element, "PrisonRoster", party, party.PrisonRoster);
            ReadItems(element, "ItemRoster", party.ItemRoster);
            return party;
        }

        private static void ReadTroops(XmlElement element, string rosterName, MobileParty party, TroopRoster roster)
        {
            foreach (XmlElement troop in element.SelectNodes(rosterName + "/Troop").OfType<XmlElement>())
            {
                CharacterObject character = Ref<CharacterObject>(troop, "id");
                roster.AddToCounts(character, Int(troop, "number", 1), false, Int(troop, "wounded"));
                if (character.IsHero && roster == party.MemberRoster)
                {
                    character.HeroObject.PartyBelongedTo = party;
                }
            }
        }

        private static void ReadItems(XmlElement element, string rosterName, ItemRoster roster)
        {
            foreach (XmlElement item in element.SelectNodes(rosterName + "/Item").OfType<XmlElement>())
            {
                roster.AddToCounts(Ref<ItemObject>(item, "id"), Int(item, "amount", 1));
            }
        }

        private static string Attr(XmlElement element, string name)
        {
            string value = element.GetAttribute(name);
            return value.Length == 0 ? null : value;
        }

        private static int Int(XmlElement element, string name, int fallback = 0) =>
            Attr(element, name) is string value ? int.Parse(value, CultureInfo.InvariantCulture) : fallback;

        private static float Float(XmlElement element, string name) =>
            Attr(element, name) is string value ? float.Parse(value, CultureInfo.InvariantCulture) : 0f;

        private static bool Bool(XmlElement element, string name) => Attr(element, name) == "true";

        /// <summary>The object the attribute names ("Type.id", or the id alone); null when the attribute is empty.</summary>
        private static T Ref<T>(XmlElement element, string name) where T : MBObjectBase =>
            Attr(element, name) is string reference ? Find<T>(reference) ?? throw new InvalidDataException($"{element.Name} {element.GetAttribute("id")}: no {typeof(T).Name} {reference}") : null;

        private static T Find<T>(string reference) where T : MBObjectBase => MBObjectManager.Instance.GetObject<T>(reference.Substring(reference.IndexOf('.') + 1));
    }
}
