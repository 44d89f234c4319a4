/*
 * Page-level panel for one ReportPage, with tabs for its tables, layout objects and page setup.
 * The selected tab is kept in a static property, shared by every instance of this class. Refresh
 * pushes the page's name, the page itself and the work area into the child controls. A button
 * returns to the report overview through the side bar. Public members let callers select the
 * tables tab or ask which tab is shown.
 */
using System.Windows;
using Morph.CSContracts.PdfReporting;
using Views;

namespace Morph.PdfReporting
{
    /// <summary>
    /// This control allows us to edit a ReportPage.
    /// </summary>
    ///
    internal partial class ReportPageOverviewControl : NotesAndHelpAreaControl
    {
        #region Fields

        /// <summary>
        /// The page this panel edits; Refresh hands it to each child control.
        /// </summary>
        private readonly ReportPage _page;

        #endregion

        #region Constructor

        public ReportPageOverviewControl(ReportPage page)
        {
            InitializeComponent();
            tabControl.SelectedIndex = SelectedTabIndex;
            _page = page;
        }

        /// <summary>
        /// This static is separate from ReportOverviewControl's, so each panel type remembers its
        /// own tab.
        /// </summary>
        public static int SelectedTabIndex { get; set; }

        private void tabControl_SelectionChanged(
            object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedTabIndex = tabControl.SelectedIndex;
        }
        #endregion

        #region Event handlers


        private void btnReportOverview_Click(object sender, RoutedEventArgs e)
        {
            // Switching panels is left to the side bar.
            GetSideBar().ShowReportOverview();
        }
        #endregion

        #region Public methods

        public override void Refresh()
        {
            tbPageName.Text = _page.Name;
            // Each child list is given the page and work area before its Refresh call, so the
            // refresh reads the current pair.
            ctlTables.SetReportPage(_page);
            ctlTables.SetWorkArea(GetWorkArea());
            ctlTables.Refresh();

            ctlLayoutObjects.SetReportPage(_page);
            ctlLayoutObjects.SetWorkArea(GetWorkArea());
            ctlLayoutObjects.Refresh();

            ctlPageSetup.WorkArea = GetWorkArea();
            // Uses the page's own page setup rather than the report-wide one that
            // ReportOverviewControl shows.
            ctlPageSetup.PageSetup = _page.PageSetup;
        }

        /// <summary>
        /// Shows the tables control.
        /// </summary>
        public void ShowReportTables()
        {
            tabControl.SelectedItem = tbiReportTables;
        }

        /// <summary>
        /// Gets whether or not the tables control is visible.
        /// </summary>
        public bool IsReportTablesControlShown
        {
            get { return tabControl.SelectedItem == tbiReportTables; }
        }

        /// <summary>
        /// Gets whether or not the layout objects control is visible.
        /// </summary>
        public bool IsLayoutObjectsControlShown
        {
            get { return tabControl.SelectedItem == tbiLayoutObjects; }
        }

        public bool IsPageSetupControlShown
        {
            get { return tabControl.SelectedItem == tbiPageSetup; }
        }

        public override bool HasLineAtBottom
        {
            get { return true; }
        }
        #endregion
    }
}
