using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls.WorkArea;

namespace Editors
{
    /// <summary>
    /// Displays a report element.
    /// </summary>
    internal sealed partial class ReportPageView : EditorPanelBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ReportPageView()
        {
            InitializeComponent();
            // Height is recomputed both on load and on every resize, because the space left for
            // the report depends on the laid-out heights of the header, the title grid and the
            // footer.
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }
        /// <summary>
        /// Invoked when the window is loaded.
        /// </summary>
        /// <param name="d">Window.</param>
        /// <param name="e">Event args.</param>
        private void OnLoaded(object d, RoutedEventArgs e)
        {
            UpdateContentHeight();
        }

        /// <summary>
        /// Invoked when the size of the panel changes.
        /// </summary>
        /// <param name="d">Unused.</param>
        /// <param name="e">Event args.</param>
        private void OnSizeChanged(object d, SizeChangedEventArgs e)
        {
            UpdateContentHeight();
        }
        /// <summary>
        /// Gets the report element.
        /// </summary>
        /// <returns>Report element.</returns>
        public ReportElement GetReport()
        {
            // The cast throws if Content was set to something other than a ReportElement from
            // elsewhere.
            return (ReportElement)reportContent.Content;
        }

        /// <summary>
        /// Sets the report element.
        /// </summary>
        /// <param name="value">Report element.</param>
        public void SetReport(ReportElement value)
        {
            // Null is ignored, so the earlier element and its title stay on screen.
            if (value == null)
            {
                return;
            }
            reportContent.Content = value;
            pageIcon.Source = value.Image;
            titleText.Text = value.Title;
            helpText.Text = value.MiniHelp;
            // The element is linked to this view before hel is called, so any work it does then
            // can already reach the view.
            value.heg(this);
            value.hel();

            UpdateContentHeight();
        }

        /// <summary>
        /// Updates the height of the element's content.
        /// </summary>
        public void UpdateContentHeight()
        {
            // Nothing is done before the first layout, when ActualHeight is 0.
            if (ActualHeight > 0 && GetReport() != null)
            {
                // This is the space left after the fixed parts. For example, 400 minus (60 + 30 +
                // 30) leaves 280; the content then gets min(desired height + 10, 280), and never
                // less than 0.
                var height = ActualHeight -
                             (contentGrid.ActualHeightWithMargins() + headerLabel.ActualHeightWithMargins() +
                              footerLabel.ActualHeightWithMargins());

                // UpdateLayout forces a measure so that DesiredSize is current for the content
                // just set.
                GetReport().UpdateLayout();
                var height2 = GetReport().DesiredSize.Height + 10;
                if (height < 0)
                {
                    height = 0;
                }
                if (height2 > height)
                {
                    height2 = height;
                }
                reportContent.Height = height2;
            }
        }

        /// <summary>
        /// Invoked when Add is clicked.
        /// </summary>
        /// <param name="d">Window</param>
        /// <param name="e">Event args.</param>
        private void OnAddClick(object d, RoutedEventArgs e)
        {
            AddToReport();
        }

        /// <summary>
        /// Invoked when Cancel is clicked.
        /// </summary>
        /// <param name="d">Window</param>
        /// <param name="e">Event args.</param>
        private void OnCancelClick(object d, RoutedEventArgs e)
        {
            GetReportTabs().jlk();
        }

        /// <summary>
        /// Refreshes the panel.
        /// </summary>
        public override void Refresh()
        {
            if (GetReport() != null)
            {
                GetReport().hel();
                UpdateContentHeight();
            }
        }

        /// <summary>
        /// Adds the element to the report.
        /// </summary>
        private void AddToReport()
        {
            // The add goes ahead when adcm returns true or null; only an explicit false stops it.
            if (GetReport() != null && GetSideBar().adcm(false) != false)
            {
                GetSideBar().adbw(null);
                GetSideBar().adch(GetReport().ReportObject.Page);
            }
        }
    }
}
