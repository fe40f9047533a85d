// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Hero : MBObjectBase
    {
        public static Hero MainHero { get; set; }

        public static Hero OneToOneConversationHero => Campaign.Current?.ConversationManager.OneToOneConversationHero;

        public TextObject Name { get; set; } = TextObject.Empty;

        public CharacterObject CharacterObject { get; set; }

        private Clan _clan;

        /// <summary>Setting it moves the hero from the old clan's Heroes to the new one's.</summary>
        public Clan Clan
        {
            get => _clan;
            set
            {
                _clan?.Heroes.Remove(this);
                _clan = value;
                if (value != null && !value.Heroes.Contains(this))
                {
                    value.Heroes.Add(this);
                }
            }
        }

        public int Gold { get; set; }

        public bool IsFemale { get; set; }

        public IFaction MapFaction => Clan?.Kingdom != null ? (IFaction)Clan.Kingdom : Clan;

        public List<Hero> Children { get; } = new List<Hero>();

        public Hero Spouse { get; set; }

        public MobileParty PartyBelongedTo { get; set; }

        public void ChangeHeroGold(int changeAmount) => Gold += changeAmount;

        public float Age { get; set; }

        public CultureObject Culture { get; set; }

        /// <summary>A wanderer: someone the player can hire as a companion.</summary>
        public bool IsWanderer { get; set; }

        public bool IsPlayerCompanion => IsWanderer && Clan != null && Clan == Clan.PlayerClan;

        public bool IsArtisan => CharacterObject?.Occupation == Occupation.Artisan;

        public bool IsGangLeader => CharacterObject?.Occupation == Occupation.GangLeader;

        public bool IsMerchant => CharacterObject?.Occupation == Occupation.Merchant;

        public bool CanBeCompanion => IsWanderer && Clan == null;

        /// <summary>The player has talked with the hero before (set when a conversation with the hero ends).</summary>
        internal bool HasMet { get; set; }

        private Hero _father;
        private Hero _mother;

        /// <summary>Setting a parent moves the hero from the old parent's Children to the new one's.</summary>
        public Hero Father
        {
            get => _father;
            set => SetParent(ref _father, value);
        }

        public Hero Mother
        {
            get => _mother;
            set => SetParent(ref _mother, value);
        }

        private void SetParent(ref Hero parent, Hero value)
        {
            parent?.Children.Remove(this);
            parent = value;
            if (value != null && !value.Children.Contains(this))
            {
                value.Children.Add(this);
            }
        }

        private readonly Dictionary<TraitObject, int> _traits = new Dictionary<TraitObject, int>();
        private readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();
        private readonly HeroDeveloper _heroDeveloper = new HeroDeveloper();
        private readonly Dictionary<CharacterAttributesEnum, int> _attributes = new Dictionary<CharacterAttributesEnum, int>();
        private readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();

        public int GetTraitLevel(TraitObject trait) => _traits.TryGetValue(trait, out int level) ? level : 0;

        public void SetTraitLevel(TraitObject trait, int value) => _traits[trait] = value;

        public int GetSkillValue(SkillObject skill) => _skills.TryGetValue(skill, out int value) ? value : 0;

        public void SetSkillValue(SkillObject skill, int value) => _skills[skill] = value;

        /// <summary>
        /// Adds experience to the skill (counted from at least what its current level needs); the skill
        /// goes up a level each time its experience reaches what the model asks for that level.
        /// </summary>
        public void AddSkillXp(SkillObject skill, float xpAmount)
        {
            CharacterDevelopmentModel model = Campaign.Current?.Models.CharacterDevelopmentModel;
            int xp = _heroDeveloper.GetPropertyValue(skill);
            if (model != null)
            {
                xp = System.Math.Max(xp, model.GetXpRequiredForSkillLevel(GetSkillValue(skill)));
            }
            xp += (int)xpAmount;
            _heroDeveloper.SetPropertyValue(skill, xp);
            while (model != null && xp >= model.GetXpRequiredForSkillLevel(GetSkillValue(skill) + 1))
            {
                SetSkillValue(skill, GetSkillValue(skill) + 1);
            }
        }

        public int GetAttributeValue(CharacterAttributesEnum attribute) => _attributes.TryGetValue(attribute, out int value) ? value : 0;

        public void SetAttributeValue(CharacterAttributesEnum attribute, int value) => _attributes[attribute] = value;

        internal int GetRelation(Hero otherHero) => otherHero != null && _relations.TryGetValue(otherHero, out int value) ? value : 0;

        /// <summary>Sets the relation between the two heroes, the same seen from either side.</summary>
        public void SetPersonalRelation(Hero otherHero, int value)
        {
            _relations[otherHero] = value;
            otherHero._relations[this] = value;
        }

        public float GetRelationWithPlayer() => CharacterRelationManager.GetHeroRelation(this, MainHero);

        public enum CharacterStates
        {
            NotSpawned,
            Active,
            Fugitive,
            Prisoner,
            Released,
            Dead,
            Disabled,
            Traveling
        }

        /// <summary>Every hero registered with the object manager.</summary>
        public static List<Hero> All => MBObjectManager.Instance.GetObjectTypeList<Hero>();

        private CharacterStates _heroState;

        public CharacterStates HeroState
        {
            get => _heroState;
            private set => _heroState = value;
        }

        public void ChangeState(CharacterStates newState) => HeroState = newState;

        public bool IsAlive => HeroState != CharacterStates.Dead;

        public bool IsPrisoner => HeroState == CharacterStates.Prisoner;

        public bool IsChild => Age < 18f;

        public bool IsNoble { get; set; }

        public bool IsOutlaw { get; set; }

        public int HitPoints { get; set; } = 100;

        public int MaxHitPoints { get; set; } = 100;

        /// <summary>The settlement the hero stays in, if any.</summary>
        public Settlement StayingInSettlement { get; set; }

        public Settlement CurrentSettlement => PartyBelongedTo?.CurrentSettlement ?? StayingInSettlement;

        public Settlement BornSettlement { get; set; }

        public Settlement HomeSettlement { get; private set; }

        public Settlement LastSeenPlace { get; set; }

        public void UpdateHomeSettlement() => HomeSettlement = BornSettlement;

        /// <summary>Taken up by an event: here, a battle the hero's party is in.</summary>
        public bool IsOccupiedByAnEvent() => PartyBelongedTo?.Party.MapEventSide != null;

        public void SetCharacterObject(CharacterObject characterObject) => CharacterObject = characterObject;

        /// <summary>Makes the hero a woman or a man.</summary>
        public void UpdatePlayerGender(bool isFemale) => IsFemale = isFemale;

        /// <summary>The hero's face: its key.</summary>
        public StaticBodyProperties StaticBodyProperties { get; private set; }

        public float Weight { get; set; }

        public float Build { get; set; }

        /// <summary>How the hero looks: the face with the hero's age, weight and build.</summary>
        public BodyProperties BodyProperties => new BodyProperties(new DynamicBodyProperties(Age, Weight, Build), StaticBodyProperties);

        /// <summary>What the hero wears in battle; null until it is given one.</summary>
        public Equipment BattleEquipment { get; internal set; }

        public Equipment CivilianEquipment { get; internal set; }

        /// <summary>The hero has been set up in the campaign.</summary>
        public bool IsInitialized { get; private set; }

        private readonly List<string> _occupiedEvents = new List<string>();

        /// <summary>The events (by name) the hero is taken up by.</summary>
        public IEnumerable<string> GetHeroOccupiedEvents() => _occupiedEvents.ToList();

        public void RemoveEventFromOccupiedHero(string occupiedEvent) => _occupiedEvents.Remove(occupiedEvent);

        public override string ToString() => Name.ToString();
    }
}
