/*
 * Keeps a chart's categories in order and persists them under a "Categories" element. While the
 * collection has a Chart, each inserted category is pointed at it, which Category.ReadReferences
 * relies on.
 */
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Entities.Charting
{
    public class CategoryCollection : XmlPersistableCollection<Category>
    {
        private Chart _chart;

        public CategoryCollection(Chart chart)
        {
            this.Chart = chart;
        }

        public CategoryCollection(IEnumerable<Category> items)
        {
            this.AddRange(items);
        }

        public Chart Chart
        {   get { return _chart; }
            private set { _chart = value; }
        }

        protected override string ElementName
        {   get { return "Categories"; }
        }

        protected override void InsertItem(int index, Category item)
        {   if (this.Chart != null)
                item.Chart = this.Chart;

            base.InsertItem(index, item);
        }

        /// <summary>
        /// The clone uses the items constructor, so it has no Chart, and its categories keep the
        /// Chart they were copied with.
        /// </summary>
        public CategoryCollection Clone()
        {   return new CategoryCollection(this.Select(x => x.Clone()));
        }
    }
}
