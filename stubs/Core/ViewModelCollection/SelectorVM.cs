// Stand-in for the game's TaleWorlds.Core (ViewModelCollection), not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Core.ViewModelCollection
{
    /// <summary>One item of a selector; the stand-in's selector keeps its items' texts itself.</summary>
    public class SelectorItemVM : ViewModel
    {
    }

    /// <summary>
    /// A drop-down of texts. A player picks one by setting SelectedIndex; a new index in range calls
    /// the change handler (setting up the selector does not).
    /// </summary>
    public class SelectorVM<T> : ViewModel where T : SelectorItemVM
    {
        private readonly List<string> _texts;
        private readonly Action<SelectorVM<T>> _onChange;
        private int _selectedIndex;

        public SelectorVM(IEnumerable<string> list, int selectedIndex, Action<SelectorVM<T>> onChange)
        {
            _texts = new List<string>(list);
            _selectedIndex = selectedIndex;
            _onChange = onChange;
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value != _selectedIndex && value >= 0 && value < _texts.Count)
                {
                    _selectedIndex = value;
                    OnPropertyChanged(nameof(SelectedIndex));
                    _onChange?.Invoke(this);
                }
            }
        }
    }
}
