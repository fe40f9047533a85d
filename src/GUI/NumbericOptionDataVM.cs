/*
 * Binds a numeric engine option to a slider row. The constructor reads the option's current value,
 * bounds and discreteness once, and only then sets OptionValue, so the clamp uses the bounds it
 * has just read. Edits stay in this row until UpdateValue stores the value in the option and
 * commits it. Cancel puts back the value read at construction without committing. Min and Max are
 * read only once, so later changes to the option's bounds don't reach the row.
 */
using System;
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.GUI
{
    /// <summary>
    /// A slider row. Its value stays between the option's minimum and maximum and, for a discrete
    /// option, is rounded to a whole number.
    /// </summary>
    public class NumbericOptionDataVM : ConfigOptionsMenuItemVM
    {
        private readonly INumericOptionData _numericOptionData;
        /// <summary>
        /// The value to return to on Cancel; it is the raw stored value, so it can lie outside the
        /// bounds or be fractional.
        /// </summary>
        private readonly float _initialValue;
        private float _min;
        private float _max;
        private bool _isDiscrete;
        private float _optionValue;

        public NumbericOptionDataVM(ConfigMenuVM mainOptionsVM, INumericOptionData option, TextObject name, TextObject description, ConfigMenuVM.OptionsDataType typeID)
            : base(mainOptionsVM, option, name, description, typeID)
        {
            _numericOptionData = option;
            _initialValue = option.GetValue(false);
            Min = option.GetMinValue();
            Max = option.GetMaxValue();
            IsDiscrete = option.GetIsDiscrete();
            // This must run after Min, Max and IsDiscrete are set, because the setter clamps and
            // rounds using those fields. Before they are set both bounds are 0, and any value
            // would be clamped to 0.
            OptionValue = _initialValue;
        }

        [DataSourceProperty]
        public float Min
        {
            get
            {
                return _min;
            }
            set
            {
                if (value != _min)
                {
                    _min = value;
                    OnPropertyChanged("Min");
                }
            }
        }

        [DataSourceProperty]
        public float Max
        {
            get
            {
                return _max;
            }
            set
            {
                if (value != _max)
                {
                    _max = value;
                    OnPropertyChanged("Max");
                }
            }
        }

        [DataSourceProperty]
        public bool IsDiscrete
        {
            get
            {
                return _isDiscrete;
            }
            set
            {
                if (value != _isDiscrete)
                {
                    _isDiscrete = value;
                    OnPropertyChanged("IsDiscrete");
                }
            }
        }

        [DataSourceProperty]
        public float OptionValue
        {
            get
            {
                return _optionValue;
            }
            set
            {
                // Clamps first and rounds second. With Min 0, Max 10 and a discrete option, 12.6
                // becomes 10. Math.Round sends halves to the even neighbour, so 2.5 gives 2 and
                // 3.5 gives 4.
                float newValue = Math.Max(_min, Math.Min(_max, value));
                if (_isDiscrete)
                {
                    newValue = (float)Math.Round(newValue);
                }
                // The comparison uses the adjusted value, so a set that clamps or rounds to the
                // current value raises no notification.
                if (newValue != _optionValue)
                {
                    _optionValue = newValue;
                    OnPropertyChanged("OptionValue");
                }
            }
        }

        public override void UpdateValue()
        {
            // Commit has to follow SetValue, which is what hands the row's clamped value to the
            // option.
            _numericOptionData.SetValue(OptionValue);
            _numericOptionData.Commit();
        }

        public override void Cancel()
        {
            // The row's setter clamps again, but the option itself gets the raw initial value.
            OptionValue = _initialValue;
            _numericOptionData.SetValue(_initialValue);
        }
    }
}
