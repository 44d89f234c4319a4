using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Facets;

namespace Morph.CSContracts.Filters
{
    /// <summary>
    /// The filters of an analysis view: the saved states of its facets. Saved as one element holding a
    /// FacetSavedState element per filter (its kind given by the factoryTag attribute); the selected values are
    /// written and read only when asked (withValues).
    /// </summary>
    public class FilterCollection : ObservableCollection<FacetSavedStateBase>
    {
        public FilterCollection()
        {
        }

        public FilterCollection(IEnumerable<FacetSavedStateBase> items)
        {
            foreach (FacetSavedStateBase item in items)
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

            foreach (XElement element in data.Elements("FacetSavedState"))
            {
                FacetSavedStateBase state = FacetSavedStateBase.ReadItem(element, withValues);
                if (state != null)
                {
                    Add(state);
                }
            }
        }

        public XElement Save(string name, bool withValues)
        {
            XElement result = new XElement(name);
            foreach (FacetSavedStateBase state in this)
            {
                result.Add(state.Save(withValues));
            }
            return result;
        }

        /// <summary>
        /// A copy of each filter state.
        /// </summary>
        public FilterCollection Clone()
        {
            return new FilterCollection(this.Select(s => s.SpecificClone()));
        }
    }
}
