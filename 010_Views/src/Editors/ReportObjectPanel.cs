/*
 * Lists a group's report objects, excluding model objects, as buttons sorted by display name,
 * followed by an "Add Item" button, inside a vertical scroll host. SetGroup must be called before
 * RebuildItems, which reads the group's objects. Clicking an object button selects it in the
 * report designer, or opens the inspector if it is already selected. The add button forwards to
 * the controller. FocusFirstButton picks the initial focus target once the view is loaded.
 */
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors {
    internal sealed class ReportObjectPanel : EditorViewBase {
        private StackPanel itemsPanel;
        private AddItemButton addButton;
        /// <summary>
        /// Stays null until SetGroup is called; RebuildItems and GetReportObjects dereference it.
        /// </summary>
        private Group group;

        public ReportObjectPanel() {
            // Horizontal scrolling is disabled so that stretched buttons fit the panel width;
            // vertical scrolling appears only when needed.
            this.itemsPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, new Thickness(10, 0, 10, 0), null);
            ScrollHost scrollHost = ControlFactory.CreateScrollHost(this.itemsPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            this.Content = scrollHost;
        }

        /// <summary>
        /// The group being edited.
        /// </summary>
        public Group GetGroup() {
            return this.group;
        }

        /// <summary>
        /// The group being edited.
        /// </summary>
        public void SetGroup(Group value) {
            this.group = value;
        }

        public override void RebuildItems() {
            // Every rebuild starts from an empty panel, so the object buttons and the add button
            // are all recreated.
            this.itemsPanel.Children.Clear();

            // GetReportObjects is evaluated twice here, for Any and then for the loop, and each
            // evaluation filters and sorts again.
            if (GetReportObjects().Any()) {
                // Actual children.
                foreach (ReportObject reportObject in GetReportObjects()) {
                    // Tag carries the report object; the click handler and GetReportObjectButtons
                    // both rely on it.
                    AddItemButton btn = new AddItemButton() {
                        Text = reportObject.DisplayName,
                        ToolTip = GetTooltip(reportObject),
                        Image = PageSetupMapper.GetIconFromType(reportObject.GetType()),
                        ImageWidth = 24, ImageHeight = 24,
                        Margin = new Thickness(5, 3, 5, 0), Padding = new Thickness(3),
                        Height = 35,
                        Tag = reportObject,
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };

                    btn.Click += this.OnReportObjectClick;
                    this.itemsPanel.Children.Add(btn);
                }
            } else {
                // Nothing on report.
                TextBlock labelText = ControlFactory.CreateTextBlock(GetEmptyMessage(), new Thickness(10, 10, 10, 5),
                    HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
                this.itemsPanel.Children.Add(labelText);
            }

            // Buttons
            addButton =
                        new AddItemButton() {
                            Text = "Add Item",
                            Image = AppContext.GetIcon("Plus"),
                            ImageWidth = 16,
                            ImageHeight = 16,
                            Margin = new Thickness(0, 10, 5, 0),
                            BorderWidth = 3,
                            Padding = new Thickness(10, 3, 10, 3),
                            Template = (ControlTemplate)FindResource("microsoft_button_small_ControlTemplate"),
                            HorizontalAlignment = HorizontalAlignment.Center
                        };
            // The addButton field is replaced on each rebuild, so focus logic targets the most
            // recently created add button.
            addButton.Click += this.OnAddClick;
            this.itemsPanel.Children.Add(addButton);
        }

        /// <summary>
        /// Focuses on the appropriate item when the view is loaded.
        /// </summary>
        public void FocusFirstButton() {
            // Each call adds another Loaded handler, and the handler runs on every Loaded event.
            this.Loaded += (e, v) => {
                List<Button> reportObjectsButtons = GetReportObjectButtons();
                if (ListHelper.HasItems(reportObjectsButtons)) {
                    // If Report Objects on report, focus on first Report Object
                    reportObjectsButtons.First().Focus();
                } else {
                    // Otherwise, focus on Add Button
                    this.addButton.Focus();
                }
            };
        }

        /// <summary>
        /// Returns all Buttons that have been added to the View, where each Button has a
        /// ReportObject represented for the Tag.
        /// </summary>
        private List<Button> GetReportObjectButtons() {
            // The add button is left out because its Tag is never set, so only object buttons are
            // returned.
            return this.itemsPanel.Children.OfType<Button>().Where(e => e.Tag is ReportObject).ToList();
        }

        private void OnReportObjectClick(object sender, RoutedEventArgs e) {
            ReportObject selected = (ReportObject)((Button)sender).Tag;

            // A second click on the object that is already selected opens the inspector instead of
            // selecting it again.
            if (GetReportView().GetDesigner().GetSelectedReportObject() == selected) {
                GetController().ShowInspector();
            } else {
                GetReportView().GetDesigner().SelectReportObject(selected);
            }
        }

        private void OnAddClick(object sender, RoutedEventArgs e) {
            RequestAddReportObject();
        }

        /// <summary>
        /// Returns the Report Objects of the Group, ordered by display name.
        /// </summary>
        private IEnumerable<ReportObject> GetReportObjects() {
            // Model objects are filtered out; the remaining objects are ordered by display name.
            return GetGroup().ReportObjects.Where(
                        e => (e is ReportModelObject) == false
                    ).OrderBy(e => e.DisplayName);
        }

        private void RequestAddReportObject() {
            GetController().RequestAddReportObject();
        }

        /// <summary>
        /// Gets the Tooltip for a Report Object.
        /// </summary>
        private string GetTooltip(ReportObject obj) {
            string tooltip = string.Empty;
            if (obj is ReportText) {
                // Long text is abbreviated to 500 characters so the tooltip stays small.
                tooltip = StringUtil.AbbreviateWithEllipsis(((ReportText)obj).Text, 500);
            } else if (obj is ReportTitle) {
                // Titles show their expression text, resolved against the project of the object's
                // group.
                tooltip = CollectionEvents.GetExpressionText(((ReportTitle)obj).Text, obj.Group.Project);
            } else {
                tooltip = obj.DisplayName;
            }
            return tooltip;
        }

        private string GetEmptyMessage() {
            return "This group does not have any report objects, yet.";
        }
    }
}
