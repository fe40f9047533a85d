/*
 * A boolean option that stores its state as a float, with 1 meaning on, and passes that state to a
 * callback supplied by its creator when Commit is called.
 */
using System;
using TaleWorlds.Engine.Options;
using ArmsDealer.GUI;

namespace ArmsDealer.GUIVM
{
    public class ToggleOption : OptionUtils, IBooleanOptionData, IOptionData
    {
        private Action<bool> _onCommit;


        public ToggleOption( string name, string description, string extraDescription, string requirements, float currentValue, Action<bool> onCommit) 
            : base(name, description, currentValue, extraDescription ,requirements)
        {
            _onCommit = onCommit;
        }
      
        public void Commit()
        {
            // Only exactly 1 counts as on; a value of 0.5 or 2 would commit false.
            _onCommit(em == 1);
        }

        public object GetOptionType()
        {
            return ConfigMenuVM.OptionsDataType.BooleanOption;
        }
        public bool IsNative() { return false; }
        public float GetValue(bool forceRefresh)
        {
            return em;
        }
    }
}
