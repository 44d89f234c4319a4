/*
 * Holds an action that creates one or two new columns from a typed-in list of values, with the
 * list items, their collection and an equality comparer for them. CreateListAction stores the
 * mode, the column names and a CreateListItemCollection; each CreateListItem carries a first value
 * and a second value that only matters in two-column mode. The mode decides which column names are
 * validated, collected, read, saved and documented. Saving in one-column mode clears every item's
 * second value before writing. CreateListItemComparer compares items on the first value only, or
 * on both values in two-column mode.
 */
namespace Morph.CSContracts.Actions
{
    using Attributes;
    using Capabilities;
    using Errors;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using DataConnectors;
    using Util;
    using Documentation;

    [DisplayName("Create list")]
    [HelpTopic("createlist")]
    [MiniHelp("Create a new column by entering or pasting a list of up to 1000 values.")]
    [ActionCategory("Create", new[] { "Generate" })]
    [ActionCapability(ActionCapability.CustomList)]
    [ActionCapability(ActionCapability.GenerateData)]
    public class CreateListAction : ActionBase
    {
        // Upper bound for the number of list values, kept as a public constant; nothing in this
        // class checks it.
        public const int MaxValues = 1000;
        private CreateListMode mode;
        private string columnName = string.Empty;
        // Used only in TwoColumns mode; in OneColumn mode it is neither validated, read, saved nor
        // collected.
        private string columnName2 = string.Empty;
        private CreateListItemCollection values = new CreateListItemCollection();

        public CreateListAction() : base(1, 1) {}

        public CreateListMode Mode
        {
            get => this.mode;
            set => this.mode = value;
        }

        public string ColumnName
        {
            get => this.columnName;
            set => this.columnName = value;
        }

        public string ColumnName2
        {
            get => this.columnName2;
            set => this.columnName2 = value;
        }

        public CreateListItemCollection Values
        {
            get => this.values;
            set => this.values = value;
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The first name is checked in every mode; the second only when two columns are
            // produced.
            ValidationUtil.ValidateColumnName(res, this.ColumnName, GenUtil.RefLCName(14769715L));
            if (this.Mode == CreateListMode.TwoColumns)
            {
                ValidationUtil.ValidateColumnName(res, this.ColumnName2, GenUtil.RefLCName(14775796L));
            }
        }

        public override string Description
        {
            get
            {
                if (this.ArePropertiesValid)
                {
                    // Both sentences end with a count of the list items, so a list of 3 items
                    // reports a quantity of 3.
                    if (this.Mode == CreateListMode.OneColumn)
                    {
                        return $"{GenUtil.RefLCName(14775823L)}{ContractsUtil.ColumnName(this.ColumnName)}{GenUtil.RefLCName(14775862L)}{ContractsUtil.QuantityString(this.Values.Count, GenUtil.RefLCName(14775811L))}";
                    }
                    return $"{GenUtil.RefLCName(14775757L)}{ContractsUtil.ColumnName(this.ColumnName)}{GenUtil.RefLCName(14775849L)}{ContractsUtil.ColumnName(this.ColumnName2)}{GenUtil.RefLCName(14775862L)}{ContractsUtil.QuantityString(this.Values.Count, GenUtil.RefLCName(14775811L))}";
                }
                else
                {
                    return null;
                }
            }
        }

        public override void CollectColumnNames()
        {
            // Modes other than OneColumn and TwoColumns collect no names.
            if (this.Mode == CreateListMode.OneColumn)
            {
                CollectColumnNames(this.ColumnName);
                return;
            }
            if (this.Mode == CreateListMode.TwoColumns)
            {
                CollectColumnNames(new[] { this.ColumnName, this.ColumnName2 });
            }
        }

        public override void ReadOverride(XElement data)
        {
            // Mode is read first because it decides whether the second column name is read at all;
            // a missing mode attribute means OneColumn.
            this.Mode = data.GetXAttributeEnumValue(GenUtil.RefLCName(14768117L), CreateListMode.OneColumn);
            this.ColumnName = data.GetXAttributeValue(GenUtil.RefLCName(14763378L));
            if (this.Mode == CreateListMode.TwoColumns)
            {
                this.ColumnName2 = data.GetXAttributeValue(GenUtil.RefLCName(14775914L));
            }
            this.Values.Read(data.Element(GenUtil.RefLCName(14771142L)));
        }

        public override XElement Save(string name)
        {
            XElement xelement = base.Save(name);
            xelement.Add(XmlUtil.CreateAttribute(GenUtil.RefLCName(14768117L), this.Mode));
            xelement.AddStringAttributeIfNotEmpty(GenUtil.RefLCName(14763378L), this.ColumnName);
            // In OneColumn mode the second values are emptied in the live collection, not only in
            // the saved XML, so switching back to two columns afterwards shows them blank;
            // CreateListItem.Save then omits the empty attribute.
            if (this.Mode == CreateListMode.TwoColumns)
            {
                xelement.AddStringAttributeIfNotEmpty(GenUtil.RefLCName(14775914L), this.ColumnName2);
            }
            else if (this.Mode == CreateListMode.OneColumn)
            {
                this.Values.ClearSecondValues();
            }
            xelement.Add(this.Values.Save(GenUtil.RefLCName(14771142L)));
            return xelement;
        }

        public override ActionBase Clone()
        {
            CreateListAction createListAction = this.Clone<CreateListAction>();
            createListAction.Mode = this.Mode;
            createListAction.ColumnName = this.ColumnName;
            createListAction.ColumnName2 = this.ColumnName2;
            // Values is cloned item by item, so edits to the copy's list do not reach this
            // action's items.
            createListAction.Values = this.Values.Clone();
            return createListAction;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            if (this.Mode == CreateListMode.OneColumn)
            {
                step.Description.AddText($"{GenUtil.RefLCName(14775932L)}{ContractsUtil.ColumnName(this.ColumnName)}{GenUtil.RefLCName(14775897L)}");
                // One-column mode documents the values as a bullet list, one entry per item in
                // list order.
                List list = new List(ListType.Unordered);
                foreach (CreateListItem createListItem in this.Values)
                {
                    list.AddText(createListItem.Value);
                }
                step.Items.Add(list);
                return;
            }
            if (this.Mode == CreateListMode.TwoColumns)
            {
                step.Description.AddText($"{GenUtil.RefLCName(14775757L)}{ContractsUtil.ColumnName(this.ColumnName)}{GenUtil.RefLCName(14762970L)}{ContractsUtil.ColumnName(this.ColumnName2)}{GenUtil.RefLCName(14775897L)}");
                // Two-column mode builds a two-column table whose first row repeats the two column
                // names, followed by one row per item.
                Documentation.Table table = new Documentation.Table(2);
                table.AddRow(new ParagraphItemBase[]
                {
                    new Text(this.ColumnName),
                    new Text(this.ColumnName2)
                });
                foreach (CreateListItem createListItem2 in this.Values)
                {
                    table.AddRow(new ParagraphItemBase[]
                    {
                        new Text(createListItem2.Value),
                        new Text(createListItem2.Value2)
                    });
                }
                step.Items.Add(table);
            }
        }
    }

    /// <summary>
    /// One list entry with a first and a second value, persisted as attributes of its own XML
    /// element.
    /// </summary>
    public class CreateListItem : IXmlPersistable
    {
        /// <summary>
        /// Chains to the two-value constructor so both values start as empty strings instead of
        /// null.
        /// </summary>
        public CreateListItem() : this(string.Empty, string.Empty) {}

        private string value = string.Empty;
        private string value2 = string.Empty;

        public CreateListItem(string value, string value2)
        {
            this.Value = value;
            this.Value2 = value2;
        }

        public string Value
        {
            get => this.value;
            set => this.value = value;
        }

        public string Value2
        {
            get => this.value2;
            set => this.value2 = value;
        }

        public virtual void Read(XElement data)
        {
            this.Value = data.GetXAttributeValue(GenUtil.RefLCName(14769767L));
            this.Value2 = data.GetXAttributeValue(GenUtil.RefLCName(14775990L));
        }

        public virtual XElement Save(string name)
        {
            // The first value is always written, even when empty, while the second is written only
            // when non-empty.
            XElement xelement = new XElement(name, XmlUtil.CreateAttribute(GenUtil.RefLCName(14769767L), this.Value));
            xelement.AddStringAttributeIfNotEmpty(GenUtil.RefLCName(14775990L), this.Value2);
            return xelement;
        }

        public CreateListItem Clone()
        {
            // A shallow copy is enough: both fields are immutable strings, so the clone and
            // original cannot affect each other.
            return (CreateListItem)this.MemberwiseClone();
        }

        public override string ToString()
        {
            // Empty or null values are shown as a placeholder text, so an item ("", "b") prints
            // the placeholder, the separator and then b.
            string text = string.IsNullOrEmpty(this.Value) ? GenUtil.RefLCName(14775939L) : this.Value;
            string text2 = string.IsNullOrEmpty(this.Value2) ? GenUtil.RefLCName(14775939L) : this.Value2;
            return $"{text}{GenUtil.RefLCName(14775953L)}{text2}";
        }
    }

    /// <summary>
    /// Ordered collection of list items with XML persistence from the base collection.
    /// </summary>
    public class CreateListItemCollection : XmlPersistableCollection<CreateListItem>
    {
        public CreateListItemCollection()
        {
        }

        /// <summary>
        /// Adds the given items in enumeration order; an empty sequence yields an empty collection.
        /// </summary>
        public CreateListItemCollection(IEnumerable<CreateListItem> items)
        {
            foreach (CreateListItem item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Element name the base collection requests through this override.
        /// </summary>
        protected override string ElementName => GenUtil.RefLCName(14775963L);

        /// <summary>
        /// Empties Value2 of every item in place; with no items the loop body never runs.
        /// </summary>
        public void ClearSecondValues()
        {
            for (int i = 0; i <= Count - 1; i++)
            {
                this[i].Value2 = string.Empty;
            }
        }

        public CreateListItemCollection Clone()
        {
            // Clones each item and wraps the clones in a new collection, keeping their order.
            return new CreateListItemCollection(from x in this select x.Clone());
        }
    }

    /// <summary>
    /// Equality for list items that depends on the mode: in OneColumn mode ("x","1") and ("x","2")
    /// are equal, in TwoColumns mode they are not.
    /// </summary>
    public class CreateListItemComparer : IEqualityComparer<CreateListItem>
    {
        private CreateListMode mode;

        public CreateListItemComparer(CreateListMode mode)
        {
            this.Mode = mode;
        }

        public CreateListMode Mode
        {
            get => this.mode;
            set => this.mode = value;
        }

        public bool Equals(CreateListItem x, CreateListItem y)
        {
            // If either item is null the result is false, including when both are null.
            bool flag = x != null && y != null && x.Value == y.Value;
            if (this.Mode == CreateListMode.TwoColumns)
            {
                flag = (flag && x.Value2 == y.Value2);
            }
            return flag;
        }

        public int GetHashCode(CreateListItem obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // Null values hash like empty strings so the hash agrees with the value comparison in
            // Equals.
            int hash = (obj.Value ?? string.Empty).GetHashCode();
            if (this.Mode == CreateListMode.TwoColumns)
            {
                // Combines the second value only in two-column mode, as hash("a") * 31 + hash("b")
                // for item ("a","b"), matching Equals so equal items get equal hashes.
                hash = hash * 31 + (obj.Value2 ?? string.Empty).GetHashCode();
            }
            return hash;
        }
    }
}
