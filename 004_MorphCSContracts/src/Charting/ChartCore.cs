/*
 * Holds a chart's definition: its style flags, a series collection and a category collection. It
 * moves that definition between XML, deep copies and the ChartConfig used on the Morph.FSContracts
 * side. Read and Save round-trip the scalar settings as attributes and hand the Series and
 * Category child elements to their collections. Conversion is a two-step sequence:
 * BuildColumnNameMappings fills ColumnNameMappings with generated column names keyed by (item,
 * property), and ToChartConfig then looks each series and the first category up there. The static
 * To* helpers translate this library's enums into their FSContracts counterparts.
 */
using Morph.CSContracts.Charting;
using Morph.CSContracts.Colors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.AggregationTypes;
using Morph.FSContracts.ChartConfig;
using Morph.FSContracts.SortTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Charting
{
    /// <summary>
    /// Settings are plain fields behind pass-through properties. The state with real rules is the
    /// two collections, created bound to this instance, and the mapping dictionary that
    /// BuildColumnNameMappings rebuilds.
    /// </summary>
    public class ChartCore : IXmlPersistable
    {
        #region fieldz
        private ChartStyle style;
        private BarCompositionType barCompositionType;
        private bool yAxisIncludes0 = true;
        private bool autoScroll = true;
        /// <summary>
        /// Read falls back to the same value, 3, when the attribute is absent.
        /// </summary>
        private int minPointDistance = 3;
        private SeriesCollection series;
        private CategoryCollection categories;

        /// <summary>
        /// Keys are (owning object, property name), e.g. (Series[0], "ColumnName") maps to
        /// "Series0_ColumnName". Tuple equality compares components with their own Equals, and
        /// Series does not override it, so a Series key matches only the same instance.
        /// </summary>
        private Dictionary<Tuple<object, string>, string> columnNameMappings =
            new Dictionary<Tuple<object, string>, string>();
        private bool isLegendExpanded = true;
        #endregion
        /// <summary>
        /// Starts with one empty Category so the Category shortcut, which reads Categories[0], has
        /// an item on a new chart. Both collections get this instance as their owner.
        /// </summary>
        public ChartCore()
        {
            Series = new SeriesCollection(this);
            Categories = new CategoryCollection(this) { new Category() };
        }
        //props
        public ChartStyle Style
        {
            get
            {
                return style;
            }

            set
            {
                style = value;
            }
        }
        public BarCompositionType BarCompositionType
        {
            get
            {
                return barCompositionType;
            }

            set
            {
                barCompositionType = value;
            }
        }
        public bool YAxisIncludes0
        {
            get
            {
                return yAxisIncludes0;
            }

            set
            {
                yAxisIncludes0 = value;
            }
        }
        public bool AutoScroll
        {
            get
            {
                return autoScroll;
            }

            set
            {
                autoScroll = value;
            }
        }
        public int MinPointDistance
        {
            get
            {
                return minPointDistance;
            }

            set
            {
                minPointDistance = value;
            }
        }
        public SeriesCollection Series
        {
            get
            {
                return series;
            }

            set
            {
                series = value;
            }
        }
        public CategoryCollection Categories
        {
            get
            {
                return categories;
            }

            set
            {
                categories = value;
            }
        }
        public bool IsLegendExpanded
        {
            get
            {
                return isLegendExpanded;
            }

            set
            {
                isLegendExpanded = value;
            }
        }

        /// <summary>
        /// Shortcut to the first category, so it assumes Categories holds at least one item. Only
        /// this first category is passed on by ToChartConfig.
        /// </summary>
        public Category Category
        {
            get
            {
                return Categories[0];
            }
            set
            {
                Categories[0] = value;
            }
        }

        //methods
        public bool HasOnlyVisualChanges(ChartCore other)
        {
            // SeriesComparer(false) compares series by ColumnName and Aggregation only, so edits
            // to Color, Style or Size still count as visual-only. Both sequences must match in
            // length and order. Chart-level settings such as Style or AutoScroll are not compared
            // at all.
            return
                Series.SequenceEqual(other.Series, new SeriesComparer(false)) &&//two series equal except for visual props
                Categories.SequenceEqual(other.Categories, new CategoryComparer());
        }

        /// <summary>
        /// Checks every category and every series and records each problem in res rather than
        /// stopping at the first. A sort column name is required only for categories sorted by
        /// Column.
        /// </summary>
        public void ValidateProperties(ErrorCollection res)
        {

            foreach (Category category in Categories)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, category.ColumnName, "Category Name", false);

                if (category.SortType == CategorySortType.Column)
                {
                    ValidationUtil.ValidateRequiredStringProperty(res, category.SortColumnName, "Custom Sort Column Name", false);
                }
            }

            foreach (Series series in Series)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, series.ColumnName, "Series Name", false);
            }
        }

        public void ReadReferences()
        {
            Categories.ReadReferences();
        }

        /// <summary>
        /// Missing attributes fall back to defaults: Horizontal style, Neighbors composition,
        /// AutoScroll true, MinPointDistance 3, legend expanded. The child element names Series and
        /// Category must match the ones Save writes.
        /// </summary>
        public void Read(XElement data)
        {
            Style = XmlUtil.GetXAttributeEnumValue<ChartStyle>(data, "Style", ChartStyle.Horizontal);
            BarCompositionType = XmlUtil.GetXAttributeEnumValue<BarCompositionType>(data, "BarCompositionType", Morph.CSContracts.BarCompositionType.Neighbors);
            YAxisIncludes0 = XmlUtil.GetXAttributeBoolValue(data, "YAxisIncludes0", false);
            AutoScroll = XmlUtil.GetXAttributeBoolValue(data, "AutoScroll", true);
            MinPointDistance = XmlUtil.GetXAttributeIntValue(data, "MinPointDistance", 3);
            IsLegendExpanded = XmlUtil.GetXAttributeBoolValue(data, "IsLegendExpanded", true);
            // data.Element returns null when the child is absent, and that value is passed to the
            // collection as is.
            Series.Read(data.Element("Series"));
            Categories.Read(data.Element("Category"));
        }

        /// <summary>
        /// Creates an element with the given name and fills it through Save(XElement).
        /// </summary>
        public XElement Save(string name)
        {
            XElement e = new XElement(name);
            Save(e);
            return e;
        }

        /// <summary>
        /// Appends to data without clearing it. Calling it twice on one element fails, because
        /// XElement rejects a repeated attribute name.
        /// </summary>
        public void Save(XElement data)
        {
            data.Add(
                XmlUtil.CreateAttribute("Style", Style),
                XmlUtil.CreateAttribute("BarCompositionType", BarCompositionType),
                XmlUtil.CreateAttribute("YAxisIncludes0", YAxisIncludes0),
                XmlUtil.CreateAttribute("AutoScroll", AutoScroll),
                XmlUtil.CreateAttribute("MinPointDistance", MinPointDistance),
                XmlUtil.CreateAttribute("IsLegendExpanded", IsLegendExpanded),
                Series.Save("Series"),
                Categories.Save("Category"));
        }

        /// <summary>
        /// Deep copy: scalar settings are copied, then both collections are replaced with clones
        /// owned by the new instance. That replaces the placeholder Category the constructor added.
        /// ColumnNameMappings is not copied, so BuildColumnNameMappings must run on the clone
        /// before ToChartConfig.
        /// </summary>
        public ChartCore Clone()
        {
            ChartCore newChartCore = new ChartCore()
            {
                Style = this.Style,
                BarCompositionType = this.BarCompositionType,
                YAxisIncludes0 = this.YAxisIncludes0,
                AutoScroll = this.AutoScroll,
                MinPointDistance = this.MinPointDistance,
                IsLegendExpanded = this.IsLegendExpanded
            };

            // Series.Clone keeps each Id, so cloned series share identity Guids with their
            // sources.
            newChartCore.Series = Series.Clone(newChartCore);
            newChartCore.Categories = Categories.Clone(newChartCore);

            return newChartCore;
        }

        public Dictionary<Tuple<object, string>, string> ColumnNameMappings
        {
            get
            {
                return columnNameMappings;
            }
        }

        private void ResetColumnNameMappings(Dictionary<Tuple<object, string>, string> t)
        {
            columnNameMappings = t;
        }

        /// <summary>
        /// All series are mapped before any category, because a Series-sorted category reuses its
        /// SortSeries entry. Example with Series [A,B] and one category sorted by B: A gives
        /// Series0_ColumnName, B gives Series1_ColumnName, the category gives Category0_ColumnName,
        /// and its SortColumn gives Series1_ColumnName.
        /// </summary>
        public void BuildColumnNameMappings()
        {
            ColumnNameMappings.Clear();

            if (!CollectionUtil.IsListNullOrEmpty(Series))
                for (int j = 0; j < Series.Count; j++)
                    ColumnNameMappings.Add(new Tuple<object, string>(Series[j], "ColumnName"), "Series" + j + "_ColumnName");

            if (!CollectionUtil.IsListNullOrEmpty(Categories))
                for (int j = 0; j < Categories.Count; j++)
                {
                    string sortColumn = string.Empty;

                    ColumnNameMappings.Add(new Tuple<object, string>(Categories[j], "ColumnName"), "Category" + j + "_ColumnName");

                    switch (Categories[j].SortType)
                    {
                        case CategorySortType.Values:
                            // Sorting by values sorts on the category's own generated column.
                            sortColumn = "Category" + j + "_ColumnName";
                            break;
                        case CategorySortType.Series:
                            // A null SortSeries leaves the sort column empty. A SortSeries that is
                            // not one of the mapped Series instances makes the indexer throw
                            // KeyNotFoundException.
                            if (Categories[j].SortSeries != null)
                                sortColumn = ColumnNameMappings[new Tuple<object, string>(Categories[j].SortSeries, "ColumnName")];
                            break;
                        case CategorySortType.Column:
                            // Appends the index to the user-supplied name, e.g. SortColumnName
                            // "Price" at j = 0 gives "Price0_ColumnName".
                            sortColumn = Categories[j].SortColumnName + j + "_ColumnName";
                            break;
                        default:
                            throw new Exception("Unsupported value of " + typeof(CategorySortType).Name);
                    }

                    // Each category ends up with two entries, ColumnName and SortColumn, which
                    // toChartCategory reads back.
                    ColumnNameMappings.Add(new Tuple<object, string>(Categories[j], "SortColumn"), sortColumn);
                }
        }

        public ChartConfig ToChartConfig()
        {
            // Needs BuildColumnNameMappings to have run against the current Series and Categories,
            // and converts only the first category. Series.Select is lazy, so the toChartSeries
            // lookups happen whenever ChartConfig enumerates the sequence.
            return new ChartConfig(Series.Select(toChartSeries), toChartCategory(Categories[0]));
        }

        private string getMappedColumnName(object item, string propertyName)
        {
            try
            {
                // Tuple.Create builds a key equal to the one stored by BuildColumnNameMappings.
                // The lookup succeeds only for the same item instance and property name.
                return ColumnNameMappings[Tuple.Create(item, propertyName)];
            }
            catch (Exception)
            {
                // Any lookup failure, normally a missing key, becomes a SystemFailureException
                // naming the category or series. A null item falls through to the last message.
                if (item is Category)
                    throw new SystemFailureException("Category " + ((Category)item).ColumnName + " could not be matched to the new view.");
                else if (item is Series)
                    throw new SystemFailureException("Series " + ((Series)item).ColumnName + " could not be matched to the new view.");
                else
                    throw new SystemFailureException("Could not convert to ChartConfig because objects in Categories or Series object were null");
            }
        }

        /// <summary>
        /// Count and CountDistinct both become a Count mode that differs only by its distinct flag.
        /// None is rejected with SystemFailureException.
        /// </summary>
        internal static AggregationMode ToAggregationMode(Aggregation aggregation, string typeName, bool typeFlag)
        {
            switch (aggregation)
            {
                case Aggregation.None:
                    throw new SystemFailureException("Aggregation type is None - unsupported");
                case Aggregation.Sum:
                    return AggregationMode.Sum;
                case Aggregation.Min:
                    return AggregationMode.Min;
                case Aggregation.Max:
                    return AggregationMode.Max;
                case Aggregation.Count:
                    return AggregationMode.NewCount(false);
                case Aggregation.CountDistinct:
                    return AggregationMode.NewCount(true);
                case Aggregation.Average:
                    return AggregationMode.Average;
                case Aggregation.Any:
                    return AggregationMode.Any;
                default:
                    throw new UnsupportedEnumValueException(aggregation);
            }
        }

        /// <summary>
        /// Maps between the two libraries' sort-order enums. Any value other than Ascending or
        /// Descending throws.
        /// </summary>
        internal static Morph.FSContracts.SortTypes.SortOrder ToSortOrder(Morph.CSContracts.SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case Morph.CSContracts.SortOrder.Ascending:
                    return Morph.FSContracts.SortTypes.SortOrder.Asc;
                case Morph.CSContracts.SortOrder.Descending:
                    return Morph.FSContracts.SortTypes.SortOrder.Desc;
                default:
                    throw new UnsupportedEnumValueException(sortOrder);
            }
        }


        /// <summary>
        /// A Series sort carries the series name. A Column sort carries the column name plus its
        /// converted aggregation, so a Column sort with aggregation None throws.
        /// </summary>
        internal static ChartCategorySortType ToChartCategorySortType(Category category)
        {

            switch (category.SortType)
            {
                case CategorySortType.Values:
                    return ChartCategorySortType.Values;
                case CategorySortType.Series:
                    return ChartCategorySortType.NewSeries(category.SortSeriesName);
                case CategorySortType.Column:
                    AggregationMode aggregationType = ToAggregationMode(category.SortColumnAggregation, string.Empty, false);
                    return ChartCategorySortType.NewColumn(category.SortColumnName, aggregationType);
                default:
                    throw new UnsupportedEnumValueException(category.SortType);
            }

        }

        /// <summary>
        /// Pairs the category's own ColumnName with its two generated names from ColumnNameMappings
        /// and the converted sort order and type.
        /// </summary>
        private ChartCategory toChartCategory(Category category)
        {

            return new ChartCategory(category.ColumnName,
                             this.getMappedColumnName(category, "ColumnName"),
                             this.getMappedColumnName(category, "SortColumn"),
                             ToSortOrder(category.SortOrder),
                             ToChartCategorySortType(category));
        }

        /// <summary>
        /// Only these four SeriesAggregation values are accepted; anything else throws
        /// UnsupportedEnumValueException.
        /// </summary>
        internal static MetricAggregation ToMetricAggregation(SeriesAggregation aggregation)
        {
            switch (aggregation)
            {
                case SeriesAggregation.Sum:
                    return MetricAggregation.Sum;
                case SeriesAggregation.Count:
                    return MetricAggregation.Count;
                case SeriesAggregation.CountDistinct:
                    return MetricAggregation.CountDistinct;
                case SeriesAggregation.Avg:
                    return MetricAggregation.Avg;
                default:
                    throw new UnsupportedEnumValueException(aggregation);
            }
        }

        /// <summary>
        /// Throws SystemFailureException through getMappedColumnName when the series was added
        /// after the last BuildColumnNameMappings.
        /// </summary>
        private ChartSeries toChartSeries(Series series)
        {
            return new ChartSeries(series.ColumnName,
                getMappedColumnName(series, "ColumnName"),
                ToMetricAggregation(series.Aggregation));
        }

    }
}
