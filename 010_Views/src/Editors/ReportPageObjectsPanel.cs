using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// The pop-up listing the objects of a report page
    /// </summary>
    internal sealed class ReportPageObjectsPanel : DetailControl
    {
        private ReportPage currentPage;
        /// <summary>
        /// The stack panel (a main component of this pop-up)
        /// </summary>
        StackPanel stackPanel = null;

        // The Back button of this pop-up
        private ActionButton backButton;

        /// <summary>
        /// The pop-up listing the objects of a report page
        /// </summary>
        public ReportPageObjectsPanel()
        {
            this.stackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(10, 0, 10, 0), null);

            // Wrap the stack panel in a scroll view
            ActionScroller scroller = ControlFactory.CreateScroller(this.stackPanel, false, null,
                ScrollBarVisibility.Disabled,   // Horizontal
                ScrollBarVisibility.Auto);  // Vertical
            this.Content = scroller;
        }

        /// <summary>
        /// Represents this pop-up's report page
        /// </summary>
        /// <value>this pop-up's report page (or <c>null</c> if yet to be set)</value>
        public ReportPage GetCurrentPage()
        {
            return this.currentPage;
        }

        /// <summary>
        /// Represents this pop-up's report page
        /// </summary>
        /// <param name="value">the pop-up's report page</param>
        public void SetCurrentPage(ReportPage value)
        {
            this.currentPage = value;
        }

        /// <summary>
        /// Refreshes this pop-up
        /// </summary>
        public override void Refresh()
        {
            // Every refresh rebuilds the whole list, including the back button, so the backButton
            // field always points at the newest instance.
            this.stackPanel.Children.Clear();

            // When there is no page, or it has no objects once model objects are filtered out,
            // only the empty text is shown; the back button is still added below.
            if (GetCurrentPage() != null && !CollectionUtil.IsEnumerableNullOrEmpty(GetReportObjects()))
            {
                foreach (var report_obj in GetReportObjects())
                {
                    ImageSource source = PageSizing.GetTypeIcon(report_obj.GetType());
                    double? width = 35;
                    Thickness? margin = new Thickness(5, 2, 5, 2);
                    Thickness? imagePadding = new Thickness(3);

                    var button = ControlFactory.CreateButton(
                        report_obj.DisplayName,
                        source,
                        null,
                        width,
                        24,
                        24,
                        margin,
                        imagePadding,
                        HorizontalAlignment.Stretch,
                        VerticalAlignment.Center,
                        null,
                        Orientation.Horizontal,
                        report_obj,
                        (e, s) =>
                        {
                            // The clicked object is read back from the button's Tag, which is set
                            // to report_obj when the button is built, so each handler stays bound
                            // to its own object.
                            ReportObject reportObject = (ReportObject)((Button)e).Tag;

                            // This element is toggled
                            if (this.GetSelection().GetSelectedObject() == reportObject)
                            {
                                this.GetNavigator().ClearSelection();
                            }
                            else
                            {
                                this.GetSelection().SetSelectedObject(reportObject);
                            }

                            return;
                        });
                    button.ToolTip = GetToolTipText(report_obj);
                    this.stackPanel.Children.Add(button);
                }
            }
            else
            {
                var textBlock = ControlFactory.CreateTextBlock(
                    this.GetEmptyText(),
                    new Thickness(10, 10, 10, 5),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true, false, false, null);
                this.stackPanel.Children.Add(textBlock);
            }

            // Finally, our back button
            string tag = StringTable.Get(1647251031);
            this.backButton = ControlFactory.CreateButton(
                this.GetText("StaticText_Back"), IconLibrary.GetImage(StringTable.Get(1647254454)), null, null, 16, 16,
                new Thickness(0, 10, 5, 0), new Thickness(10, 3, 10, 3),
                HorizontalAlignment.Center, VerticalAlignment.Center, tag, Orientation.Horizontal, null,
                (e, s) =>
                {
                    this.OnBackClick(e, s);
                });
            // This sets the back button's kind so it is told apart from the object buttons.
            backButton.ButtonKind = 3;
            this.stackPanel.Children.Add(this.backButton);
        }

        /// <summary>
        /// Set up stuff whenever this pop-up window <c>Loads</c>
        /// Namely, set the keyboard focus to the 1st button in the window
        /// </summary>
        public void SubscribeLoaded()
        {
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        /// <summary>
        /// Retrieves the buttons in the stack panel that stand for report objects
        /// </summary>
        /// <returns>the list of report object buttons present in the stack panel</returns>
        private List<Button> GetObjectButtons()
        {
            // Only buttons tagged with a report object count; the back button has a null Tag and
            // is never included.
            return this.stackPanel.Children.OfType<Button>().Where(e => e.Tag is ReportObject).ToList();
        }

        /// <summary>
        /// Handler for when the Back button is clicked
        /// </summary>
        /// <param name="e">the Back button that was clicked</param>
        /// <param name="s">its arguments</param>
        private void OnBackClick(object e, RoutedEventArgs s)
        {
            this.GoBack();
        }

        /// <summary>
        /// Report objects that we summarize in this window
        /// </summary>
        /// <value>a collection of report objects that we summarize in this window (or <c>null</c>
        /// if the report page is <c>null</c>)</value>
        private IEnumerable<ReportObject> GetReportObjects()
        {
            if (this.GetCurrentPage() != null)
            {
                // Model objects are excluded and the rest are sorted by display name, so the
                // button order follows the names and not the page's own order. This query is
                // deferred and runs again on each call, so Refresh evaluates it twice.
                return this.GetCurrentPage().ReportObjects.Where(e => !(e is ReportModelObject)).OrderBy(e => e.DisplayName);
            }
            return null;
        }

        /// <summary>
        /// Goes back
        /// </summary>
        private void GoBack()
        {
            this.GetNavigator().NavigateBack();
        }

        /// <summary>
        /// The string to display for a report object
        /// </summary>
        /// <param name="obj">the report object whose string to display</param>
        /// <returns>the string to display for the report object</returns>
        private string GetToolTipText(ReportObject obj)
        {
            string s = String.Empty;

            ReportText text = obj as ReportText;
            if (text != null)
            {
                // Body text is cut to 500 characters so a long text cannot produce a huge tooltip.
                s = StringUtil.AbbreviateWithEllipsis(text.Text, 500);
            }
            else
            {
                ReportTitle title = obj as ReportTitle;
                if (title != null)
                {
                    // Title text is expanded against the object's project before it is shown.
                    s = ColumnValues.ExpandText(title.Text, obj.Project);
                }
                else
                {
                    s = obj.DisplayName;
                }
            }

            return s;
        }

        /// <summary>
        /// The text to show when there are no report objects
        /// </summary>
        /// <value>the text to show when there are no report objects</value>
        private string GetEmptyText()
        {
            return GetText("StaticText_ErrorDetailsTitle");
        }

        /// <summary>
        /// Set the keyboard focus to the 1st button in the window when it loads
        /// </summary>
        private void OnLoaded(object e, RoutedEventArgs s)
        {
            // This runs only after SubscribeLoaded was called, and it relies on Refresh having
            // built the buttons already; otherwise backButton may still be null.
            var buttons = this.GetObjectButtons();
            // Focus goes to the first object button in display-name order, or falls back to the
            // back button when the page has none.
            if (CollectionChecks.HasItems(buttons))
            {
                buttons.First().Focus();
            }
            else
            {
                this.backButton.Focus();
            }
        }
    }
}
