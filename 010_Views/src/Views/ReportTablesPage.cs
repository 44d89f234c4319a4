/*
 * Lists a report page's tables as rows in a two-column grid, with a table button in the wide first
 * column and its delete button in the narrow second one. Nothing is drawn until Refresh runs, and
 * SetReportPage only stores the page, so callers set the page and then call Refresh. Refresh
 * clears and rebuilds every row each time, and deleting a table calls it again. Clicking a table
 * either selects it in the report tabs or, if it is already selected, shows it in the side bar.
 * Initial focus waits for Loaded, when the built buttons exist and can take focus.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Morph.Wpf.Common.Utils;

namespace Views {
    /// <summary>
    /// The page that lists the tables of a report page.
    /// </summary>
    internal sealed class ReportTablesPage : WorkAreaPanelBase
    {
        private Morph.CSContracts.PdfReporting.ReportPage reportPage;
        /// <summary>
        /// Cleared and refilled by each Refresh; the constructor fixes only its two columns and
        /// margin.
        /// </summary>
        readonly Grid grid;
        private IconLabel newTableButton;

        public ReportTablesPage()
        {
            var r = new Grid();
            r.Margin = new Thickness(10, 10, 10, 0);
            grid = r;

            WpfUtil.AddGridColumns(grid,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto);

            // Only vertical scrolling is allowed, so long lists scroll while the star column fits
            // the width.
            var t = ControlFactory.CreateContentScroller(grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            Content = t;
        }

        /// <summary>
        /// Gets the report page whose tables are shown.
        /// </summary>
        ///
        public Morph.CSContracts.PdfReporting.ReportPage GetReportPage()
        {
            // Null until SetReportPage is called, and Refresh does nothing while it is null.
            return reportPage;
        }

        /// <summary>
        /// Sets the report page whose tables are shown.
        /// </summary>
        ///
        public void SetReportPage(Morph.CSContracts.PdfReporting.ReportPage page)
        {
            reportPage = page;
        }

        /// <inheritdoc/>
        ///
        public override void Refresh()
        {
            // A null page returns before clearing, so whatever rows were last built stay on
            // screen.
            if (GetReportPage() is null) {
                return;
            } else {
                grid.Children.Clear();
                // Row definitions are cleared as well as children, or each rebuild would stack new
                // rows below the old empty ones.
                grid.RowDefinitions.Clear();
            }

            // Only add the buttons representing report tables.
            //
            if (GetReportPage().HasReportTables) {
                // Tables are sorted by display name, so row order does not follow the order stored
                // in the page.
                foreach (var t in GetReportPage().ReportTables.OrderBy(e => e.DisplayName)) {
                    WpfUtil.AddGridRow(grid);

                    var x = PageLayoutHelper.GetImageByName(t.ObjectTypeName);

                    // The table object goes into the button so the click handler can get it back
                    // from Tag without a lookup.
                    var n = ControlFactory.CreateImageTextButton(t.DisplayName, x, null, 35, 24, 24,
                        new Thickness(5, 2, 5, 2), new Thickness(3),
                        HorizontalAlignment.Stretch, VerticalAlignment.Center, null,
                        Orientation.Horizontal, t, OnReportTableClick);

                    n.ToolTip = t.DisplayName;
                    // The table button takes column 0 of the row just added.
                    WpfUtil.AddToGrid(n, grid, 0, -1, 1, 1);

                    var c = ControlFactory.CreateImageButton(
                        ResourceLoader.GetImage(ResourceStrings.ResolveString(548612714)),
                        LocalizeText(ResourceStrings.ResolveString(548526992)),
                        null, null, 16, 16, null, null, null, true,
                        HorizontalAlignment.Center, VerticalAlignment.Center, null,
                        t, OnDeleteClick);

                    // The delete button takes the narrow second column of the same row.
                    WpfUtil.AddToGrid(c, grid, 1, -1, 1, 1);
                }
            } else {
                WpfUtil.AddGridRow(grid);

                var r0 = ControlFactory.CreateTextBlock(LocalizeText(ResourceStrings.ResolveString(548527038)),
                    new Thickness(10, 5, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center,
                    true, false, false, null, null);

                // With no tables, one message row spans both columns instead of the button rows.
                WpfUtil.AddToGrid(r0, grid, 0, -1, 2, 1);
            }

            // Add the "add new report table" button.
            //
            newTableButton = ControlFactory.CreateImageTextButton(
                LocalizeText(ResourceStrings.ResolveString(548533357)),
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548665971)),
                null, null, 16, 16,
                new Thickness(0, 10, 5, 0), new Thickness(10, 3, 10, 3),
                HorizontalAlignment.Left, VerticalAlignment.Center,
                ResourceStrings.ResolveString(548643164),
                Orientation.Horizontal, null, OnNewTableClick);

            newTableButton.TextMargin = 3;

            // The add button gets its own final row, after either the table rows or the empty
            // message, and spans both columns.
            WpfUtil.AddGridRow(grid);
            WpfUtil.AddToGrid(newTableButton, grid, 0, -1, 2, 1);
        }

        /// <inheritdoc/>
        ///
        public override void SetInitialFocus()
        {
            Loaded += OnLoaded;
        }

        List<Button> GetReportObjectButtons()
        {
            // Only buttons tagged with a report object match, which leaves out the add button,
            // whose tag argument is null.
            return (from e in grid.Children.OfType<Button>()
                    where (e.Tag is Morph.CSContracts.PdfReporting.ReportObject)
                    select e).ToList();
        }

        private void OnReportTableClick(object sender, RoutedEventArgs e)
        {
            var t = (Morph.CSContracts.PdfReporting.ReportObject)((FrameworkElement)sender).Tag;

            // The first click on a table selects it; a click on the table that is already selected
            // opens it in the side bar.
            if ((GetReportTabs().GetSelectedObject() != t))
            {
                GetReportTabs().SetSelectedObject(t);
            }
            else
            {
                GetSideBar().ShowReportObject();
            }
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            var t = (Morph.CSContracts.PdfReporting.ReportObject)((FrameworkElement)sender).Tag;

            GetReportTabs().DeleteObject(t);
            // Rebuilds the rows so the deleted table's row disappears at once.
            Refresh();
        }

        private void OnNewTableClick(object sender, RoutedEventArgs e)
        {
            GetReportTabs().AddTableAt(null);
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            var t = GetReportObjectButtons();

            // Default the focus to the first report table.
            //
            if (t.Any()) {
                // Grid children keep the order they were added in, so the first match comes from
                // the first row, which is the alphabetically first table.
                t.First().Focus();
            }
        }
    }
}
