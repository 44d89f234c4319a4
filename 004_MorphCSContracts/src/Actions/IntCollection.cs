using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// Observable list of integers (non-unique values), saved as one "value" child element per
    /// item, like DecimalCollection. Used for the worksheet positions of the Excel import.
    /// </summary>
    public class IntCollection : ObservableCollection<int>, IXmlPersistable
    {
        public IntCollection() : base() {}

        public IntCollection(IEnumerable<int> items) : base()
        {
            AddRange(items);
        }

        public void AddRange(IEnumerable<int> items)
        {
            foreach (var i in items)
                Add(i);
        }

        #region IXmlPersistable Members

        public void Read(XElement data)
        {
            Clear();

            foreach (var e in data.Elements("value"))
                Add(System.Convert.ToInt32(e.Value, CultureInfo.InvariantCulture));
        }

        public XElement Save(string name)
        {
            var e = new XElement(name);

            foreach (var i in this)
                e.Add(new XElement("value", i));

            return e;
        }

        public IntCollection Clone()
        {
            return new IntCollection(this);
        }

        #endregion
    }
}
