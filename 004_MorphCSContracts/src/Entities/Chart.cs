/*
 * A chart model object that owns one ChartTransformation, registered at construction in the
 * inherited Transformations list, plus series and category collections bound back to the chart.
 * Setting SourceTable feeds that table's output into the transformation and records its name. On
 * load, Read stores only the name, and ReadReferences later resolves the table through the
 * project, so Read must run first. BuildColumnNameMappings rebuilds the transformation's map from
 * chart objects to output column names, and Invalidate pairs that rebuild with invalidating the
 * output.
 */
using System;
using System.Xml.Linq;
using System.Linq;

using Morph.CSContracts.Entities.Counting;
using Morph.CSContracts.Entities.Filtering;
using Morph.CSContracts.Entities.TableJoining;
using Morph.CSContracts.Entities.Transformations;

using Morph.FSContracts;
using Morph.FSContracts.Database;

using Morph.CSContracts.Entities.Charting;

namespace Morph.CSContracts.Entities
{
    public class Chart : ModelObject
    {
        private ChartTransformation _transformation;
        private ChartStyle _chartStyle;
        private BarCompositionType _barCompositionType;


        private Table _sourceTable;
        private string _sourceTableName;

        private SeriesCollection _series;
        private CategoryCollection _categories;

        private bool _yAxisIncludes0;
        private bool _autoScroll;

        private int _minPointDistance;

        /// <summary>
        /// Sets the defaults and creates the single chart transformation, then registers it in
        /// Transformations. Both collections are created with this chart, so items inserted later
        /// get their Chart set.
        /// </summary>
        public Chart()
        {
            this.SourceTableName = string.Empty;

            this.Transformation = new ChartTransformation(this);

            this.Series = new SeriesCollection(this);

            this.YAxisIncludes0 = true;
            this.AutoScroll = true;
            this.MinPointDistance = 3;

            this.Categories = new CategoryCollection(this);

            // A new chart starts with one category, and the collection assigns this chart to it on
            // insert.
            this.Categories.Add(new Category());

            this.Transformations.Add(this.Transformation);
        }

        public ChartTransformation Transformation
        {   get { return _transformation; }
            set { _transformation = value; }
        }

        [VisualProperty]
        public ChartStyle Style
        {   get { return _chartStyle; }
            set { _chartStyle = value; }
        }

        [VisualProperty]
        public BarCompositionType BarCompositionType
        {   get { return _barCompositionType; }
            set { _barCompositionType = value; }
        }

        public Table SourceTable
        {   get { return _sourceTable; }
            // A non-null table feeds its output into the transformation, invalidates the old
            // output and copies the table's name. Null only detaches the input and leaves
            // SourceTableName as it was.
            set
            {
                _sourceTable = value;

                if (_sourceTable != null)
                {
                    this.Transformation.FirstInput = _sourceTable.Output;
                    Transformation.InvalidateOutput();
                    this.SourceTableName = _sourceTable.Name;
                }
                else
                    this.Transformation.FirstInput = null;
            }
        }

        public string SourceTableName
        {   get { return _sourceTableName; }
            set { _sourceTableName = value; }
        }

        public SeriesCollection Series
        {   get { return _series; }
            set { _series = value; }
        }

        public CategoryCollection Categories
        {   get { return _categories; }
            set { _categories = value; }
        }

        [VisualProperty]
        public bool YAxisIncludes0
        {   get { return _yAxisIncludes0; }
            set { _yAxisIncludes0 = value; }
        }

        [VisualProperty]
        public bool AutoScroll
        {   get { return _autoScroll; }
            set { _autoScroll = value; }
        }

        [VisualProperty]
        public int MinPointDistance
        {   get { return _minPointDistance; }
            set { _minPointDistance = value; }
        }

        #region persistence methods

        /// <summary>
        /// Only the source table name is stored here; the table object is resolved in
        /// ReadReferences. A missing YAxisIncludes0 attribute reads as false, unlike the
        /// constructor's true.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);

            this.SourceTableName = XmlUtil.GetXAttributeValue(data, "SourceTable", true);
            this.Style = XmlUtil.GetXAttributeEnumValue<ChartStyle>(data, "Style", ChartStyle.Horizontal);
            this.BarCompositionType = XmlUtil.GetXAttributeEnumValue<BarCompositionType>(data, "BarCompositionType", BarCompositionType.Neighbors);

            this.YAxisIncludes0 = XmlUtil.GetXAttributeBoolValue(data, "YAxisIncludes0", false);
            this.AutoScroll = XmlUtil.GetXAttributeBoolValue(data, "AutoScroll", true);

            this.MinPointDistance = XmlUtil.GetXAttributeIntValue(data, "MinPointDistance", 3);

            // Series are read before categories because Category.ReadReferences looks series up by
            // index in this chart's Series.
            this.Series.Read(data.Element("Series"));
            this.Categories.Read(data.Element(string.Empty));

            Transformation.IsEdited = true;
        }

        /// <summary>
        /// Must run after Read: it resolves the saved name through FindTableByKey, and assigning
        /// SourceTable wires the transformation input.
        /// </summary>
        public override void ReadReferences(XElement data, Project proj)
        {
            this.SourceTable = proj.ModelObjects.FindTableByKey(this.SourceTableName);

            this.Categories.ReadReferences(data.Element(string.Empty), proj);
        }

        public override XElement Save(string name)
        {
            XElement xml = base.Save(name);

            // The attribute is written from the attached table's name and is omitted when no table
            // is attached.
            if (this.SourceTable != null)
                xml.Add(new XAttribute("SourceTable", this.SourceTable.Name));

            xml.Add(new XAttribute("Style", this.Style),
                    new XAttribute("BarCompositionType", this.BarCompositionType),
                    new XAttribute("YAxisIncludes0", this.YAxisIncludes0),
                    new XAttribute("AutoScroll", this.AutoScroll),
                    new XAttribute("MinPointDistance", this.MinPointDistance),
                    this.Series.Save("Series"),
                    this.Categories.Save(string.Empty));
            return xml;
        }

        #endregion  //  persistence methods

        #region clone methods

        /// <summary>
        /// The clone shares the same source table object but gets copied series and a cloned
        /// transformation.
        /// </summary>
        public Chart Clone()
        {
            Chart clone = new Chart()
            {   SourceTable = this.SourceTable,
                SourceTableName = this.SourceTableName,

                Series = this.Series.Clone(),
                Style = this.Style,
                BarCompositionType = this.BarCompositionType,
                YAxisIncludes0 = this.YAxisIncludes0,
                AutoScroll = this.AutoScroll,
                MinPointDistance = this.MinPointDistance,
            };

            // The constructor registered its own transformation, so removing it before adding the
            // clone keeps a single chart transformation in Transformations.
            clone.Transformations.Remove(clone.Transformation);
            clone.Transformation = this.Transformation.Clone() as ChartTransformation;
            clone.Transformations.Add(clone.Transformation);
            return clone;
        }

        #endregion  //  clone methods

        #region transformation methods

        /// <summary>
        /// The output is invalidated first, and then the column-name map is rebuilt from the
        /// current series and categories.
        /// </summary>
        public void Invalidate()
        {
            this.Transformation.InvalidateOutput();
            this.BuildColumnNameMappings();
        }

        /// <summary>
        /// Rebuilds the map from (object, property name) pairs to output column names. Each series
        /// maps to "Series" plus its index, and each category's ColumnName maps to its index. Its
        /// SortColumnName maps to its index (Values), to the mapped name of its sort series
        /// (Series), or to SortColumnName plus its index (Column). Example: two series and one
        /// category sorted by Series[1] give Series0, Series1, 0, and Series1 for the sort column.
        /// </summary>
        public void BuildColumnNameMappings()
        {
            /*
             *  Maps the object and the ColumnName/Table.Key/null to the ColumnName/Table.Key/null of the output table
             */

            var cnm = this.Transformation.ColumnNameMapping;
            // Clearing first keeps entries for removed series or categories from surviving a
            // rebuild.
            cnm.Clear();

            if (this.Series.Any())
            {    for (int i = 0; i <= this.Series.Count - 1; i++)
                    cnm.Add(new Tuple<object,string>(this.Series[i], "ColumnName"), "Series" + i + string.Empty);   // mapping of properties of Series
            }

            if (this.Categories.Any())
            {    for (int i = 0; i <= this.Categories.Count - 1; i++)
                {    string sortBy = string.Empty;

                    cnm.Add(new Tuple<object,string>(this.Categories[i], "ColumnName"), string.Empty + i + string.Empty);   // mapping of properties of Category

                    switch (this.Categories[i].SortType)
                    {   case CategorySortType.Values: sortBy = string.Empty + i + string.Empty;
                                                      break;

                        case CategorySortType.Series: if (this.Categories[i].SortSeries != null)
                                                          sortBy = cnm[new Tuple<object,string>(this.Categories[i].SortSeries, "ColumnName")];
                                                      break;

                        // Example: sort column "Price" on category 0 maps to "Price0".
                        case CategorySortType.Column: sortBy = this.Categories[i].SortColumnName + i + string.Empty;
                                                      break;

                        default: throw new Exception(string.Empty);
                    }

                    cnm.Add(new Tuple<object,string>(this.Categories[i], "SortColumnName"), sortBy );   // mapping of properties of Category
                }
            }
        }

        #endregion  //  transformation methods
    }
}
