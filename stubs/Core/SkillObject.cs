// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    /// <summary>A skill; heroes and characters hold a level in each.</summary>
    public sealed class SkillObject : MBObjectBase
    {
        public SkillObject(string stringId)
        {
            StringId = stringId;
            Name = new TextObject(stringId);
        }

        public TextObject Name { get; }

        /// <summary>
        /// Every skill, the weapon skills first (one-handed, two-handed, polearm, bow, crossbow,
        /// throwing), then riding and athletics, then the others. A skill added to DefaultSkills
        /// goes here too.
        /// </summary>
        public static List<SkillObject> All { get; } = new List<SkillObject>
        {
            DefaultSkills.OneHanded, DefaultSkills.TwoHanded, DefaultSkills.Polearm, DefaultSkills.Bow,
            DefaultSkills.Crossbow, DefaultSkills.Throwing, DefaultSkills.Riding, DefaultSkills.Athletics,
            DefaultSkills.Roguery, DefaultSkills.Charm, DefaultSkills.Trade
        };

        /// <summary>The skill at that place in All.</summary>
        public static SkillObject GetSkill(int index) => All[index];
    }

    /// <summary>The skills ArmsDealer reads or writes.</summary>
    public static class DefaultSkills
    {
        public static SkillObject OneHanded { get; } = new SkillObject("OneHanded");
        public static SkillObject TwoHanded { get; } = new SkillObject("TwoHanded");
        public static SkillObject Polearm { get; } = new SkillObject("Polearm");
        public static SkillObject Bow { get; } = new SkillObject("Bow");
        public static SkillObject Crossbow { get; } = new SkillObject("Crossbow");
        public static SkillObject Throwing { get; } = new SkillObject("Throwing");
        public static SkillObject Riding { get; } = new SkillObject("Riding");
        public static SkillObject Athletics { get; } = new SkillObject("Athletics");
        public static SkillObject Roguery { get; } = new SkillObject("Roguery");
        public static SkillObject Charm { get; } = new SkillObject("Charm");
        public static SkillObject Trade { get; } = new SkillObject("Trade");
    }

    /// <summary>The character attributes ArmsDealer reads.</summary>
    public enum CharacterAttributesEnum
    {
        Vigor,
        Social,
        Intelligence
    }
}
