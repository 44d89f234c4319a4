/*
 * Models a report element that shows a data Table, optionally narrowed to one of its analysis
 * objects, and stores its layout and view settings as XML. ReportTable owns three view objects
 * (plain table, chart, cross table) for its whole life and points View at the one that matches
 * ViewMode; ReportTableView is the plain-table view and holds the shown columns and the column
 * totals. Loading takes two steps: Read fills in the names, geometry, view mode and the matching
 * view's settings from XML, and then ReadReferences resolves those names against the module. Names
 * that cannot be resolved are kept, so the element reports them as missing and writes them back
 * unchanged on Save.
 */
namespace Morph.CSContracts.PdfReporting
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Analysis;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Keeps each reference twice, as a live object (Table, ActiveAnalysisObject) and as a stored
    /// name. Setting the object updates the name, while a name that cannot be resolved stays on its
    /// own and marks the reference as missing.
    /// </summary>
    public class ReportTable : ReportObject
    {
        /// <summary>
        /// New objects show the title by default; Read overrides this and treats a missing
        /// showTitle attribute as false.
        /// </summary>
        private bool _showTitle = true;
        private bool _showAnnotation;
        private ReportViewBase _view;
        private ReportTableView _tableView;
        private ReportChartView _chartView;
        private ReportCrossTableView _crossTableView;
        private Table _table;
        /// <summary>
        /// Both names start empty, and the string.IsNullOrEmpty checks below treat an unset name
        /// and an empty attribute alike.
        /// </summary>
        private string _tableName = string.Empty;
        private string _analysisObjectName = string.Empty;
        private AnalysisObject _activeAnalysisObject;
        /// <summary>
        /// Changed only through SetViewMode, which moves View along with it.
        /// </summary>
        private TableViewMode _viewMode;

        /// <summary>
        /// All three views are built here and kept. Changing the mode only repoints View, so the
        /// settings of the unused views survive a switch back. Each view gets this object as its
        /// owner so it can read Table and ActiveAnalysisObject through it.
        /// </summary>
        public ReportTable()
        {
            this.SetTableView(new ReportTableView(this));
            this.SetChartView(new ReportChartView(this));
            this.SetCrossTableView(new ReportCrossTableView(this));

            this.SetView(this.TableView); // sets the default
        }

        /// <summary>
        /// Setting Table also stores its name, and setting the analysis object may switch the view
        /// mode (see ActiveAnalysisObject). Position and size start as the table's own, so table
        /// must not be null.
        /// </summary>
        public ReportTable(Table table, AnalysisObject aObj = null)
            : this()
        {
            this.Table = table;
            this.ActiveAnalysisObject = aObj;

            this.Left = table.Left;
            this.Top = table.Top;
            this.Width = table.Width;
            this.Height = table.Height;
        }

        public bool ShowTitle
        {
            get => this._showTitle;
            set => this._showTitle = value;
        }

        public bool ShowAnnotation
        {
            get => this._showAnnotation;
            set => this._showAnnotation = value;
        }

        public ReportViewBase View
        {
            get => this._view;
        }

        private void SetView(ReportViewBase a)
        {
            this._view = a;
        }

        public ReportTableView TableView
        {
            get => this._tableView;
        }

        private void SetTableView(ReportTableView a)
        {
            this._tableView = a;
        }

        public ReportChartView ChartView
        {
            get => this._chartView;
        }

        private void SetChartView(ReportChartView a)
        {
            this._chartView = a;
        }

        public ReportCrossTableView CrossTableView
        {
            get => this._crossTableView;
        }

        private void SetCrossTableView(ReportCrossTableView a)
        {
            this._crossTableView = a;
        }

        /// <summary>
        /// Prefers the live names and falls back to the stored ones while a reference is
        /// unresolved. For example, table Sales with analysis object Q1 gives "Sales / Q1", and an
        /// unresolved table named Sales with no analysis object gives "Sales". The branch is chosen
        /// by the stored analysis object name, which the ActiveAnalysisObject setter keeps in step
        /// with the object.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(this.AnalysisObjectName))
                {
                    return this.Table == null ? this.TableName : this.Table.Name;
                }
                else
                {
                    return (this.Table != null ? this.Table.Name : this.TableName) + " / "
                        + (this.ActiveAnalysisObject != null ? this.ActiveAnalysisObject.Name : this.AnalysisObjectName);
                }
            }
        }

        /// <summary>
        /// Like DisplayName, but drops the table part when an analysis object is named, so "Sales /
        /// Q1" shortens to "Q1".
        /// </summary>
        public string ShortDisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(this.AnalysisObjectName))
                {
                    return this.Table == null ? this.TableName : this.Table.Name;
                }
                else
                {
                    return this.ActiveAnalysisObject == null ? this.AnalysisObjectName : this.ActiveAnalysisObject.Name;
                }
            }
        }

        /// <summary>
        /// Returns the note of the object that DisplayName names last, or an empty string while
        /// that object is unresolved.
        /// </summary>
        public string DisplayNote
        {
            get
            {
                if (string.IsNullOrEmpty(this.AnalysisObjectName))
                {
                    return this.Table == null ? string.Empty : this.Table.Note;
                }
                else
                {
                    return this.ActiveAnalysisObject == null ? string.Empty : this.ActiveAnalysisObject.Note;
                }
            }
        }

        /// <summary>
        /// Taken from the runtime type of View, with the cases tried in order. This and
        /// ObjectTypeDisplayName differ only for a cross table: CrossTableView versus CrossTable.
        /// </summary>
        public string ObjectTypeName
        {
            get
            {
                switch (this.View)
                {
                    case ReportTableView t:
                        return "Table";
                    case ReportCrossTableView t:
                        return "CrossTableView";
                    case ReportChartView t:
                        return "Chart";
                    default:
                        return string.Empty;
                }
            }
        }

        public string ObjectTypeDisplayName
        {
            get
            {
                switch (this.View)
                {
                    case ReportTableView t:
                        return "Table";
                    case ReportCrossTableView t:
                        return "CrossTable";
                    case ReportChartView t:
                        return "Chart";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Second loading step, run after Read. Assigning Table replaces TableName with the found
        /// table's name, but a failed lookup assigns null, which leaves TableName as read, so
        /// IsTableMissing becomes true. A found analysis object goes through the
        /// ActiveAnalysisObject setter, which can change the view mode Read set; an unfound one
        /// leaves AnalysisObjectName and the mode untouched.
        /// </summary>
        public override void ReadReferences(bool instantiateBinaryResources = true)
        {
            this.Table = this.Module.FindTableByName(this.TableName);
            if (this.Table != null && !string.IsNullOrEmpty(this.AnalysisObjectName))
            {
                AnalysisObject aObj = this.Table.AnalysisView.AnalysisObjects.FindByKey(this.AnalysisObjectName);
                if (aObj != null)
                {
                    this.ActiveAnalysisObject = aObj;
                }
            }
        }

        /// <summary>
        /// Writes the name fields directly and bypasses the Table and ActiveAnalysisObject setters,
        /// so nothing is resolved and no view mode is derived from an object here; ReadReferences
        /// must follow. Missing geometry attributes read as 0 and missing flags as false.
        /// </summary>
        public override void Read(XElement data)
        {
            this._tableName = XmlUtil.GetXAttributeValue(data, "tableName");
            this._analysisObjectName = XmlUtil.GetXAttributeValue(data, "analysisObject");

            this.Left = XmlUtil.GetXAttributeIntValue(data, "left", 0);
            this.Top = XmlUtil.GetXAttributeIntValue(data, "top", 0);
            this.Width = XmlUtil.GetXAttributeIntValue(data, "width", 0);
            this.Height = XmlUtil.GetXAttributeIntValue(data, "height", 0);

            this.ShowTitle = XmlUtil.GetXAttributeBoolValue(data, "showTitle", false);
            this.ShowAnnotation = XmlUtil.GetXAttributeBoolValue(data, "showAnnotation", false);

            // The mode is set before any view is read, so View already points at the matching
            // view. A missing attribute means Table.
            this.SetViewMode(XmlUtil.GetXAttributeEnumValue(data, "viewMode", TableViewMode.Table));

            // Only the element for the current mode is read; the other two views keep their
            // constructor defaults even if their elements are present.
            if (this.ViewMode == TableViewMode.Table && data.Element("view") != null)
            {
                this.TableView.Read(data.Element("view"));
            }
            else if (this.ViewMode == TableViewMode.Chart && data.Element("chartView") != null)
            {
                this.ChartView.Read(data.Element("chartView"));
            }
            else if (this.ViewMode == TableViewMode.CrossTable && data.Element("crossTableView") != null)
            {
                this.CrossTableView.Read(data.Element("crossTableView"));
            }
        }

        /// <summary>
        /// Geometry is written as integers, matching the integer parsing in Read.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement a = new XElement(name,
                XmlUtil.CreateAttribute("left", (int)this.Left),
                XmlUtil.CreateAttribute("top", (int)this.Top),
                XmlUtil.CreateAttribute("width", (int)this.Width),
                XmlUtil.CreateAttribute("height", (int)this.Height),
                XmlUtil.CreateAttribute("showTitle", this.ShowTitle),
                XmlUtil.CreateAttribute("showAnnotation", this.ShowAnnotation));

            // The live table's name wins. Otherwise the stored name is written, so an unresolved
            // reference survives a save and load round trip; with neither, the attribute is left
            // out.
            if (this.Table != null)
            {
                a.Add(XmlUtil.CreateAttribute("tableName", this.Table.Name));
            }
            else if (!string.IsNullOrEmpty(this.TableName))
            {
                a.Add(XmlUtil.CreateAttribute("tableName", this.TableName));
            }

            if (this.ActiveAnalysisObject != null)
            {
                a.Add(XmlUtil.CreateAttribute("analysisObject", this.ActiveAnalysisObject.Name));
            }
            else if (!string.IsNullOrEmpty(this.AnalysisObjectName))
            {
                a.Add(XmlUtil.CreateAttribute("analysisObject", this.AnalysisObjectName));
            }

            // The element name is chosen from the runtime type of View and uses the same names
            // Read looks for under the matching viewMode.
            a.Add(XmlUtil.CreateAttribute("viewMode", this.ViewMode));

            if (this.View is ReportTableView)
            {
                a.Add(this.View.Save("view"));
            }
            else if (this.View is ReportChartView)
            {
                a.Add(this.View.Save("chartView"));
            }
            else if (this.View is ReportCrossTableView)
            {
                a.Add(this.View.Save("crossTableView"));
            }

            return a;
        }

        /// <summary>
        /// Assigning null clears the reference but keeps the previous TableName, because
        /// UpdateTableName only copies from a non-null table.
        /// </summary>
        public Table Table
        {
            get => this._table;
            set
            {
                this._table = value;
                this.UpdateTableName();
            }
        }

        public string TableName
        {
            get => this._tableName;
        }

        private void SetTableName(string a)
        {
            this._tableName = a;
        }

        public void UpdateTableName()
        {
            if (this._table != null)
            {
                this.SetTableName(this._table.Name);
            }
        }

        /// <summary>
        /// True when a name is stored but no table object is set, as after ReadReferences finds no
        /// table with that name.
        /// </summary>
        public bool IsTableMissing
        {
            get => this.Table == null && !string.IsNullOrEmpty(this.TableName);
        }

        public string AnalysisObjectName
        {
            get => this._analysisObjectName;
        }

        private void SetAnalysisObjectName(string a)
        {
            this._analysisObjectName = a;
        }

        /// <summary>
        /// Unlike Table, this always rewrites the stored name, so assigning null also clears
        /// AnalysisObjectName.
        /// </summary>
        public AnalysisObject ActiveAnalysisObject
        {
            get => this._activeAnalysisObject;
            set
            {
                this._activeAnalysisObject = value;
                this.SetAnalysisObjectName(this._activeAnalysisObject != null ? this._activeAnalysisObject.Name : string.Empty);

                if (!this.IsAnalysisObjectMissing) // ændrer view mode efter om analysisobject er table, chart eller crosstable
                {
                    // Null selects Table mode, an AnalysisChart selects Chart, and an
                    // AnalysisCrossTable selects CrossTable; any other object type leaves the mode
                    // as it was.
                    if (this._activeAnalysisObject == null)
                    {
                        this.SetViewMode(TableViewMode.Table);
                    }
                    else if (this._activeAnalysisObject is AnalysisChart)
                    {
                        this.SetViewMode(TableViewMode.Chart);
                    }
                    else if (this._activeAnalysisObject is AnalysisCrossTable)
                    {
                        this.SetViewMode(TableViewMode.CrossTable);
                    }
                }
            }
        }

        public void UpdateAnalysisObjectName()
        {
        }

        /// <summary>
        /// The setter above always leaves the name matching the object, so this becomes true only
        /// when Read stores a name that ReadReferences cannot resolve.
        /// </summary>
        public bool IsAnalysisObjectMissing
        {
            get => this.ActiveAnalysisObject == null && !string.IsNullOrEmpty(this.AnalysisObjectName);
        }

        public TableViewMode ViewMode
        {
            get => this._viewMode;
        }

        /// <summary>
        /// Returns early when the mode is unchanged and leaves View as it is; otherwise it points
        /// View at the matching owned view.
        /// </summary>
        private void SetViewMode(TableViewMode a)
        {
            if (this._viewMode != a)
            {
                this._viewMode = a;
                if (this._viewMode == TableViewMode.Table)
                {
                    this.SetView(this.TableView);
                }
                else if (this._viewMode == TableViewMode.Chart)
                {
                    this.SetView(this.ChartView);
                }
                else if (this._viewMode == TableViewMode.CrossTable)
                {
                    this.SetView(this.CrossTableView);
                }
            }
        }
    }

    /// <summary>
    /// Plain-table view settings: which dataset columns are shown, a totals label that defaults to
    /// Total, and which columns carry totals. Table comes from the owning ReportTable through
    /// ReportViewBase.
    /// </summary>
    public class ReportTableView : ReportViewBase
    {
        private string _totalsLabel = "Total";
        private ColumnCollection _columns = new ColumnCollection();
        private ColumnTotalCollection _columnTotals = new ColumnTotalCollection();

        public ReportTableView(ReportTable reportTable)
            : base(reportTable)
        {
        }

        public string TotalsLabel
        {
            get => this._totalsLabel;
            set => this._totalsLabel = value;
        }

        public ColumnCollection Columns
        {
            get => this._columns;
            set => this._columns = value;
        }

        public ColumnTotalCollection ColumnTotals
        {
            get => this._columnTotals;
            set => this._columnTotals = value;
        }

        /// <summary>
        /// True only if the table's output is valid and at least one column total names a field of
        /// the current output dataset. For example, totals on Amount and Old with fields Amount and
        /// Date still give true.
        /// </summary>
        public bool HasTotals
        {
            get
            {
                if (this.Table != null && this.Table.IsOutputValid)
                {
                    HashSet<string> fieldNames = new HashSet<string>(this.Table.Output.Dataset.FieldNames);
                    return this.ColumnTotals != null && this.ColumnTotals.Any(a => fieldNames.Contains(a.ColumnName));
                }

                return false;
            }
        }

        // opdaterer tabelvisualisering efter data, fx at columns er aktuelle
        private void UpdateVisualization()
        {
            // Drops columns whose names are no longer fields of the table's output dataset.
            // Nothing is pruned while there is no table or no valid output.
            if (this.Table != null
                && this.Table.IsOutputValid
                && !CollectionUtil.IsListNullOrEmpty(this.Columns))
            {
                HashSet<string> fieldNames = new HashSet<string>(this.Table.Output.Dataset.FieldNames);
                // Walks backwards so RemoveAt does not shift the positions of entries still to be
                // checked.
                for (int i = this.Columns.Count - 1; i >= 0; i--)
                {
                    if (!fieldNames.Contains(this.Columns[i].Name))
                    {
                        this.Columns.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// The same pruning as UpdateVisualization, applied to column totals by their ColumnName.
        /// </summary>
        private void UpdateVisualizationTotal()
        {
            if (this.Table != null
                && this.Table.IsOutputValid
                && !CollectionUtil.IsListNullOrEmpty(this.ColumnTotals))
            {
                HashSet<string> fieldNames = new HashSet<string>(this.Table.Output.Dataset.FieldNames);
                for (int i = this.ColumnTotals.Count - 1; i >= 0; i--)
                {
                    if (!fieldNames.Contains(this.ColumnTotals[i].ColumnName))
                    {
                        this.ColumnTotals.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Each collection is read only when its element exists; otherwise it keeps its current
        /// contents. The totals label is taken from the attribute as it is and replaces the Total
        /// default.
        /// </summary>
        public override void Read(XElement data)
        {
            if (data.Element("columns") != null)
            {
                this.Columns.Read(data.Element("columns"));
            }
            
            this.TotalsLabel = XmlUtil.GetXAttributeValue(data, "totalsLabel");
            if (data.Element("columntotals") != null)
            {
                this.ColumnTotals.Read(data.Element("columntotals"));
            }
        }

        /// <summary>
        /// Prunes columns and totals against the current output before writing, so saving changes
        /// the in-memory collections too. Both collection elements are always written, even when
        /// empty.
        /// </summary>
        public override XElement Save(string name)
        {
            this.UpdateVisualization();
            this.UpdateVisualizationTotal();

            XElement a = new XElement(name);

            a.Add(this.Columns.Save("columns"));
            // An empty label is left out of the XML.
            XmlUtil.AddStringAttributeIfNotEmpty(a, "totalsLabel", this.TotalsLabel);
            a.Add(this.ColumnTotals.Save("columntotals"));

            return a;
        }
    }
}
