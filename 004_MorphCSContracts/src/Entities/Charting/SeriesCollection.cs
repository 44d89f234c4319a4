/*
 * An ordered, XML-persisted list of a chart's series. Each inserted series passes through
 * InsertItem, which attaches the owning chart and gives a still-Transparent series a default
 * color. The static Colors palette, shared by all instances, must be set before any insertion.
 * Setting it splits the palette into even-position colors for bar series and odd-position colors
 * for line series, while other styles draw from the whole palette. The remaining members reorder,
 * insert in bulk, clone and compare series.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Media;

using Morph.CSContracts.Entities.Counting;
using Morph.CSContracts.Entities.Filtering;
using Morph.CSContracts.Entities.TableJoining;
using Morph.CSContracts.Entities.Transformations;

namespace Morph.CSContracts.Entities.Charting
{
    public class SeriesCollection : XmlPersistableCollection<Series>
    {
        private Chart _chart;

        /// <summary>
        /// These fields are static, so one palette and its two derived lists serve every
        /// collection.
        /// </summary>
        private static List<Color> _colors;
        private static List<Color> _consecutiveColors;
        private static List<Color> _alternatingColors;

        public SeriesCollection(Chart chart)
        {
            this.Chart = chart;
        }

        public SeriesCollection(IEnumerable<Series> items)
        {
            this.AddRange(items);
        }

        public Chart Chart
        {   get { return _chart; }
            private set { _chart = value; }
        }

        protected override string ElementName
        {   get { return "Series"; }
        }

        /// <summary>
        /// Removes the series, clamps the index, then reinserts it. Example: with three series,
        /// moving one to index 5 leaves Count 2 after removal, so it is appended last. Reinsertion
        /// goes through InsertItem again, which only recolors a Transparent series.
        /// </summary>
        public void ChangeIndex(Series series, int newIndex)
        {    this.Remove(series);
             if (newIndex < 0)
                 newIndex = 0;
             if (newIndex >= this.Count)
                this.Add(series);
            else
                this.Insert(newIndex, series);
        }

        /// <summary>
        /// An index of -1 appends; otherwise items go in consecutively and keep their order, so a
        /// and b at index 1 land at 1 and 2.
        /// </summary>
        public void InsertMultiple(IEnumerable<Series> series, int index = -1)
        {   foreach (Series s in series)
            {   if (index == -1)
                    this.Add(s);
                else
                {   this.Insert(index, s);
                    index++;
                }
            }
        }

        protected override void InsertItem(int index, Series item)
        {   if (this.Chart != null)
                item.Chart = this.Chart;

            AssignDefaultColorIfNecessary(item);            
            base.InsertItem(index, item);
        }

        public IEnumerable<string> ColumnNames
        {   get { return this.Select(s => s.ColumnName); }
        }

        /// <summary>
        /// Series are cloned one by one into a collection built without a Chart.
        /// </summary>
        public SeriesCollection Clone()
        {   return new SeriesCollection(this.Select(x => x.Clone()));
        }

        #region default color stuff

        /// <summary>
        /// Splits the palette by position: even indexes go to bar series and odd indexes to line
        /// series. Example: c0 to c4 gives bars c0, c2, c4 and lines c1, c3. Line series need at
        /// least two colors, because the odd list's size is used as a divisor.
        /// </summary>
        public static List<Color> Colors
        {   get { return _colors;  }
            set
            {   _colors = value;

                _consecutiveColors = new List<Color>();
                for (int i = 0; i <= _colors.Count - 1; i += 2)
                    _consecutiveColors.Add(_colors[i]);

                _alternatingColors = new List<Color>();
                for (int i = 1; i <= _colors.Count - 1; i += 2)
                    _alternatingColors.Add(_colors[i]);
            }
        }

        /// <summary>
        /// Runs before the new series is inserted, so it sees only existing series. It takes the
        /// last series of the same style group and uses the palette color after that series' color,
        /// wrapping to 0. When there is no such series, or its color is not in the group's palette,
        /// it uses the count of that group plus one, modulo the palette size. Example: two bar
        /// series, the last with a custom color, and three bar colors give index 0.
        /// </summary>
        private void AssignDefaultColorIfNecessary(Series series)
        {   if (series.Color == System.Windows.Media.Colors.Transparent)
            {   int index;

                if (series.Style == SeriesStyle.Line)
                {   index = GetQtyLineSeriesWWithColor();
                    if (index == -1)
                        index = (GetQtyLineSeries() + 1) % _alternatingColors.Count;
                    else
                    {   index++;
                        if (index > _alternatingColors.Count - 1)
                            index = 0;
                    }

                    series.Color = _alternatingColors[index];
                }

                else if (series.Style == SeriesStyle.Bar)
                {   index = GetQtyBarSeriesWithColor();
                    if (index == -1)
                        index = (GetQtyBarSeries() + 1) % _consecutiveColors.Count;
                    else
                    {   index++;
                        if (index > _consecutiveColors.Count - 1)
                            index = 0;
                    }

                    series.Color = _consecutiveColors[index];
                }

                else
                {   index = GetQtySeriesWithColor();
                    if (index == -1)
                        index = (GetQtySeries() + 1) % _colors.Count;
                    else
                    {   index++;
                        if (index > _colors.Count - 1)
                            index = 0;
                    }

                    series.Color = _colors[index];
                }
            }
        }

        private int GetQtyLineSeries()
        {
            return this.Where(s => s.Style == SeriesStyle.Line).Count();
        }

        private int GetQtyBarSeries()
        {
            return this.Where(s => s.Style == SeriesStyle.Bar).Count();
        }

        private int GetQtySeries()
        {
            return this.Where(s => s.Style != SeriesStyle.Line && s.Style != SeriesStyle.Bar).Count();
        }

        /// <summary>
        /// Returns the palette position of the last line series' color, or -1 when there is no line
        /// series or its color is not in the line palette.
        /// </summary>
        private int GetQtyLineSeriesWWithColor()
        {   var ser = this.Where(s => s.Style == SeriesStyle.Line).LastOrDefault();
            if (ser == null)
                return -1;

            return _alternatingColors.IndexOf(ser.Color);
        }

        private int GetQtyBarSeriesWithColor()
        {   var ser = this.Where(s => s.Style == SeriesStyle.Bar).LastOrDefault();
            if (ser == null)
                return -1;

            return _consecutiveColors.IndexOf(ser.Color);
        }

        private int GetQtySeriesWithColor()
        {
            var ser = this.Where(s => s.Style != SeriesStyle.Bar && s.Style != SeriesStyle.Line).LastOrDefault();
            if (ser == null)
                return -1;

            return _colors.IndexOf(ser.Color);
        }

        #endregion  //  default color stuff
    }

    #region auxiliary classes

    /// <summary>
    /// Series are equal only when both are non-null and all five listed properties match, so two
    /// nulls are not equal. The hash mixes only ColumnName and Color, which equal series share.
    /// </summary>
    public class SeriesComparer : IEqualityComparer<Series>
    {
        public bool Equals(Series x, Series y)
        {
            return  x != null &&
                    y != null &&
                    x.ColumnName == y.ColumnName &&
                    x.Aggregation == y.Aggregation &&
                    x.Color == y.Color &&
                    x.Style == y.Style &&
                    x.Size == y.Size;
        }

        public int GetHashCode(Series obj)
        {   return (obj.ColumnName ?? string.Empty).GetHashCode() ^ obj.Color.GetHashCode();
        }
    }

    #endregion  //  auxiliary classes
}
