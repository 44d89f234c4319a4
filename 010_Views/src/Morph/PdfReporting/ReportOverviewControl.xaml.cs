/*
 * Report-level panel with a parameters tab and a page-setup tab. The selected tab is kept in a
 * static property, so a newly created panel opens on the tab last chosen. Apply, Revert and
 * AllowSelectionChange act only while the parameters tab is shown. Clicks on a tab are intercepted
 * so that unsaved parameter edits get an apply-or-revert prompt before the tab changes.
 */
using System.Windows;
using System.Windows.Input;
using Morph.Controls;
using Views;

namespace Morph.PdfReporting
{
    /// <summary>
    /// This control allows us to edit the overview of the report.
    /// </summary>
    ///
    internal partial class ReportOverviewControl : NotesAndHelpAreaControl
    {
        #region Constructor

        public ReportOverviewControl()
        {
            InitializeComponent();
            // SelectedTabIndex is static, so this restores the tab last chosen in any instance.
            tabControl.SelectedIndex = SelectedTabIndex;
        }

        public static int SelectedTabIndex { get; set; }

        #endregion

        #region Private event handlers

        private void tabControl_SelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedTabIndex = tabControl.SelectedIndex;
        }
        #endregion

        #region Public methods

        public override void Refresh()
        {
            // Both the parameter list and the report-wide page setup come from the work area's
            // module.
            ctlParameters.Refresh(GetWorkArea().Module);
            ctlPageSetup.WorkArea = GetWorkArea();
            ctlPageSetup.PageSetup = GetWorkArea().Module.Report.PageSetup;
        }

        /// <summary>
        /// Gets whether or not the parameters control is currently
        /// showing.
        /// </summary>
        public bool IsParametersControlShown
        {
            get { return tabControl.SelectedItem == tbiParameters; }
        }

        public override bool HasLineAtBottom
        {
            get { return true; }
        }

        public override bool? AllowSelectionChange(bool showPropertiesOnRevert)
        {
            // Null means there are no pending parameter edits, so no dialog is shown.
            if (! IsParametersControlShown || ! ctlParameters.HasPropertyChanges)
            {
                return null;
            }

            return ApplyRevertDialog.ShowApplyRevertDialog(this, showPropertiesOnRevert);
        }

        public override bool Apply()
        {
            if (IsParametersControlShown)
            {
                var result = ctlParameters.Apply();
                // Only an explicit false counts as failure. A true or null result returns true;
                // for example, null gives !(false) = true.
                return ! (result == false && result.HasValue);
            }

            return true;
        }

        public override void Revert(bool showProperties = true)
        {
            if (IsParametersControlShown)
            {
                ctlParameters.Revert(showProperties);
            }
        }

        public override void SetInitialFocus()
        {
            tbiParameters.Focus();
        }

        #endregion

        #region Page setup event handlers

        private void tabItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Null (nothing pending) selects the tab and lets the click through. True selects it
            // and swallows the click. False keeps the current tab and swallows the click.
            var result = AllowSelectionChange(false);
            if (result != false)
            {
                tabControl.SelectedItem = (System.Windows.Controls.TabItem)sender;
            }
            if (result != null)
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
