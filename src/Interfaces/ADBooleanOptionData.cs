using System;
using TaleWorlds.Engine.Options;
using TaleWorlds.Localization;

namespace ArmsDealer.Interfaces
{
    /// <summary>
    /// Custom option data class for boolean options in the ArmsDealer mod.
    /// Inherits from ADGenericOptionData to provide additional customization.
    /// </summary>
    public class ADBooleanOptionData : ADGenericOptionData, IBooleanOptionData
    {
        /// <summary>
        /// Initializes a new instance of the ADBooleanOptionData class.
        /// </summary>
        /// <param name="name">The name of the option.</param>
        /// <param name="description">A description of what the option does.</param>
        /// <param name="value">The initial value of the option.</param>
        /// <param name="commit">Callback function for when this option changes.</param>
        public ADBooleanOptionData(TextObject name, TextObject description, float value, Action<float> commit)
            : base(name, description, value, commit)
        {
        }
    }
}
