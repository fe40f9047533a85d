/*
 * A numeric option that only reports the bounds and discreteness it was given; the row that reads
 * it does the clamping. GetValue ignores forceRefresh and returns em. Commit passes the same em to
 * the delegate given at construction.
 */
using System;
using TaleWorlds.Engine.Options;

namespace ArmsDealer.GUIVM
{
    public class NumbericOption : OptionUtils, INumericOptionData, IOptionData
    {
        /// <summary>
        /// Not checked for null; Commit calls it directly, so a null delegate makes Commit throw.
        /// </summary>
        private Action<float> _onCommit;

        private bool _isDiscrete;

        private float _min;

        private float _max;


        public NumbericOption(string name, string description, string extraDescription, bool isDiscrete, float min, float max, float currentValue, Action<float> onCommit)
            : base(name, description, currentValue, extraDescription)
        {
            _isDiscrete = isDiscrete;
            _min = min;
            _max = max;
            _onCommit = onCommit;
        }

        /// <summary>
        /// Sends the stored value as it is; the caller's delegate does any cast.
        /// </summary>
        public void Commit()
        {
            _onCommit(em);
        }

        public float GetValue(bool forceRefresh)
        {
            return em;
        }

        public float GetMinValue() { return _min; }

        public float GetMaxValue() { return _max; }

        public bool GetIsDiscrete() { return _isDiscrete; }
    }
}
