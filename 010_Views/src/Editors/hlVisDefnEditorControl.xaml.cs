/*
 * Edits the display format shared by one or more columns and applies a new format as soon as the
 * combo selection changes. RefreshView shows the common format, or no selection when the columns
 * differ, and a summary label. The change handler records an undoable action when a column leaves
 * the Category format, sets every column's format, refreshes the data grid, and refreshes only the
 * charts whose first series or first category uses one of the edited columns.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;
    using Morph.FSContracts;
    using Morph.CSContracts.Util;

    internal sealed partial class ColumnFormatEditor : DialogBase
    {
        
        public ColumnFormatEditor()
        {
            InitializeComponent();
        }

        public ColumnFormatEditor(List<Column> c) : this()
        {
            this.Columns = c;
        }

        /// <summary>
        /// Must be non-empty before RefreshView or a format change: both index Columns[0].
        /// </summary>
        public List<Column> Columns { get; set; }

        public override void RefreshView()
        {
            // The handler is detached while the combo is set from code and reattached at the end,
            // so showing the current format does not reapply it to the columns.
            this.FormatCombo.SelectionChanged -= FormatCombo_SelectionChanged;

            //column format 
            if (this.Columns.All(x => x.Format == this.Columns[0].Format))
            {
                // Set column format drop down selection to match current selection 
                this.FormatCombo.SelectedIndex = (int)this.Columns[0].Format;
            }
            else
            {
                // Columns with mixed formats show no selection.
                this.FormatCombo.SelectedIndex = -1;
            }

            //labels 
            if (this.Columns.Count == 1)
            {
                this.Summary.Text = "Column: " + this.Columns[0].Name;
            }
            else
            {
                this.Summary.Text = "Columns";
            }

            this.FormatCombo.SelectionChanged += this.FormatCombo_SelectionChanged;
        }

        private void FormatCombo_SelectionChanged(object sender, FormatChangedEventArgs e)
        {           
            // Combo positions follow the ColumnFormat numeric order, matching RefreshView's cast
            // in the other direction.
            ColumnFormat newFormat = (ColumnFormat)this.FormatCombo.SelectedIndex;

            // An undo group is built only when at least one column is leaving Category. Format
            // changes between other formats are applied without an undo record.
            if (Columns.Any(column => column.Format == ColumnFormat.Category &&
                                      newFormat != ColumnFormat.Category) == true)
            {
                DifferenceSink undoGroup = new DifferenceSink();

                foreach (Column column in Columns)
                {
                    undoGroup.Add(new ChangeRecord(
                                        column,
                                        "Format",
                                        column.Format,
                                        newFormat));
                }

                this.Tab().PerformAction(new TransformationObject(this.Tab(), undoGroup, null));
            }

            // All columns get the new format even when only some of them were Category.
            Columns.ForEach(column => column.Format = newFormat);

            this.Tab().DataGrid().UpdateGrid(true);

            // Charts are looked up from the first column's table only.
            List<WorkspaceChartControl> charts = this.Tab().ChartsForTable(Columns[0].Table);

            string[] columnNameArray = (from col in Columns select col.Name).ToArray();
            Series seriesAffected;
            Category catActive;

            foreach (var qp in charts)
            {
                bool queryPaneIsAffected = false;

                // Only multi-series chart types are checked. For these, a chart counts as affected
                // if its first series' column, or failing that its first category's column, is one
                // of the edited columns.
                if (qp.Chart().ChartTypeSupportsMultiSeries())
                {
                    if (qp.Chart().Series().Entries().Any())
                    {
                        seriesAffected = (Series)qp.Chart().Series().Entries()[0].Defn();

                        if (columnNameArray.Contains(seriesAffected.ColumnName))
                        {
                            queryPaneIsAffected = true;
                        }
                    }


                    if ((queryPaneIsAffected == false) && (qp.Category().Categories.Any()))
                    {
                        catActive = qp.Category().Categories[0];

                        if (columnNameArray.Contains(catActive.ColumnName))
                        {
                            queryPaneIsAffected = true;
                        }
                    }
                }

                if (queryPaneIsAffected)
                {
                    // Only affected charts are refreshed. The data grid was already updated above.
                    qp.Refresh();
                }
            }

            this.Tab().UpdatePageMessage();
        }
    
    }
}
