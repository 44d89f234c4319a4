/*
 * Shows the report objects of one tab as a scrolling column of buttons, followed by a button that
 * inserts a PDF document. SetTab must supply the tab before RefreshButtons runs. RefreshButtons
 * rebuilds the whole grid each time, including a new PDF button. Once the control is loaded,
 * HookLoaded moves focus to the first report-object button, or to the PDF button when there are
 * none. Clicking an object button switches the workspace to that object, or closes the panel if
 * that object is already active.
 */
namespace Views {
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Reporting;
    using Morph.CSContracts.Util;

    internal sealed class ReportObjectTab : EditorBase {
        private Grid stack;
        private ActionButton pdfAppend;
        private Tab item;

        public ReportObjectTab() {
            var panel = new DockPanel { LastChildFill = true, Focusable = false };
            this.Content = panel;

            // The grid has one star-width column; rows are added on each refresh in
            // RefreshButtons.
            this.stack = new Grid { Margin = new Thickness(10, 10, 10, 0) };
            this.stack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var scroll = new ScrollContainer {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                CanContentScroll = true,
                Focusable = false,
                Content = this.stack
            };
            panel.Children.Add(scroll);
        }

        public Tab GetTab() {
            return this.item;
        }

        public void SetTab(Tab value) {
            this.item = value;
        }

        public override void RefreshButtons() {
            // Clearing children and rows first lets repeated calls rebuild the list from scratch
            // instead of appending to it.
            this.stack.Children.Clear();
            this.stack.RowDefinitions.Clear();

            if (this.GetReportObjects().Any()) {
                foreach (var ro in this.GetReportObjects()) {
                    // Each object gets its own auto-height row, and its button goes into the row
                    // just added (Count - 1).
                    this.stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // The report object is kept in Tag, so the click handler and GetButtonChildren
                    // can get it back from the button.
                    var b = new ActionButton {
                        Text = ro.DisplayName,
                        ToolTip = this.GetToolTip(ro),
                        Image = TypeIcons.GetIcon(ro.GetType()),
                        ImageWidth = 24,
                        ImageHeight = 24,
                        Margin = new Thickness(5, 3, 5, 0),
                        Padding = new Thickness(3),
                        Height = 35,
                        Tag = ro,
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };

                    b.Click += this.OnObjectsButtonsClick;

                    WpfUtil.AddToGrid(b, this.stack, 1, this.stack.RowDefinitions.Count - 1);
                }
            }
            else {
                // With no objects, a single row of wrapped text describes the empty document
                // instead.
                this.stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                WpfUtil.AddToGrid(
                    new TextBlock {
                        Margin = new Thickness(10, 10, 10, 5),
                        Text = this.GetEmptyDocumentText(),
                        TextWrapping = TextWrapping.Wrap
                    },
                    this.stack, 0, this.stack.RowDefinitions.Count - 1, 1);
            }

            // One more row is always added at the end for the PDF button, whether or not there are
            // objects; with three objects the PDF button lands in row 3.
            this.stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Add PdfDocument button.
            this.pdfAppend = new ActionButton {
                Text = Strings.PdfDocument,
                Image = AppContext.GetImage(StringTable.Get(-891080294)),
                ImageWidth = 16,
                ImageHeight = 16,
                Margin = new Thickness(0, 10, 5, 0),
                ClickCode = 3,
                Padding = new Thickness(10, 3, 10, 3),
                Template = (ControlTemplate)this.FindResource(StringTable.Get(-891080596)),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            // The handler is attached to the newly created button, and the field now points at the
            // PDF button that is currently in the grid.
            this.pdfAppend.Click += this.OnInsertPdfButtonClick;

            WpfUtil.AddToGrid(this.pdfAppend, this.stack, 0, this.stack.RowDefinitions.Count - 1, 1);
        }

        public void HookLoaded() {
            this.Loaded += (s, e) => {
                var children = this.GetButtonChildren();
                if (CollectionChecks.HasItems(children)) {
                    children.First().Focus();
                }
                else {
                    this.pdfAppend.Focus();
                }
            };
        }

        /// <summary>
        /// Only buttons whose Tag is a ReportObject count, which leaves out the PDF button because
        /// its Tag is never set.
        /// </summary>
        private List<Button> GetButtonChildren() => this.stack.Children.OfType<Button>().Where(e => e.Tag is ReportObject).ToList();

        private void OnObjectsButtonsClick(object sender, RoutedEventArgs e) {
            var reportObject = (ReportObject)((Button)sender).Tag;
            // Clicking the object that is already active closes the panel; any other object
            // becomes the active viewer.
            if (ReferenceEquals(this.GetDataController().GetWorkspaceDialog().GetActiveDataObject(), reportObject))
                this.GetDialogManager().ClosePanel();
            else
                this.GetDataController().GetWorkspaceDialog().SetActiveDataObjectViewer(reportObject);
        }

        private void OnInsertPdfButtonClick(object sender, RoutedEventArgs e) {
            this.OpenPdfInsert();
        }

        private IEnumerable<ReportObject> GetReportObjects() {
            // Model objects are excluded and the rest are sorted by display name. The query is
            // lazy, so RefreshButtons evaluates it once for Any and again for the loop.
            return this.GetTab().ReportObjects.Where(x => x is ReportModelObject == false).OrderBy(e => e.DisplayName);
        }

        private void OpenPdfInsert() {
            this.GetDialogManager().InsertPdfDocument();
        }

        private string GetToolTip(ReportObject ro) {
            var ret = string.Empty;
            // Report text is cut to 500 characters with an ellipsis, titles use a formatted
            // summary within the tab's project, and everything else falls back to the display
            // name.
            if (ro is ReportText rt)
                ret = StringUtil.AbbreviateWithEllipsis(rt.Text, 500);
            else if (ro is ReportTitle rtt)
                ret = CellFormatter.GetSummaryText(rtt.Text, ro.Tab.Project);
            else
                ret = ro.DisplayName;
            return ret;
        }

        private string GetEmptyDocumentText() {
            return Strings.EmptyDocument;
        }
    }
}
