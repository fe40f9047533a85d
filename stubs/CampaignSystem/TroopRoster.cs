// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public struct TroopRosterElement
    {
        public CharacterObject Character { get; }

        public int Number { get; set; }

        public int WoundedNumber { get; set; }

        public int Xp { get; set; }

        public TroopRosterElement(CharacterObject character)
        {
            Character = character;
            Number = 0;
            WoundedNumber = 0;
            Xp = 0;
        }
    }

    /// <summary>Troops and heroes by character, with how many are wounded and their experience.</summary>
    public class TroopRoster
    {
        // The elements are kept in an array named data, the first _count of them in use; _elements
        // is a list-like view of them.
        private TroopRosterElement[] data = new TroopRosterElement[4];
        private int _count;

        private ElementList _elements => new ElementList(this);

        public TroopRoster()
        {
        }

        public TroopRoster(PartyBase ownerParty)
        {
            OwnerParty = ownerParty;
        }

        /// <summary>A loose roster, of no party.</summary>
        public static TroopRoster CreateDummyTroopRoster() => new TroopRoster();

        /// <summary>The party whose roster this is; null for a loose roster.</summary>
        public PartyBase OwnerParty { get; }

        /// <summary>Sets how many of the element at the index are wounded.</summary>
        public void SetElementWoundedNumber(int index, int number)
        {
            TroopRosterElement element = _elements[index];
            element.WoundedNumber = number;
            _elements[index] = element;
        }

        /// <summary>Takes every troop out.</summary>
        public void Clear() => _elements.Clear();

        private sealed class ElementList : IEnumerable<TroopRosterElement>
        {
            private readonly TroopRoster _roster;

            public ElementList(TroopRoster roster)
            {
                _roster = roster;
            }

            public int Count => _roster._count;

            public TroopRosterElement this[int index]
            {
                get
                {
                    CheckIndex(index);
                    return _roster.data[index];
                }
                set
                {
                    CheckIndex(index);
                    _roster.data[index] = value;
                }
            }

            private void CheckIndex(int index)
            {
                if (index < 0 || index >= _roster._count)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(index));
                }
            }

            public void Add(TroopRosterElement element) => Insert(_roster._count, element);

            public void Insert(int index, TroopRosterElement element)
            {
                if (_roster._count == _roster.data.Length)
                {
                    System.Array.Resize(ref _roster.data, _roster.data.Length * 2);
                }
                System.Array.Copy(_roster.data, index, _roster.data, index + 1, _roster._count - index);
                _roster.data[index] = element;
                _roster._count++;
            }

            public void RemoveAt(int index)
            {
                CheckIndex(index);
                _roster._count--;
                System.Array.Copy(_roster.data, index + 1, _roster.data, index, _roster._count - index);
                _roster.data[_roster._count] = default(TroopRosterElement);
            }

            public int FindIndex(System.Predicate<TroopRosterElement> match)
            {
                for (int i = 0; i < _roster._count; i++)
                {
                    if (match(_roster.data[i]))
                    {
                        return i;
                    }
                }
                return -1;
            }

            public void Clear()
            {
                System.Array.Clear(_roster.data, 0, _roster.data.Length);
                _roster._count = 0;
            }

            public IEnumerator<TroopRosterElement> GetEnumerator()
            {
                for (int i = 0; i < _roster._count; i++)
                {
                    yield return _roster.data[i];
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public int Count => _elements.Count;

        public int TotalManCount => _elements.Sum(e => e.Number);

        public int TotalWounded => _elements.Sum(e => e.WoundedNumber);

        public int AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0, int xpChange = 0, bool removeDepleted = true, int index = -1)
        {
            int i = _elements.FindIndex(e => e.Character == character);
            if (i < 0)
            {
                _elements.Add(new TroopRosterElement(character));
                i = _elements.Count - 1;
            }
            TroopRosterElement element = _elements[i];
            element.Number += count;
            element.WoundedNumber += woundedCount;
            element.Xp += xpChange;
            if (removeDepleted && element.Number <= 0)
            {
                _elements.RemoveAt(i);
                return -1;
            }
            _elements[i] = element;
            return i;
        }

        public TroopRosterElement GetElementCopyAtIndex(int index) => _elements[index];

        /// <summary>Adds every troop of the other roster (counts, wounded and experience).</summary>
        public void Add(TroopRoster troopRoster)
        {
            foreach (TroopRosterElement element in troopRoster.GetTroopRoster())
            {
                AddToCounts(element.Character, element.Number, false, element.WoundedNumber, element.Xp);
            }
        }

        /// <summary>Walks a copy of the elements, so the roster may change meanwhile.</summary>
        public IEnumerator<TroopRosterElement> GetEnumerator() => _elements.ToList().GetEnumerator();

        /// <summary>Changes the count and the wounded count of the element at the index; wounded stay between 0 and the count.</summary>
        public void AddToCountsAtIndex(int index, int countChange, int woundedCountChange = 0, int xpChange = 0, bool removeDepleted = true)
        {
            TroopRosterElement element = _elements[index];
            element.Number += countChange;
            element.WoundedNumber = System.Math.Max(0, System.Math.Min(element.Number, element.WoundedNumber + woundedCountChange));
            element.Xp += xpChange;
            if (removeDepleted && element.Number <= 0)
            {
                _elements.RemoveAt(index);
                return;
            }
            _elements[index] = element;
        }

        /// <summary>Takes that many of the character out of the roster; nothing if it is not there.</summary>
        public void RemoveTroop(CharacterObject troop, int numberToRemove = 1, UniqueTroopDescriptor troopSeed = default(UniqueTroopDescriptor), int xp = 0)
        {
            int i = FindIndexOfTroop(troop);
            if (i >= 0)
            {
                AddToCountsAtIndex(i, -numberToRemove);
            }
        }

        public int FindIndexOfTroop(CharacterObject character) => _elements.FindIndex(e => e.Character == character);

        /// <summary>How many of the character the roster holds.</summary>
        public int GetTroopCount(CharacterObject troop) => _elements.Where(e => e.Character == troop).Sum(e => e.Number);

        /// <summary>The characters in the roster, as a copy, so the roster may change while it is walked.</summary>
        public IEnumerable<CharacterObject> Troops => _elements.Select(e => e.Character).ToList();

        /// <summary>Adds experience to a character's element; nothing if the character is not in the roster.</summary>
        public void AddXpToTroop(int xpAmount, CharacterObject character)
        {
            int i = FindIndexOfTroop(character);
            if (i >= 0)
            {
                TroopRosterElement element = _elements[i];
                element.Xp += xpAmount;
                _elements[i] = element;
            }
        }

        public List<TroopRosterElement> GetTroopRoster() => _elements.ToList();
    }
}
