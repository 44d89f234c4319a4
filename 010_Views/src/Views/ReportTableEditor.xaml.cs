using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Shows the editor for a report table
    /// </summary>
    internal sealed partial class TableReportView : ReportEditorBase
    {
        /// <summary>
        /// The report table being edited
        /// </summary>
        private ReportTable _reportTable;

        /// <summary>
        /// Copy of columntotals
        /// </summary>
        private ColumnTotalCollection _columnTotalsCopy;




        /// <summary>
        /// Constructor
        /// </summary>
        public TableReportView(ReportTable reportTable)
            : base()
        {
            // The constructor only stores the table. The controls stay empty until BindReport is
            // called.
            this.InitializeComponent();
            this._reportTable = reportTable;
        }

        public override string GetReportName()
        {
            return Constants.ReportTableName;
        }

        public override string GetReportCategory()
        {
            return Constants.ReportTableCategory;
        }

        public override bool SupportsTotals()
        {
            return true;
        }

        public override ReportObject GetReportObject()
        {
            return this._reportTable;
        }



        /// <summary>
        /// Updates the UI from the report table
        /// </summary>
        public override void BindReport()
        {
            // Suspend change notifications while populating
            this.TotalsTable.RemoveTotalsChangedHandler(new EventHandler(this.totalsTable_Changed));

            // Options and labels
            this.SetShowTitle(this._reportTable.ShowTitle);
            // Setting the checkboxes in code does not raise Click, so binding adds no undo
            // records.
            this.SetShowAnnotation(this._reportTable.ShowAnnotation);
            this.SetTotalsLabel(this._reportTable.TotalsLabel);

            // Columns
            this.TotalsTable.Populate(this._reportTable.Table.IsOutputValid ? this._reportTable.Table.Output.Dataset.FieldNames.ToList() : this._reportTable.ColumnTotals.ColumnNames.ToList(), this._reportTable.ColumnTotals);

            // Hint is shown if the source is not valid
            WpfUtil.SetVisibility(!this._reportTable.Table.IsOutputValid, this.TotalsHint);

            // Take copy to compare after user interactions
            this._columnTotalsCopy = this._reportTable.ColumnTotals.Clone();

            // The handler is attached again only after the population and snapshot, so filling the
            // table does not create an undo step.
            this.TotalsTable.AddTotalsChangedHandler(new EventHandler(this.totalsTable_Changed));
        }


        private void updateTotalsLabel()
        {
            // The label is only recorded when it differs from the report's. This stops Return
            // followed by losing focus from adding two identical undo steps.
            if (this.GetTotalsLabel() != _reportTable.TotalsLabel)
            {
                this.AddUndoRecord("Edit totals label", this._reportTable.TotalsLabel, GetTotalsLabel());
            }
        }

        /// <summary>
        /// Adds an undo operation and refreshes the transformation if the column totals have changed
        /// </summary>
        private void updateShowHides()
        {
            // Checks
            if (this._columnTotalsCopy.SequenceEqual(this._reportTable.ColumnTotals, new ColumnTotalComparer()))
            {
                // An unchanged collection means there is nothing to undo and no re-run is needed.
                return;
            }

            // Take the new column totals
            ColumnTotalCollection updatedColumnTotals = this._reportTable.ColumnTotals.Clone();

            // Add an undo operation directly -- avoiding 'AddUndoRecord()'
            this.addUndoOperation("Show/hide columns", this._columnTotalsCopy, updatedColumnTotals);

            // The snapshot is moved forward so the next change is compared with this state and not
            // the original.
            this._columnTotalsCopy = updatedColumnTotals;

            // Refresh the transformation
            NameUniquifier.Update(AppContext.GetTransformation(), this._reportTable.Table.LastTransformation);
            // The results after the table's last transformation are out of date, so they are
            // invalidated before the model is announced as changed and optionally re-run.
            AppContext.GetWorkspace().InvalidateResults(this._reportTable.Table.LastTransformation, false);
            this.NotifyModelChanged();
            if (AppContext.GetTransformation().AutoRun)
            {
                ModelRunner.Run();
            }
        }

        private void TitleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.GetShowTitle() != this._reportTable.ShowTitle)
            {
                this.AddUndoRecord(Constants.EditShowTitle, this._reportTable.ShowTitle, this.GetShowTitle());
            }
        }

        private void AnnotationCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.GetShowAnnotation() != this._reportTable.ShowAnnotation)
            {
                this.AddUndoRecord(Constants.EditShowAnnotation, this._reportTable.ShowAnnotation, this.GetShowAnnotation());
            }
        }

        private void TotalsOptions_Click(object sender, RoutedEventArgs e)
        {
            // The handler is detached while clearing, so the clear is recorded once by the direct
            // call below and not again for each change.
            this.TotalsTable.RemoveTotalsChangedHandler(new EventHandler(this.totalsTable_Changed));
            this.TotalsTable.ClearTotals();
            this.updateShowHides();
            this.TotalsTable.AddTotalsChangedHandler(new EventHandler(this.totalsTable_Changed));
        }

        private void TotalsLabelBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.updateTotalsLabel();
            }
        }

        private void TotalsLabelBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.updateTotalsLabel();
        }

        private void totalsTable_Changed(object sender, EventArgs e)
        {
            this.updateShowHides();
        }

        /// <summary>
        /// Gets whether the title is shown
        /// </summary>
        public bool GetShowTitle()
        {
            // IsChecked.Value throws if the checkbox is ever left in the indeterminate (null)
            // state.
            return this.TitleCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Sets whether the title is shown
        /// </summary>
        public void SetShowTitle(bool value)
        {
            this.TitleCheckBox.IsChecked = value;
        }

        /// <summary>
        /// Gets whether the annotation is shown
        /// </summary>
        public bool GetShowAnnotation()
        {
            return this.AnnotationCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Sets whether the annotation is shown
        /// </summary>
        public void SetShowAnnotation(bool value)
        {
            this.AnnotationCheckBox.IsChecked = value;
        }

        /// <summary>
        /// Gets the totals label
        /// </summary>
        public string GetTotalsLabel()
        {
           return this.TotalsLabelBox.Text;  
        }

        /// <summary>
        /// Sets the totals label
        /// </summary>
        public void SetTotalsLabel(string value)
        {
            this.TotalsLabelBox.Text = value;
        }
    }
}
