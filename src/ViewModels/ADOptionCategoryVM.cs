/*
 * Builds one settings category from a sequence of option data and forwards refresh, change checks,
 * cancel and apply to every wrapped option. Boolean options become ADBooleanOptionDataVM rows and
 * numeric ones become ADNumericOptionDataVM rows. Entries that are not ADGenericOptionData, that
 * are actions, or that are neither boolean nor numeric get no row.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine.Options;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer.ViewModels
{
    public class ADOptionCategoryVM : ViewModel
    {
        private readonly TextObject _nameObj;

        private string _name;

        private MBBindingList<ADGenericOptionDataVM> _options;

        private const string ControllerIdentificationModifier = "_controller";

        [DataSourceProperty]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    this._name = value;
                    base.OnPropertyChangedWithValue<string>(value, "Name");
                }
            }
        }

        [DataSourceProperty]
        public MBBindingList<ADGenericOptionDataVM> Options
        {
            get
            {
                return this._options;
            }
            set
            {
                if (this._options != value)
                {
                    this._options = value;
                    base.OnPropertyChangedWithValue<MBBindingList<ADGenericOptionDataVM>>(value, "Options");
                }
            }
        }

        public ADOptionCategoryVM(ADConfigVM options, TextObject name, IEnumerable<IOptionData> targetList)
        {
            this._options = new MBBindingList<ADGenericOptionDataVM>();
            this._nameObj = name;
            // Sets a global text variable to 0 before any option text is resolved.
            MBTextManager.SetTextVariable("IS_PLAYSTATION", 0);
            foreach (IOptionData optionData in targetList)
            {
                // Skips entries that are not ADGenericOptionData and skips actions, so the list
                // can be shorter than targetList, or empty.
                ADGenericOptionData adOption = optionData as ADGenericOptionData;
                if (adOption == null || adOption.IsAction())
                {
                    continue;
                }
                TextObject text = adOption.Name;
                TextObject text2 = adOption.Description;
                // Sets the newline variable on the option's own description object so embedded
                // newline tokens resolve to line breaks.
                text2.SetTextVariable("newline", "\n");
                // Boolean is tested first, so data implementing both interfaces becomes a boolean
                // row. Image IDs append _0 and _1 to the resolved name: a name resolving to Auto
                // Sell gives Auto Sell_0 and Auto Sell_1.
                if (adOption is IBooleanOptionData booleanOption)
                {
                    this._options.Add(new ADBooleanOptionDataVM(booleanOption, text, text2)
                    {
                        ImageIDs = new string[]
                        {
                            string.Format("{0}_0", text),
                            string.Format("{0}_1", text)
                        }
                    });
                }
                else if (adOption is INumericOptionData option)
                {
                    this._options.Add(new ADNumericOptionDataVM(option, text, text2));
                }
            }
            // Resolves the category name and cascades to the rows.
            this.RefreshValues();
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
            this.Name = this._nameObj.ToString();
            foreach (ADGenericOptionDataVM option in this._options)
            {
                option.RefreshValues();
            }
        }

        /// <summary>
        /// True if any row reports a change; false for an empty category.
        /// </summary>
        internal bool IsChanged()
        {
            return this._options.Any(o => o.IsChanged());
        }

        internal void Cancel()
        {
            foreach (ADGenericOptionDataVM option in this._options)
            {
                option.Cancel();
            }
        }

        internal void ApplyValues()
        {
            foreach (ADGenericOptionDataVM option in this._options)
            {
                option.ApplyValue();
            }
        }
    }
}
