/*
 * Serializable record of a created character: its defaults are level 11, zero XP, eight skill
 * values of 60, six zeroed skill-XP entries, and IsCreated false.
 */
using System;

namespace ArmsDealer
{
    [Serializable]
    public class CharacterObjSavedData
    {
        public CharacterObjSavedData()
        {
            Name = "";
            IsFemale = false;
            Level = 11;
            XP = 0;
            SkillValue = new int[] {60,60,60,60,60,60,60,60};
            SkillXPValue = new int[6];
            IsCreated = false;
        }
        public string Name { get; set; }
        public bool IsFemale { get; set; }
        public int Level { get; set; }
        public int XP { get; set; }
        public int[] SkillValue { get; set; }
        public int[] SkillXPValue { get; set; }
        public bool IsCreated { get; set; }
    }
}
