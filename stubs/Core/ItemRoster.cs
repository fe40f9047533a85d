// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.Core
{
    public struct ItemRosterElement
    {
        public EquipmentElement EquipmentElement { get; }

        public int Amount { get; set; }

        public ItemRosterElement(ItemObject item, int amount = 1, ItemModifier itemModifier = null)
        {
            EquipmentElement = new EquipmentElement(item, itemModifier);
            Amount = amount;
        }

        public ItemRosterElement(EquipmentElement equipmentElement, int amount)
        {
            EquipmentElement = equipmentElement;
            Amount = amount;
        }

        public bool IsEmpty => EquipmentElement.IsEmpty;
    }

    public struct EquipmentElement
    {
        public ItemObject Item { get; }

        /// <summary>The item's quality (such as rusty or fine), or null for a plain one.</summary>
        public ItemModifier ItemModifier { get; }

        public static readonly EquipmentElement Invalid = default(EquipmentElement);

        public bool IsEmpty => Item == null;

        public EquipmentElement(ItemObject item, ItemModifier itemModifier = null)
        {
            Item = item;
            ItemModifier = itemModifier;
        }
    }

    /// <summary>An item's quality, such as rusty or fine.</summary>
    public class ItemModifier : TaleWorlds.ObjectSystem.MBObjectBase
    {
    }

    /// <summary>Items and their amounts, such as a party's inventory or a market's stock.</summary>
    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _elements = new List<ItemRosterElement>();

        public ItemRoster()
        {
        }

        public ItemRoster(ItemRoster other)
        {
            _elements.AddRange(other._elements);
        }

        public int Count => _elements.Count;

        /// <summary>How many food items the roster holds.</summary>
        public int TotalFood => _elements.Where(e => e.EquipmentElement.Item != null && e.EquipmentElement.Item.IsFood).Sum(e => e.Amount);

        public ItemRosterElement[] GetCopyOfAllElements() => _elements.ToArray();

        public ItemRosterElement this[int index] => _elements[index];

        public int AddToCounts(ItemObject item, int number) => AddToCounts(new EquipmentElement(item), number);

        /// <summary>Changes the amount of the item (of that quality); an entry that reaches 0 is taken out.</summary>
        public int AddToCounts(EquipmentElement rosterElement, int number)
        {
            int index = _elements.FindIndex(e => e.EquipmentElement.Equals(rosterElement));
            if (index < 0)
            {
                if (number <= 0)
                {
                    return -1;
                }
                _elements.Add(new ItemRosterElement(rosterElement, number));
                return _elements.Count - 1;
            }
            ItemRosterElement element = _elements[index];
            element.Amount += number;
            if (element.Amount <= 0)
            {
                _elements.RemoveAt(index);
                return -1;
            }
            _elements[index] = element;
            return index;
        }

        public int GetItemNumber(ItemObject item) => _elements.Where(e => e.EquipmentElement.Item == item).Sum(e => e.Amount);

        public void Clear() => _elements.Clear();

        /// <summary>Adds the element's amount of its item.</summary>
        public int Add(ItemRosterElement itemRosterElement) => AddToCounts(itemRosterElement.EquipmentElement, itemRosterElement.Amount);

        /// <summary>Takes the element's amount of its item out (the whole entry when that is all of it).</summary>
        public void Remove(ItemRosterElement itemRosterElement, bool removeDepleted = true)
        {
            AddToCounts(itemRosterElement.EquipmentElement, -itemRosterElement.Amount);
            if (removeDepleted)
            {
                RemoveZeroCounts();
            }
        }

        /// <summary>Whether the roster has an entry of that item and quality with exactly that amount.</summary>
        public bool Contains(ItemRosterElement itemRosterElement) => _elements.Contains(itemRosterElement);

        public void RemoveZeroCounts() => _elements.RemoveAll(e => e.Amount <= 0);

        /// <summary>Walks a copy of the entries, so the roster may change meanwhile.</summary>
        public IEnumerator<ItemRosterElement> GetEnumerator() => ((IEnumerable<ItemRosterElement>)_elements.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
