/*
 * Lists a group's model objects as buttons in a scrollable two-column grid. Clicking a button
 * selects the matching object in the work area. BuildGroupRows rebuilds the grid from a Group and
 * can be called again. SetWorkArea must be called before any button is clicked, because
 * Button_Click dereferences the stored work area. HookLoadedHandler moves focus to the first table
 * button once the control loads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Workflow.WorkArea;

namespace AnalysisPanel
{
    internal sealed class GroupView : UserControl
    {
        /// <summary>
        /// Column 0 (Auto) holds result-table icons. Column 1 (star) holds the object buttons and
        /// their notes.
        /// </summary>
        private readonly Grid grid;

        private WorkAreaControl workAreaControl;

        public GroupView()
        {
            var dockPanel = ControlFactory.CreateDockPanel(true, null, null);
            this.Content = dockPanel;
            // The grid is not placed in the dock panel directly; it is wrapped in a scroll viewer
            // with horizontal scrolling disabled and vertical scrolling automatic.
            this.grid = new Grid() { Margin = new Thickness(10, 10, 10, 0) };
            grid.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star));

            var scrollViewer = grid.CreateScrollViewer(
                true, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            dockPanel.Children.Add(scrollViewer);
        }

        public WorkAreaControl GetWorkArea()
        {
            return this.workAreaControl;
        }

        public void SetWorkArea(WorkAreaControl value)
        {
            this.workAreaControl = value;
        }

        public void BuildGroupRows(Group group)
        {
            // Both children and row definitions are cleared, so repeated calls do not stack rows
            // from earlier groups.
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();

            if (!CollectionUtil.IsListNullOrEmpty(group.ModelObjects))
            {
                // Objects are listed in Name order. This also fixes the order of the buttons in
                // grid.Children, which GetDataButtons relies on.
                foreach (var modelObject in group.ModelObjects.OrderBy(m => m.Name))
                {
                    // Each object starts a new row. RowDefinitions.Count - 1 is the index of that
                    // newly added row.
                    this.grid.AddGridRow();

                    // Only tables that the module reports as result tables get the 16x16 icon in
                    // column 0.
                    if (modelObject is Table table && group.Module.IsResultTable(table))
                    {
                        var img = ControlFactory.CreateImage(
                            IconLibrary.GetImageSource("ResultTable.png"),
                            16 /*buttonWidthHeight*/,
                            16 /*buttonWidthHeight*/,
                            new Thickness(0, 2, 5, 0),
                            HorizontalAlignment.Center,
                            VerticalAlignment.Center,
                            "This is a result table.");
                        WpfUtil.AddToGrid(
                            img,
                            this.grid,
                            0,
                            this.grid.RowDefinitions.Count - 1,
                            1,
                            1);
                    }

                    // The model object is passed in as the button's tag. Button_Click casts it
                    // back, and GetDataButtons filters on it.
                    var button = ControlFactory.CreateButton(
                        modelObject.Name,
                        modelObject.SourceAction.GetIconSource(),
                        null,
                        39,
                        24,
                        24,
                        new Thickness(0, 3, 0, 0),
                        new Thickness(5),
                        HorizontalAlignment.Left,
                        VerticalAlignment.Center,
                        null,
                        Orientation.Horizontal,
                        modelObject,
                        this.Button_Click);
                    button.ToolTip = modelObject.Name;

                    WpfUtil.AddToGrid(
                        button,
                        this.grid,
                        1,
                        this.grid.RowDefinitions.Count - 1,
                        1,
                        1);

                    // A note gets its own Auto-height row below the button, in column 1, indented
                    // 39 to the left. So one object can take two rows.
                    if (!string.IsNullOrEmpty(modelObject.Note))
                    {
                        this.grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                        WpfUtil.AddToGrid(
                            new ModelObjectNoteUserControl()
                            {
                                Note = modelObject.Note,
                                Margin = new Thickness(39, 3, 0, 0),
                            },
                            this.grid,
                            1,
                            this.grid.RowDefinitions.Count - 1,
                            1,
                            1);
                    }
                }
            }
            else
            {
                // When ModelObjects is null or empty, a single row holds a message label that
                // spans both columns.
                this.grid.AddGridRow();
                string message = Localizer.Localize("All site output is deactivated.");
                var label = ControlFactory.CreateLabel(
                    message,
                    new Thickness(10, 10, 10, 5),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true,
                    false,
                    false,
                    null,
                    null);
                WpfUtil.AddToGrid(
                    label,
                    this.grid,
                    0,
                    this.grid.RowDefinitions.Count - 1,
                    2,
                    1);
            }
        }

        /// <summary>
        /// Return the buttons that have <see cref="Table"/>'s as tags.
        /// </summary>
        /// <returns>The buttons with <see cref="Table"/>'s as tags.</returns>
        private List<Button> GetDataButtons() => this.grid.Children.OfType<Button>().Where(b => b.Tag is Table).ToList();

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The first click selects the object. A repeat click on an object that is already
            // selected shows the object info when a chart control is selected, and otherwise opens
            // the object inspector sidebar.
            var button = (Button)sender;
            var modelObject = (ModelObject)button.Tag;
            // FindObjectControlByModelObject looks up the work-area control for the clicked
            // object; it is compared against the current selection below.
            var objectDrawing = this.workAreaControl.FindObjectControlByModelObject(modelObject);
            if (workAreaControl.SelectedObjectControl != objectDrawing)
            {
                this.workAreaControl.SelectedObjectControl = objectDrawing;
            }
            else if (this.workAreaControl.SelectedChartControl != null)
            {
                this.workAreaControl.SideBar.ShowObjectInfo();
            }
            else
            {
                workAreaControl.SideBar.OpenObjectInspectorSideBar(true, true);
            }

            // In diagram mode the diagram's selection is also updated, whichever branch above ran.
            if (this.workAreaControl.DiagramMode)
            {
                this.workAreaControl.ModuleDiagram.SelectedObject = modelObject;
            }
        }

        /// <summary>
        /// Try to focus on the first data button.
        /// </summary>
        public void HookLoadedHandler()
        {
            // Each call adds another handler, which runs on every Loaded event. Only buttons
            // tagged with a Table count, so in Name order the first table button gets focus, and
            // no button does if there are none.
            this.Loaded += new RoutedEventHandler((sender, e) =>
            {
                var dataButtons = this.GetDataButtons();
                if (ListHelper.HasItems(dataButtons))
                {
                    dataButtons.First().Focus();
                }
            });
        }
    }
}
