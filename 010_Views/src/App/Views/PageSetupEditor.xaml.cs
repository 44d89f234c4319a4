using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for PageSetupEditor.xaml
    /// </summary>
    internal sealed partial class PageSetupEditor : UserControl
    {
        private ReportDefinitionControl reportHost;
        private ReportPageSetup reportPageSetup;
        private bool updatingControls;

        /// <summary>
        /// CONSTRUCTOR     
        /// </summary>
        public PageSetupEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the report editor that hosts this control
        /// </summary>
        /// <returns>The report editor instance</returns>
        public ReportDefinitionControl GetReportHost()
        {
            return this.reportHost;
        }

        /// <summary>
        /// Sets the report editor that hosts this control
        /// </summary>
        /// <param name="value">The report editor instance</param>
        public void SetReportHost(ReportDefinitionControl value)
        {
            this.reportHost = value;
        }

        /// <summary>
        /// Updates the controls, must be called when the referenced object has changed
        /// </summary>
        private void UpdateControls()
        {
            // The flag stops the change handlers from writing back to the object and marking the
            // report changed while controls are loaded from it.
            this.updatingControls = true;

            this.PageSizeBox.Initialize(this.reportPageSetup.Size);
            // Orientation and margin indices match the enum values, as the change handlers cast
            // them back the same way.
            this.OrientationBox.SelectedIndex = (int) this.reportPageSetup.Orientation;
            this.MarginBox.SelectedIndex = (int) this.reportPageSetup.Margin;

            this.updatingControls = false;
        }

        /// <summary>
        /// Gets the reference to the edited Page Setup object
        /// </summary>
        /// <returns>The ReportPageSetup</returns>
        public ReportPageSetup GetPageSetup()
        {
            return this.reportPageSetup;
        }

        /// <summary>
        /// Sets the reference to the edited Page Setup object
        /// </summary>
        /// <param name="value">The ReportPageSetup</param>
        public void SetPageSetup(ReportPageSetup value)
        {
            // Must not be null: UpdateControls reads its properties at once.
            this.reportPageSetup = value;
            this.UpdateControls();
        }

        /// <summary>
        /// Event handler for when the Page Size is changed via the combo box, updating the object
        /// and marking the Parent definition control as Changed
        /// </summary>
        /// <param name="sender">An object, not used</param>
        /// <param name="e">A SelectionChangedEventArgs, not used</param>
        private void PageSizeHasChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.updatingControls)
            {
                // Skipped during UpdateControls, so loading a page setup never flags the report as
                // changed.
                this.reportPageSetup.Size = this.PageSizeBox.SelectedEnumValue<PageSize>();
                this.NotifyParent();
            }
        }

        /// <summary>
        /// Event handler for when the orientation is changed via the control, updating the object
        /// and marking the Parent definition control as Changed
        /// </summary>
        /// <param name="sender">An object, not used</param>
        /// <param name="e">A StringEventArgs, not used</param>
        private void PageOrientationHasChanged(object sender, StringEventArgs e)
        {
            if (!this.updatingControls)
            {
                this.reportPageSetup.Orientation = (PageOrientation) this.OrientationBox.SelectedIndex;
                this.NotifyParent();
            }
        }

        /// <summary>
        /// Event handler for when the margins are changed via the combo box, updating the object
        /// and marking the Parent definition control as Changed
        /// </summary>
        /// <param name="sender">An object, not used</param>
        /// <param name="e">A StringEventArgs, not used</param>
        private void PageMarginHasChanged(object sender, StringEventArgs e)
        {
            if (!this.updatingControls)
            {
                this.reportPageSetup.Margin = (PageMarin) this.MarginBox.SelectedIndex;
                this.NotifyParent();
            }
        }

        /// <summary>
        /// Updates the parent definition control as being Changed
        /// </summary>
        private void NotifyParent()
        {
            // Without a host the object is still updated, but nothing is flagged as changed or
            // previewed again.
            if (this.GetReportHost() != null)
            {
                // Marks the definition changed before refreshing the preview so the preview and
                // save state agree.
                this.GetReportHost().GetReportDefinition().IsChanged = true;
                this.GetReportHost().GetHtmlReportPreviewer().UpdateReportPreview();
            }
        }
    }
}
