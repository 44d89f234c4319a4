using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.FSContracts;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// One choice of a list parameter: the value the parameter takes and the label shown for it (empty for none).
    /// </summary>
    public class ParameterValueListItem
    {
        public ParameterValueListItem(string value = "", string label = "", bool isSelected = false)
        {
            Value = value ?? string.Empty;
            Label = label ?? string.Empty;
            IsSelected = isSelected;
        }

        public string Value { get; set; } = string.Empty;

        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Whether the value list editor shows the choice as selected (the default of a fixed list, the chosen ones of
        /// a multiple choice); not saved and not compared: the parameter's value keeps the selection.
        /// </summary>
        public bool IsSelected { get; set; }

        public ParameterValueListItem Clone()
        {
            return new ParameterValueListItem { Value = Value, Label = Label };
        }
    }

    /// <summary>
    /// Items are equal when value and label are.
    /// </summary>
    public class ParameterValueListItemComparer : IEqualityComparer<ParameterValueListItem>
    {
        public bool Equals(ParameterValueListItem x, ParameterValueListItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            return x != null && y != null && x.Value == y.Value && x.Label == y.Label;
        }

        public int GetHashCode(ParameterValueListItem obj)
        {
            return obj == null ? 0 : (obj.Value, obj.Label).GetHashCode();
        }
    }

    /// <summary>
    /// The choices of a fixed list or multiple choice parameter, in the order shown. Saved as one element holding an
    /// Item element per choice, with the attributes Value and Label.
    /// </summary>
    public class ParameterValueList : List<ParameterValueListItem>
    {
        public ParameterValueList()
        {
        }

        public ParameterValueList(IEnumerable<ParameterValueListItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// The values of the choices, in order.
        /// </summary>
        public IList<string> Values => this.Select(item => item.Value).ToList();

        /// <summary>
        /// The labels of the choices that have one, in order.
        /// </summary>
        public IList<string> NonEmptyLabels => this.Where(item => !string.IsNullOrEmpty(item.Label)).Select(item => item.Label).ToList();

        /// <summary>
        /// The values of the choices read as cells (so "1.0" and "1" are the same number), in order.
        /// </summary>
        public IEnumerable<Cell> GetCells() => this.Select(item => Cell.New(item.Value)).ToList();

        /// <summary>
        /// True when a choice has this value (compared as text, ordinal).
        /// </summary>
        public bool Contains(string value)
        {
            return GetItemByStringValue(value) != null;
        }

        /// <summary>
        /// The first choice whose value is this text; null for none.
        /// </summary>
        public ParameterValueListItem GetItemByStringValue(string value)
        {
            return this.FirstOrDefault(item => item.Value == value);
        }

        /// <summary>
        /// The first choice whose value, read as a cell (so "1.0" and "1" are the same number), equals the cell;
        /// null for none.
        /// </summary>
        public ParameterValueListItem GetItemByCellValue(Cell value)
        {
            return this.FirstOrDefault(item => Cell.New(item.Value).Equals(value));
        }

        /// <summary>
        /// The first choice with this label; null for none or for an empty label.
        /// </summary>
        public ParameterValueListItem GetItemByLabel(string label)
        {
            return string.IsNullOrEmpty(label) ? null : this.FirstOrDefault(item => item.Label == label);
        }

        /// <summary>
        /// What is shown for the choice with this value: its label, or its value when it has no label; null when no
        /// choice has the value.
        /// </summary>
        public string GetValueOrLabel(string value)
        {
            ParameterValueListItem item = GetItemByStringValue(value);
            if (item == null)
            {
                return null;
            }
            return string.IsNullOrEmpty(item.Label) ? item.Value : item.Label;
        }

        /// <summary>
        /// The value of the choice shown as this text (its label, or its value); null when none is.
        /// </summary>
        public string GetValue(string valueOrLabel)
        {
            return (GetItemByLabel(valueOrLabel) ?? GetItemByStringValue(valueOrLabel))?.Value;
        }

        public ParameterValueList Clone()
        {
            return new ParameterValueList(this.Select(item => item.Clone()));
        }

        public void Read(XElement data)
        {
            Clear();
            if (data == null)
            {
                return;
            }

            foreach (XElement element in data.Elements("Item"))
            {
                Add(new ParameterValueListItem
                {
                    Value = (string)element.Attribute("Value") ?? string.Empty,
                    Label = (string)element.Attribute("Label") ?? string.Empty,
                });
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name, this.Select(item => new XElement("Item",
                new XAttribute("Value", item.Value ?? string.Empty),
                new XAttribute("Label", item.Label ?? string.Empty))));
        }
    }
}
