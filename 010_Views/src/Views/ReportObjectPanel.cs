/*
 * Side panel listing the objects of a report page, tables excluded, as buttons sorted by display
 * name, followed by an Add button. Refresh rebuilds the whole list from the page given to
 * SetReportPage, and each button's Tag holds its object. Clicking an object selects it in the
 * report tabs, or toggles the sidebar when it is already selected; Add opens the sidebar.
 * SetInitialFocus defers focus to Loaded, where the first object button or else the Add button
 * gets it.
 */
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed class ReportObjectPanel : WorkAreaPanelBase
    {
        #region Fields

        private ReportPage _reportPage;
        /// <summary>
        /// Emptied and refilled on every Refresh; it sits inside a vertically scrolling host.
        /// </summary>
        private readonly StackPanel _trayStackPanel;
        /// <summary>
        /// Recreated on every Refresh; Page_Loaded focuses it when there are no object buttons.
        /// </summary>
        private IconLabel _addButton;

        #endregion Fields

        #region Constructors

        public ReportObjectPanel()
        {
            _trayStackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(10, 0, 10, 0), null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

            // Horizontal scrolling is disabled and vertical scrolling is automatic, so long lists
            // scroll down rather than sideways.
            var grid = ControlFactory.CreateContentScroller(_trayStackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);

            Content = grid;
        }

        #endregion Constructors

        #region Methods

        public ReportPage GetReportPage()
        {
            return _reportPage;
        }
        public void SetReportPage(ReportPage reportPage)
        {
            _reportPage = reportPage;
        }

        /// <summary>
        /// With no page or no visible objects, a single empty-state text replaces the buttons. The
        /// Add button is always added last.
        /// </summary>
        public override void Refresh()
        {
            _trayStackPanel.Children.Clear();

            var reportObjects = GetVisibleReportObjects();
            if (!CollectionUtil.IsEnumerableNullOrEmpty(reportObjects))
            {
                foreach (var reportObject in reportObjects)
                {
                    // The icon is looked up by the object's runtime type name. The object itself
                    // goes into Tag, where the click handler and GetButtonTrays read it back.
                    var button = ControlFactory.CreateImageTextButton(reportObject.DisplayName, PageLayoutHelper.GetImageByName(reportObject.GetType().Name),
                        null, 35, 24, 24, new Thickness(5, 2, 5, 2), new Thickness(3), HorizontalAlignment.Stretch, VerticalAlignment.Center,
                        null, Orientation.Horizontal, reportObject, ReportObjectButton_Click);
                    button.ToolTip = GetToolTip(reportObject);
                    _trayStackPanel.Children.Add(button);
                }
            }
            else
            {
                var textBlock = ControlFactory.CreateTextBlock(GetEmptyText(), new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center,
                    true, false, false, null, null);
                _trayStackPanel.Children.Add(textBlock);
            }

            // Make "Add" button
            _addButton = ControlFactory.CreateImageTextButton(LocalizeText("Dashboard.Add"), ImageLoader.GetImage("Images/add-light.png"),
                null, null, 16, 16, new Thickness(0, 10, 5, 0), new Thickness(10, 3, 10, 3), HorizontalAlignment.Center, VerticalAlignment.Center,
                StringTable.ResolveString(548643164), Orientation.Horizontal, null, _addButton_Clicked);
            _addButton.TextMargin = 3;
            _trayStackPanel.Children.Add(_addButton);
        }

        /// <summary>
        /// Focus is set only once the panel has loaded; each call adds another Loaded handler.
        /// </summary>
        public override void SetInitialFocus()
        {
            Loaded += Page_Loaded;
        }

        private List<Button> GetButtonTrays()
        {
            // Filtering on Tag leaves out the Add button, whose tag is null.
            return _trayStackPanel.Children.OfType<Button>().Where(b => b.Tag is ReportObject).ToList();
        }

        private void ReportObjectButton_Click(object sender, RoutedEventArgs e)
        {
            var reportObject = (ReportObject)((Button)sender).Tag;
            // Clicking the object that is already selected (same reference) toggles the sidebar
            // instead of selecting it again.
            if (ReferenceEquals(GetReportTabs().GetSelectedObject(), reportObject))
            {
                GetSideBar().SetSidebarOpen(!GetSideBar().IsSidebarOpen());
                return;
            }

            GetReportTabs().SetSelectedObject(reportObject);
        }

        private void _addButton_Clicked(object sender, RoutedEventArgs e)
        {
            ShowSideBar();
        }

        private IEnumerable<ReportObject> GetVisibleReportObjects()
        {
            var page = GetReportPage();
            // A missing page yields null, which Refresh treats like an empty list.
            if (page == null) return null;

            // Tables are left out; the lazy query runs again each time Refresh enumerates it.
            return page.ReportObjects.Where(o => !(o is ReportTable)).OrderBy(o => o.DisplayName);
        }

        private void ShowSideBar()
        {
            GetSideBar().SetSidebarOpen(true);
        }

        /// <summary>
        /// A text object shows its text cut to 500 characters with an ellipsis. A title shows its
        /// text evaluated as an expression against the object's project. Anything else shows its
        /// display name.
        /// </summary>
        private string GetToolTip(ReportObject reportObject)
        {
            string toolTip;
            if (reportObject is ReportText text)
            {
                toolTip = StringUtil.AbbreviateWithEllipsis(text.Text, 500);
            }
            else if (reportObject is ReportTitle title)
            {
                toolTip = WindowHelper.EvaluateExpression(title.Text, reportObject.Project);
            }
            else
            {
                toolTip = reportObject.DisplayName;
            }
            return toolTip;
        }

        private string GetEmptyText()
        {
            return LocalizeText(StringTable.ResolveString(548533279));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var buttons = GetButtonTrays();
            if (buttons.Count > 0)
            {
                buttons.First().Focus();
                return;
            }

            // Reached only when no object buttons exist.
            _addButton.Focus();
        }
        #endregion Methods
    }
}
