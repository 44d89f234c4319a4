using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// The sorting of an analysis view by one column. Saved as an element with the attributes Column and Order.
    /// </summary>
    public class SortDescription : IXmlPersistable, IEquatable<SortDescription>
    {
        public SortDescription()
        {
        }

        public SortDescription(string sortColumn, SortOrder sortOrder)
        {
            SortColumn = sortColumn;
            SortOrder = sortOrder;
        }

        public string SortColumn { get; set; } = string.Empty;

        public SortOrder SortOrder { get; set; }

        public void Read(XElement data)
        {
            SortColumn = (string)data.Attribute("Column") ?? string.Empty;
            SortOrder = Enum.TryParse((string)data.Attribute("Order"), out SortOrder order) ? order : SortOrder.Ascending;
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute("Column", SortColumn ?? string.Empty), new XAttribute("Order", SortOrder));
        }

        public SortDescription Clone()
        {
            return new SortDescription(SortColumn, SortOrder);
        }

        public bool Equals(SortDescription other)
        {
            return other != null && SortColumn == other.SortColumn && SortOrder == other.SortOrder;
        }

        public override bool Equals(object obj) => Equals(obj as SortDescription);

        public override int GetHashCode() => HashCode.Combine(SortColumn, SortOrder);
    }

    /// <summary>
    /// The sortings of an analysis view, the first one deciding; each is saved as a SortDescription element.
    /// </summary>
    public class SortDescriptionCollection : XmlPersistableCollection<SortDescription>
    {
        public SortDescriptionCollection()
        {
        }

        public SortDescriptionCollection(IEnumerable<SortDescription> items) : base(items)
        {
        }

        protected override string ElementName => "SortDescription";

        public SortDescriptionCollection Clone()
        {
            return new SortDescriptionCollection(this.Select(s => s.Clone()));
        }
    }
}
