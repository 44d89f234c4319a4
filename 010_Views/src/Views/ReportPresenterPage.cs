/*
 * Lists a report page's tables as rows in a scrollable grid, each row with a select button and a
 * delete button, and ends with a button that adds a new object. Refresh rebuilds the grid from the
 * page set through SetReportPage, and does nothing until a page is set. Clicking a table button
 * selects that table in the report editor, or asks the host to show details if it is already
 * selected. Deleting removes the object through the editor and then calls Refresh again.
 * SetInitialFocus waits until the control has loaded before focusing the first table button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// View constitutes a control containing a <see cref="ReportPage"/> view.
    /// </summary>
    internal sealed class ReportPresenterPage : PanelBase
    {
        #region Fields and constructor

        /// <summary>
        /// The page whose tables are listed; while it is null, Refresh returns at once.
        /// </summary>
        private ReportPage reportPage;
        /// <summary>
        /// Created once in the constructor; Refresh clears its children and rows but keeps the two
        /// columns.
        /// </summary>
        private readonly Grid grid;
        private ActionButton2 newObjectButton;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReportPresenterPage()
        {
            grid = new Grid
            {
                Margin = new Thickness(10d, 10d, 10d, 0d)
            };
            // Column 0 stretches to hold the table buttons, and column 1 sizes to fit the delete
            // icons.
            WpfUtil.AddGridColumns(grid,
                new GridLength(1d, GridUnitType.Star),
                GridLength.Auto);

            Content = ControlFactory.CreateScrollHost(grid,
                false,
                null,
                ScrollBarVisibility.Disabled,
                ScrollBarVisibility.Auto,
                null);
        }

        public ReportPage GetReportPage()
        {
            return reportPage;
        }

        public void SetReportPage(ReportPage b)
        {
            reportPage = b;
        }

        #endregion

        public override void Refresh()
        {
            // Returning before the clear means the grid keeps whatever it last showed when no page
            // is set.
            if (GetReportPage() is null)
            {
                return;
            }

            // Rows are cleared along with the children so each rebuild starts from an empty row
            // list instead of piling rows onto the previous layout.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();

            if (GetReportPage().HasReportTables)
            {
                // Sorting by DisplayName keeps the order the same on every refresh, so tables
                // named "Orders" and "Customers" show as Customers, then Orders.
                foreach (var table in GetReportPage().ReportTables.OrderBy(b => b.DisplayName))
                {
                    WpfUtil.AddGridRow(grid);

                    var tableButton = ControlFactory
                       .CreateActionButton(table.DisplayName,
                            ImageCache.Get(table.ObjectTypeName),
                            null,
                            35,
                            24d,
                            24d,
                            new Thickness(5d, 2d, 5d, 2d),
                            new Thickness(3d),
                            HorizontalAlignment.Stretch,
                            VerticalAlignment.Center,
                            null,
                            Orientation.Horizontal,
                            table,
                            (b, d) =>
                            {
                                // The table was passed as the button's Tag, so the click recovers
                                // it here; a first click selects it and a second click on the same
                                // table opens details.
                                var reportObject = (ReportObject) ((Button) b).Tag;
                                if (GetReportEditor().GetSelectedObject() != reportObject)
                                {
                                    GetReportEditor().SetSelectedObject(reportObject);
                                } else
                                {
                                    GetHost().ShowDetails();
                                }
                            });
                    tableButton.ToolTip = table.DisplayName;
                    WpfUtil.AddToGrid(tableButton, grid, 0, -1, 1, 1);

                    // The delete button sits in column 1 of the row that was just added and
                    // carries the same table in its Tag.
                    WpfUtil.AddToGrid(ControlFactory
                           .CreateImageButton(ImageLoader.Get("Delete_29713"),
                                Translate(ResourceStrings.Get(-1197514125)),
                                null,
                                null,
                                16d,
                                16d,
                                null,
                                null,
                                null,
                                true,
                                HorizontalAlignment.Center,
                                VerticalAlignment.Center,
                                null,
                                table,
                                (b, d) =>
                                {
                                    var reportObject = (ReportObject) ((Morph.Controls.ImageButton) b).Tag;
                                    GetReportEditor().DeleteObject(reportObject);
                                    // Rebuilding after the delete drops the removed table's row
                                    // and shows the empty-page message if it was the last one.
                                    Refresh();
                                }),
                        grid, 1, -1, 1, 1);
                }
            } else
            {
                // With no tables, a single row holds a message spanning both columns in place of
                // the table rows.
                WpfUtil.AddGridRow(grid);

                WpfUtil.AddToGrid(ControlFactory
                       .CreateTextBlock(Translate("No objects defeind in this page."),
                            new Thickness(10d, 5d, 10d, 5d),
                            HorizontalAlignment.Stretch,
                            VerticalAlignment.Center,
                            true,
                            false,
                            false,
                            null,
                            null),
                    grid, 0, -1, 2, 1);
            }

            // A new instance is built on each refresh and the field is replaced with it; its click
            // adds an object with a null argument.
            newObjectButton = ControlFactory.CreateActionButton(Translate("New object"),
                ImageLoader.Get("Plus_White_16x"),
                null,
                null,
                16d,
                16d,
                new Thickness(0d, 10d, 5d, 0d),
                new Thickness(10d, 3d, 10d, 3d),
                HorizontalAlignment.Center,
                VerticalAlignment.Center,
                ResourceStrings.Get(-1197651245),
                Orientation.Horizontal,
                null,
                (b, d) =>
                {
                    GetReportEditor().AddNewObject(null);
                });
            newObjectButton.ColumnSpan = 3;

            // Added after the table rows, so the new-object button always sits in the last row.
            WpfUtil.AddGridRow(grid);
            WpfUtil.AddToGrid(newObjectButton, grid, 0, -1, 2, 1);
        }

        public override void SetInitialFocus()
        {
            // Focusing waits for Loaded because the buttons are only focusable once the control is
            // in the visual tree.
            Loaded += (b, d) =>
            {
                var buttons = GetReportButtons();
                if (Morph.CSContracts.Util.CollectionChecks.HasItems(buttons))
                {
                    buttons.First().Focus();
                }
            };
        }

        private List<Button> GetReportButtons()
        {
            // Only buttons whose Tag is a ReportObject count; the new-object button has a null Tag
            // and is left out.
            return grid.Children.OfType<Button>().Where(b => b.Tag is ReportObject).ToList();
        }
    }
}
