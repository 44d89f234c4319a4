/*
 * Holds a chart's categories and links each inserted category to the collection's ChartCore, which
 * Category needs to reach the chart's series. The base class reads and writes the categories under
 * the element named by Schema.CATEGORIES. After loading, ReadReferences must be called to resolve
 * the sort series. Removing a series resets the categories that sort by it, and Clone rebuilds the
 * categories for another chart.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Charting
{
    public class CategoryCollection : XmlPersistableCollection<Category>
    {
        private ChartCore? chartCore;

        public CategoryCollection(ChartCore chartCore)
        {
            this.ChartCore = chartCore;
        }

        public CategoryCollection(ChartCore chartCore, IEnumerable<Category> items)
        {
            this.ChartCore = chartCore;
            AddRange(items!);
        }

        public ChartCore? ChartCore
        {
            get => chartCore;
            // Set only by the constructors, so a collection stays with one chart.
            private set => chartCore = value!;
        }

        protected override string ElementName => Schema.CATEGORIES;

        /// <summary>
        /// An inserted category is pointed at this collection's chart, replacing any chart it had;
        /// when the collection has no chart, the item keeps its own.
        /// </summary>
        protected override void InsertItem(int index, Category item)
        {
            if (this.ChartCore is not null)
            {
                item.ChartCore = this.ChartCore;
            }

            base.InsertItem(index, item);
        }

        public void ReadReferences()
        {
            foreach (var category in this)
            {
                category.ReadReferences();
            }
        }

        /// <summary>
        /// Categories that sort by the removed series go back to sorting by values, so Save never
        /// meets a series sort with a null SortSeries.
        /// </summary>
        public void RemoveSeries(Series series)
        {
            if (Count > 0)
            {
                foreach (var category in this)
                {
                    if (category.SortSeries == series)
                    {
                        category.SortSeries = null;
                        category.SortType = CategorySortType.Values;
                    }
                }
            }
        }

        /// <summary>
        /// Each category is cloned against the new chart, so its sort series is taken from that
        /// chart by position before the new collection is built.
        /// </summary>
        public CategoryCollection Clone(ChartCore chartCore)
        {
            return new CategoryCollection(chartCore, this.Select(x => x.Clone(chartCore)).ToList());
        }
    }
}
