// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A hero's progress: the experience gathered in each skill.</summary>
    public class HeroDeveloper
    {
        private readonly Dictionary<SkillObject, int> _skillXps = new Dictionary<SkillObject, int>();

        /// <summary>Sets the experience of the skill.</summary>
        public void SetPropertyValue(SkillObject skill, int value) => _skillXps[skill] = value;

        /// <summary>The experience of the skill.</summary>
        internal int GetPropertyValue(SkillObject skill) => _skillXps.TryGetValue(skill, out int value) ? value : 0;
    }
}
