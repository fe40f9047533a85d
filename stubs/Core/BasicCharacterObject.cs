// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class BasicCharacterObject : MBObjectBase
    {
        private TextObject _basicName = TextObject.Empty;

        public virtual TextObject Name
        {
            get => _basicName;
            set => _basicName = value;
        }

        public virtual bool IsFemale { get; set; }

        public virtual bool IsHero => false;

        /// <summary>A regular troop (not a hero, not a civilian).</summary>
        public virtual bool IsSoldier => false;

        public int Level { get; set; }

        private readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();

        public virtual int GetSkillValue(SkillObject skill) => _skills.TryGetValue(skill, out int value) ? value : 0;

        public virtual void SetSkillValue(SkillObject skill, int value) => _skills[skill] = value;

        /// <summary>Rides a horse.</summary>
        public virtual bool IsMounted { get; set; }

        /// <summary>Fights with a bow or crossbow.</summary>
        public virtual bool IsArcher { get; set; }

        /// <summary>Neither mounted nor an archer: fights on foot in melee.</summary>
        public bool IsInfantry => !IsMounted && !IsArcher;

        /// <summary>The formation the troop joins by default.</summary>
        public FormationClass DefaultFormationClass { get; private set; }

        /// <summary>The formation group number (0 to 3) the troop joins by default.</summary>
        public int DefaultFormationGroup { get; set; }

        private List<Equipment> _equipments;
        private MBReadOnlyList<Equipment> _equipmentsAsReadOnlyList;

        public BasicCharacterObject()
        {
            _equipments = new List<Equipment> { new Equipment(false), new Equipment(true) };
            _equipmentsAsReadOnlyList = _equipments.GetReadOnlyList();
        }

        /// <summary>Gives the character a new list of sets, an empty battle and civilian one; the old list stays as it was.</summary>
        protected void ResetEquipments()
        {
            _equipments = new List<Equipment> { new Equipment(false), new Equipment(true) };
            _equipmentsAsReadOnlyList = _equipments.GetReadOnlyList();
        }

        /// <summary>The sets a character is loaded with; InitializeEquipmentsOnLoad takes them.</summary>
        private MBEquipmentRoster _equipmentRoster = null;

        /// <summary>The character's sets become those of that character's equipment roster, when it has one.</summary>
        public void InitializeEquipmentsOnLoad(BasicCharacterObject character)
        {
            if (character._equipmentRoster != null)
            {
                _equipments = character._equipmentRoster.AllEquipments.ToList();
                _equipmentsAsReadOnlyList = _equipments.GetReadOnlyList();
            }
        }

        /// <summary>Every equipment set of the character, battle and civilian.</summary>
        public virtual MBReadOnlyList<Equipment> AllEquipments => _equipmentsAsReadOnlyList;

        public Equipment FirstBattleEquipment
        {
            get => AllEquipments.FirstOrDefault(e => !e.IsCivilian);
            set => SetFirstEquipment(value, false);
        }

        public Equipment FirstCivilianEquipment
        {
            get => AllEquipments.FirstOrDefault(e => e.IsCivilian);
            set => SetFirstEquipment(value, true);
        }

        /// <summary>Puts the set in place of the first battle (or civilian) set, or adds it.</summary>
        private void SetFirstEquipment(Equipment equipment, bool civilian)
        {
            int index = _equipments.FindIndex(e => e.IsCivilian == civilian);
            if (index < 0)
            {
                _equipments.Add(equipment);
            }
            else
            {
                _equipments[index] = equipment;
            }
        }

        /// <summary>The equipment the character fights in: the first battle set.</summary>
        public Equipment Equipment => FirstBattleEquipment;

        public StaticBodyProperties StaticBodyPropertiesMin { get; set; }

        public StaticBodyProperties StaticBodyPropertiesMax { get; set; }

        private DynamicBodyProperties _dynamicBodyPropertiesMax;

        public BodyProperties GetBodyPropertiesMax() => new BodyProperties(_dynamicBodyPropertiesMax, StaticBodyPropertiesMax);

        /// <summary>How the character looks when it appears: its face (the lower key) and body.</summary>
        public virtual BodyProperties GetBodyProperties(Equipment equipment, int seed = -1) => new BodyProperties(_dynamicBodyPropertiesMax, StaticBodyPropertiesMin);

        /// <summary>Sets the face and body the character's appearances use.</summary>
        protected void SetBodyProperties(BodyProperties min, BodyProperties max)
        {
            StaticBodyPropertiesMin = min.StaticProperties;
            StaticBodyPropertiesMax = max.StaticProperties;
            _dynamicBodyPropertiesMax = max.DynamicProperties;
        }
    }

    public enum FormationClass
    {
        Infantry,
        Ranged,
        Cavalry,
        HorseArcher
    }

    public interface IMission
    {
    }
}
