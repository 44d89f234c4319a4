/*
 * Edits a report element that shows a cross table, holding the ReportCrossTable model it was built
 * with. LoadSettings copies the model into the picker and two checkboxes. Each change handler
 * compares its control with the model and, only while gtx is false and the values differ, calls
 * gui with a string-table name, the old value and the new value.
 */
namespace Editors
{
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;

    internal sealed partial class ReportCrossTableView : ReportEditorBase
    {
        private ReportCrossTable reportCrossTable;

        public ReportCrossTableView(ReportCrossTable reportModelObject)
        {
            this.InitializeComponent();
            this.reportCrossTable = reportModelObject;
        }

        public override string GetEditorTitle()
        {
            return StringTable.bgw(1647274675);
        }

        public override string MiniHelp
        {
            get { return StringTable.bgw(1647176188); }
        }

        public override ReportObject GetReportObject()
        {
            return this.reportCrossTable;
        }

        public override void LoadSettings()
        {
            // When the referenced cross table is missing, the picker is given only the stored name
            // (with an extra true argument). Otherwise it is given the CrossTable object itself.
            if (this.reportCrossTable.IsModelObjectMissing)
            {
                this.crossTablePicker.dpq(
                    this.guf().CrossTables, 
                    this.reportCrossTable.ModelObjectName,
                    null,
                    true,
                    null);
            }
            else
            {
                this.crossTablePicker.dpq(
                    this.guf().CrossTables,
                    this.reportCrossTable.CrossTable,
                    null,
                    null);
            }

            // If setting the checkbox here triggers its handler, the handler's comparison finds
            // the same value as the model and records nothing.
            this.SetShowTitle(this.reportCrossTable.ShowTitle);
            this.SetShowAnnotation(this.reportCrossTable.ShowAnnotation);
        }

        private void comboBox_cross_table_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compares the picked CrossTable with the model's CrossTable, but passes the model's
            // ModelObject as the old value.
            if (!this.gtx && (this.GetSelectedCrossTable() != this.reportCrossTable.CrossTable))
            {
                this.gui(
                    StringTable.bgw(1647176012),
                    this.reportCrossTable.ModelObject,
                    this.GetSelectedCrossTable());
            }
        }

        private void checkBox_Title_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.gtx && (this.GetShowTitle() != this.reportCrossTable.ShowTitle))
            {
                this.gui(
                    StringTable.bgw(1647176018),
                    this.reportCrossTable.ShowTitle,
                    this.GetShowTitle());
            }
        }

        private void checkBoxShowAnnotationChecked(object sender, RoutedEventArgs e)
        {
            if (!this.gtx && (this.GetShowAnnotation() != this.reportCrossTable.ShowAnnotation))
            {
                this.gui(
                    StringTable.bgw(1647176034),
                    this.reportCrossTable.ShowAnnotation,
                    this.GetShowAnnotation());
            }
        }

        private CrossTable GetSelectedCrossTable()
        {
            return this.crossTablePicker.ogg();
        }

        public bool GetShowTitle()
        {
            // IsChecked is a nullable bool, so Value throws InvalidOperationException if the
            // checkbox is ever in the null (indeterminate) state.
            return this.showTitleCheckBox.IsChecked.Value;
        }

        public void SetShowTitle(bool value)
        {
            this.showTitleCheckBox.IsChecked = value;
        }

        public bool GetShowAnnotation()
        {
            return this.showAnnotationCheckBox.IsChecked.Value;
        }

        public void SetShowAnnotation(bool value)
        {
            this.showAnnotationCheckBox.IsChecked = value;
        }
    }
}
