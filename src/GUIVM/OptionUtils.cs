/*
 * Base class for the mod's own option entries. It stores a display name, a description built from
 * optional notes and requirements, and the current value as a float. Subclasses read that value
 * through the protected field em and commit it in their own way.
 */
using System;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using ArmsDealer.GUI;
using TaleWorlds.Engine.Options;
using TaleWorlds.CampaignSystem;

namespace ArmsDealer.GUIVM
{
    [Serializable]
    public abstract class OptionUtils
    {
        private string _name;

        private string _description;

        protected float em;

        private string name;

        private string description;
        /// <summary>
        /// The extra notes and then the requirements are each appended after three spaced line
        /// breaks and a label line. With both given, the description reads: description, notes
        /// block, requirements block. Null or empty text adds nothing.
        /// </summary>
        public OptionUtils(string name, string description, float currentValue, string extraDescription = null, string requirements = null)
        {
            _name = name;
            _description = description;
            em = currentValue;

            if (extraDescription != null && extraDescription.Length > 0)
            {
                _description += "\n \n \n" + "备注" + "\n" + extraDescription;
            }

            if (requirements != null && requirements.Length > 0)
            {
                _description += "\n \n \n" + "需要" + "\n" + requirements;
            }
        }
        protected OptionUtils(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        internal OptionUtils()
        {
        }

        public string getName()
        {
            return _name;
        }
        public string getDescription()
        {
            return _description;
        }
        public float GetDefaultValue()
        {
            return 0f;
        }

        public float GetValue()
        {
            return em;
        }

        public void SetValue(float value)
        {
            em = value;
        }
    }
}
