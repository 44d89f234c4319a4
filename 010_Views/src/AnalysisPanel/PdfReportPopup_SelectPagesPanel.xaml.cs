/*
 * Lists the objects of one PDF report page in a scrollable two-column grid, where the user can
 * select, remove or add report areas. SetReportPage stores the page, and each Refresh rebuilds the
 * grid from scratch. Each object gets one row, sorted by name, with a select button and type icon
 * in column 0 and a delete button in column 1; an empty page gets a single alert row instead. In
 * both cases a final row holds a "New report area" button. The buttons act through GetReportModel
 * and GetReportPopup from the base class, and the delete handler calls Refresh to redraw the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

namespace AnalysisPanel
{
    internal sealed class ReportPageView : ChartPropertiesPageBase
    {
        /// <summary>
        /// Nothing is drawn until this is set; Refresh returns early while it is null.
        /// </summary>
        private ReportPage page;
        /// <summary>
        /// Built once in the constructor, then cleared and refilled on every Refresh.
        /// </summary>
        private readonly Grid grid;
        /// <summary>
        /// A new button replaces this one on every Refresh.
        /// </summary>
        private IconButton newCompositeAreaButton;

        public ReportPageView()
        {
            this.grid = new Grid
            {
                Margin = new Thickness(10, 10, 10, 0)
            };

            // The star column gives the remaining width to the name buttons, and the auto column
            // fits the delete icons.
            WpfUtil.AddGridColumns(this.grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            // Horizontal scrolling is disabled and vertical scrolling appears only when needed, so
            // a long list scrolls down while rows keep the panel's width.
            var scroll = ControlFactory.NewScrollViewer(this.grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);

            this.Content = scroll;
        }

        public ReportPage GetReportPage()
        {
            return this.page;
        }

        public void SetReportPage(ReportPage page)
        {
            this.page = page;
        }

        public override void Refresh()
        {
            if (this.GetReportPage() == null)
            {
                return;
            }

            // Both the children and the row definitions are cleared, so rows from an earlier
            // refresh don't pile up before new ones are appended.
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();

            if (this.GetReportPage().HasReportModelObjects)
            {
                foreach (var rmo in this.GetReportPage().ReportModelObjects.OrderBy(r => r.Name))
                {
                    // Refresh area name and "remove" button
                    WpfUtil.AddGridRow(this.grid);

                    // The report object is stored in the button's Tag; the click handler reads it
                    // back, and GetButtonsAndImageButtonsInGrid uses it to find these buttons.
                    var b = ControlFactory.NewButton(rmo.Name,
                        this.ParseModelObjectTypeName(rmo.ModelObjectTypeName),
                        null,
                        35,
                        24,
                        24,
                        new Thickness(5, 2, 5, 2),
                        new Thickness(3),
                        HorizontalAlignment.Stretch,
                        VerticalAlignment.Center,
                        null,
                        Orientation.Horizontal,
                        rmo,
                        delegate (object sender, RoutedEventArgs args)
                        {
                            var r = (ReportObject)((Button)sender).Tag;
                            // Clicking any other object selects it, while clicking the already
                            // selected object clears the selection through the popup.
                            if (this.GetReportModel().GetSelectedObject() != r)
                            {
                                this.GetReportModel().SelectObject(r);
                            }
                            else
                            {
                                this.GetReportPopup().ClearSelection();
                            }
                        });
                    b.ToolTip = rmo.Name;
                    WpfUtil.AddToGrid(b, this.grid, 0, columnSpan: 1);

                    var deleteButton = ControlFactory.NewImageButton(IconLibrary.LoadIcon("Resources/Icons/delete-icon.png"),
                        this.Localize("Delete report area"),
                        null,
                        null,
                        16,
                        16,
                        null,
                        null,
                        HorizontalAlignment.Center,
                        VerticalAlignment.Center,
                        null,
                        rmo,
                        delegate (object sender, RoutedEventArgs args)
                        {
                            var reportObject = (ReportObject)((Morph.Controls.ImageButton)sender).Tag;
                            // The object is removed and the grid redrawn at once; the add handler
                            // below does not call Refresh itself.
                            this.GetReportModel().RemoveObject(reportObject);
                            this.Refresh();
                        });

                    WpfUtil.AddToGrid(deleteButton, this.grid, 1, columnSpan: 1);
                }
            }
            else
            {
                // On an empty page, a single alert spanning both columns takes the place of the
                // object rows.
                WpfUtil.AddGridRow(this.grid);
                var text = this.Localize("This report page is empty.");
                var alert = ControlFactory.NewAlertMessage(text,
                    new Thickness(10, 5, 10, 5),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true,
                    false,
                    false,
                    null,
                    null);

                WpfUtil.AddToGrid(alert, this.grid, 0, columnSpan: 2);
            }

            // The add row always comes last, after either the object rows or the alert.
            WpfUtil.AddGridRow(this.grid);
            this.newCompositeAreaButton = ControlFactory.NewButton(
                this.Localize("New report area"),
                IconLibrary.LoadIcon(ResourceStrings.Get(-472224741)),
                null,
                null,
                16,
                16,
                new Thickness(0, 10, 5, 0),
                new Thickness(10, 3, 10, 3),
                HorizontalAlignment.Center,
                VerticalAlignment.Center,
                ResourceStrings.Get(-472249693),
                Orientation.Horizontal,
                null,
                delegate (object sender, RoutedEventArgs args)
                {
                    this.GetReportModel().AddNewObject(null);
                });
            this.newCompositeAreaButton.Variant = 3;
            WpfUtil.AddToGrid(this.newCompositeAreaButton, this.grid, 0, columnSpan: 2);
        }

        public override void SetInitialFocus()
        {
            // Focus waits for the Loaded event and then goes to the first child button tagged with
            // a report object, which is the name button of the first row. Nothing is focused when
            // the page is empty.
            this.Loaded += delegate (object sender, RoutedEventArgs args)
            {
                var buttons = this.GetButtonsAndImageButtonsInGrid();
                if (ListHelper.IsNonEmpty(buttons))
                {
                    buttons.First().Focus();
                }
            };
        }

        private List<Button> GetButtonsAndImageButtonsInGrid()
        {
            // The Tag filter excludes the "New report area" button, whose Tag is null.
            return this.grid.Children.OfType<Button>().Where(b => b.Tag is ReportObject).ToList();
        }

        /// <summary>
        /// The three known type names map to their icons; any other name, as well as null or empty,
        /// gives a null image.
        /// </summary>
        private ImageSource ParseModelObjectTypeName(string modelObjectTypeName)
        {
            if (!string.IsNullOrEmpty(modelObjectTypeName))
            {
                if (modelObjectTypeName == "SimpleTable")
                {
                    return IconLibrary.LoadIcon(ResourceStrings.Get(-472376040));
                }
                else if (modelObjectTypeName == "Chart")
                {
                    return IconLibrary.LoadIcon(ResourceStrings.Get(-472376058));
                }
                else if (modelObjectTypeName == "CompositeAttributes")
                {
                    return IconLibrary.LoadIcon(ResourceStrings.Get(-472376020));
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
    }
}
