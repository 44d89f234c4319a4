/*
 * An editor for a cross table placed in a report. ShowPropertiesOverride fills the cross table
 * selector and the title and annotation check boxes from rt. Each change handler does nothing
 * while bInitialising is set, which covers events raised while the controls are being filled.
 * Otherwise a handler registers an undoable property change only when the control's value differs
 * from rt.
 */
namespace AnalysisPanel
{
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Controls;
    using Morph.CSContracts.Logging;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.PropChange;

	internal sealed partial class ReportCrossTableEditor : ReportObjectEditor
    {
		public ReportCrossTableEditor(ReportCrossTable rt)
            : base()
        {
            this.InitializeComponent();

            // rt is set only here; ReportObject returns it.
            this.rt = rt;
        }

        public override string Title
        {
            get
            {
                return "Cross Table";
            }
        }

        public override string MiniHelp
        {
            get
            {
                return "Create a Cross Table for display in the report.";
            }
        }

		ReportCrossTable rt;
		public override ReportObject ReportObject
		{
			get { return this.rt; }
		}

        public override void ShowPropertiesOverride()
        {
            // When the cross table rt refers to is missing from the model, the selector is given
            // the stored name so the unresolved name is still shown.
            if (this.rt.IsModelObjectMissing)
            {
                // if the table is missing, show the invalid tablename instead of the CrossTable
                this.CrossTableSelector.InitialiseFrom(this.Model.CrossTables, this.rt.ModelObjectName);
            }
            else
            {
                this.CrossTableSelector.InitialiseFrom(this.Model.CrossTables, this.rt.CrossTable);
            }

            this.SetShowTitle(this.rt.ShowTitle);
            this.SetShowAnnotation(this.rt.ShowAnnotation);
        }

        private void comboCrossTable_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.bInitialising)
            {
                // The comparison uses rt.CrossTable. The undo entry is given rt.ModelObject as its
                // old value and the selector's current choice as its new value.
                if (this.CrossTable != this.rt.CrossTable)
                {
                    this.GenerateAndRegisterUndoRedoPropertyChange("Change Cross Table", this.rt.ModelObject, this.CrossTable);
                }
            }
        }

        private void chkTitle_Click(object sender, RoutedEventArgs e)
        {
            if (!this.bInitialising)
            {
                if (this.GetShowTitle() != this.rt.ShowTitle)
                {
                    // Clicking a box back to the value rt already holds registers nothing, because
                    // the values are compared first.
                    this.GenerateAndRegisterUndoRedoPropertyChange("Change Show Title", this.rt.ShowTitle, this.GetShowTitle());
                }
            }
        }

        private void chkAnnotation_Click(object sender, RoutedEventArgs e)
        {
            if (!this.bInitialising)
            {
                if (this.GetShowAnnotation() != this.rt.ShowAnnotation)
                {
                    this.GenerateAndRegisterUndoRedoPropertyChange("Change Show Annotation", this.rt.ShowAnnotation, this.GetShowAnnotation());
                }
            }
        }

		/// <summary>
		/// Read from the selector on every access, so it always reflects the current selection.
		/// </summary>
		private CrossTable CrossTable { get { return this.CrossTableSelector.SelectedCrossTable(); } }

        /// <summary>
        /// IsChecked is nullable. .Value throws InvalidOperationException if a box is ever
        /// indeterminate (null); SetShowTitle only assigns true or false.
        /// </summary>
        public bool GetShowTitle() { return this.ShowTitleCheckBox.IsChecked.Value; }
        public void SetShowTitle(bool b) { this.ShowTitleCheckBox.IsChecked = b; }

        public bool GetShowAnnotation() { return this.ShowAnnotationCheckBox.IsChecked.Value; }
        public void SetShowAnnotation(bool b) { this.ShowAnnotationCheckBox.IsChecked = b; }
    }
}
