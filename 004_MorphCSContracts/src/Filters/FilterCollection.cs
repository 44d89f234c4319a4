using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Filters
{
    /// <summary>
    /// The filters of an analysis view, in panel order. Saved as one element holding a Filter element per
    /// filter; the selected values are written and read only when asked (withValues).
    /// </summary>
    public class FilterCollection : ObservableCollection<Filter>
    {
        public FilterCollection()
        {
        }

        public FilterCollection(IEnumerable<Filter> items)
        {
            foreach (Filter item in items)
            {
                Add(item);
            }
        }

        public void Read(XElement data, bool withValues)
        {
            Clear();

            if (data == null)
            {
                return;
            }

            foreach (XElement element in data.Elements("Filter"))
            {
                var filter = new Filter();
                filter.Read(element, withValues);
                Add(filter);
            }
        }

        public XElement Save(string name, bool withValues)
        {
            XElement result = new XElement(name);
            foreach (Filter filter in this)
            {
                result.Add(filter.Save("Filter", withValues));
            }
            return result;
        }

        /// <summary>
        /// A copy of each filter.
        /// </summary>
        public FilterCollection Clone()
        {
            return new FilterCollection(this.Select(f => f.Clone()));
        }
    }
}
