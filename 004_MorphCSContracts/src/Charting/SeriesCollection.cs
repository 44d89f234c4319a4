/*
 * Keeps a chart's ordered list of Series bound to their owning ChartCore and stores them under the
 * element name Series through the XmlPersistableCollection base. Series inserted through the
 * InsertItem override are stamped with the collection's owner. ChangeIndex and InsertMultiple
 * handle reordering and bulk insertion. SeriesComparer supplies the equality used when charts are
 * compared, with visual settings optional.
 */
using Morph.CSContracts.Colors;
using Morph.CSContracts.Util;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Charting
{
    public class SeriesCollection : XmlPersistableCollection<Series>
    {
        #region fieldz
        private ChartCore chartCore;
        #endregion
        public SeriesCollection(ChartCore chartCore)
        {
            ChartCore = chartCore;
        }

        public SeriesCollection(ChartCore chartCore, IEnumerable<Series> items)
        {
            ChartCore = chartCore;
            AddRange(items);
        }
        //props
        public ChartCore ChartCore
        {
            get
            {
                return chartCore;
            }

            private set
            {
                chartCore = value;
            }
        }

        protected override string ElementName
        {
            get { return "Series"; }
        }

        //methods
        public void ChangeIndex(Series series, int newIndex)
        {
            // newIndex applies to the list after removal. Values below 0 are clamped to the front,
            // and values at or past the new Count append. Example: moving A to 2 in [A,B,C] leaves
            // [B,C], 2 >= 2 so A is added, giving [B,C,A].
            Remove(series);
            if (newIndex < 0)
                newIndex = 0;
            if (newIndex >= Count)
                Add(series);
            else
                Insert(newIndex, series);
        }

        /// <summary>
        /// With the default index of -1, each series is appended. Otherwise they are inserted from
        /// index onward, advancing after each one to keep input order: inserting [X,Y] at 1 into
        /// [A,B] gives [A,X,Y,B].
        /// </summary>
        public void InsertMultiple(IEnumerable<Series> series, int index = -1)
        {
            foreach (var s in series)
            {
                if (index == -1)
                    this.Add(s);
                else
                {
                    this.Insert(index, s);
                    index++;
                }
            }
        }

        protected override void InsertItem(int index, Series item)
        {
            // An owner-less collection leaves the item's existing ChartCore as it was.
            if (ChartCore != null)
                item.ChartCore = ChartCore;
            base.InsertItem(index, item);
        }

        public IEnumerable<string> ColumnNames
        {
            get
            {
                // Lazy projection, so it reflects the collection at the time it is enumerated.
                return this.Select(sr => sr.ColumnName);
            }
        }

        public SeriesCollection Clone(ChartCore chartCore)
        {
            // Each series is cloned, keeping its Id, and the new collection is bound to the given
            // owner.
            return new SeriesCollection(chartCore, this.Select(sr => sr.Clone()));
        }

    }

    public class SeriesComparer : IEqualityComparer<Series>, IEqualityComparer
    {
        private bool compareVisualProperties;
        public SeriesComparer(bool compareVisualProperties)
        {
            CompareVisualProperties = compareVisualProperties;
        }
        public bool CompareVisualProperties
        {
            get
            {
                return compareVisualProperties;
            }

            set
            {
                compareVisualProperties = value;
            }
        }

        public bool Equals(Series x, Series y)
        {
            // A null on either side is never equal, not even to another null. Visual settings are
            // checked only after ColumnName and Aggregation match.
            bool r = x != null && y != null &&
                                    x.ColumnName == y.ColumnName &&
                                    x.Aggregation == y.Aggregation;
            if (r && CompareVisualProperties)
            {
                r = x.Color == y.Color && x.Style == y.Style && x.Size == y.Size;
            }
            return r;
        }

        public int GetHashCode(Series obj)
        {
            // The hash uses only ColumnName and Aggregation, which equal series share in either
            // mode, so it stays consistent with Equals.
            object aggregation = obj.Aggregation;
            int h = obj.ColumnName == null ? 0 : obj.ColumnName.GetHashCode();
            return h * 31 + (aggregation == null ? 0 : aggregation.GetHashCode());
        }

        bool IEqualityComparer.Equals(object x, object y)
        {
            return Equals(x as Series, y as Series);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            var series = obj as Series;
            // Objects that are not Series fall back to their own hash code.
            return series != null ? GetHashCode(series) : obj.GetHashCode();
        }
    }
}
