/*
 * Lists a group's tables in a scrolling two-column grid. Column 0 holds a result icon when the
 * module treats the table as a result table. Column 1 holds a button named after the table,
 * optionally followed by a row for its note. Clicking a button selects the table's control in the
 * work area given to SetWorkArea, or expands the sidebar if that control is already selected; in
 * diagram mode it also selects the table in the diagram. ShowGroup rebuilds the grid from scratch
 * on each call.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.Workflow.WorkArea;
using Morph.Workflow.Workspace;
using Morph.Wpf.Common;
using static Morph.Wpf.Common.Utils.WpfUtil;

namespace Views;

internal sealed class GroupTablesView : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="GroupTablesView"/> class.
    /// </summary>
    public GroupTablesView()
    {
        // The dock panel becomes the content and hosts the scroller that wraps the grid.
        DockPanel panel = ControlFactory.CreateDockPanel(true, null, null);

        Content = panel;

        Grid grid = new()
        {
            Margin = new Thickness(10, 10, 10, 0)
        };

        _grid = grid;

        // The auto column sizes to the icons, and the star column gives the table buttons the
        // remaining width.
        _grid.AddGridColumns
        (
            GridLength.Auto,
            new GridLength(1, GridUnitType.Star)
        );

        // Horizontal scrolling is disabled and vertical scrolling is automatic, so long lists
        // scroll while the grid keeps the view's width.
        ScrollHost sv = ControlFactory.CreateContentScroller(_grid, true, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);

        panel.Children.Add(sv);
    }

    #endregion

    #region Public Methods

    public WorkAreaControl GetWorkArea()
    {
        return _workArea;
    }

    public void SetWorkArea(WorkAreaControl workArea)
    {
        _workArea = workArea;
    }

    public void ShowGroup(Group group)
    {
        // Remove any existing controls first.
        _grid.Children.Clear();
        // Rows are cleared too, because every placement below uses RowDefinitions.Count - 1 as its
        // row. Stale rows would push the new children down.
        _grid.RowDefinitions.Clear();

        // There will only be tables if there is file information. 
        if (!CollectionUtil.IsListNullOrEmpty(group.Tables))
        {
            // Tables are listed sorted by name, and each one starts a new row.
            foreach (Table table in group.Tables.OrderBy(t => t.Name))
            {
                _grid.AddGridRow();

                if (table is not null)
                {
                    Table newTable = table;

                    // Check if the table is a result table.
                    if (group.Module.IsResultTable(newTable))
                    {
                        // Show an icon indicating that it is a result file.
                        WpfUtil.AddToGrid
                        (
                            ControlFactory.CreateImage
                            (
                                ResourceLoader.GetImage("IconResult"),
                                16,
                                16,
                                new Thickness(0, 2, 5, 0),
                                HorizontalAlignment.Center,
                                VerticalAlignment.Center,
                                ResourceStrings.ResolveString(548454220)
                            ),
                            grid: _grid,
                            column: 0,
                            row: _grid.RowDefinitions.Count - 1,
                            columnSpan: 1,
                            rowSpan: 1
                        );
                    }
                }

                // Show a clickable file reference button.
                IconLabel button = ControlFactory.CreateImageTextButton
                (
                    table.Name,
                    ActionRegistry.GetActionImage(table.SourceAction),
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
                    table,
                    (object sender, RoutedEventArgs e) =>
                    {
                        // The button's Tag holds the table it was created for, so the handler
                        // finds the table from the sender.
                        if (sender is Button b)
                        {
                            if (b.Tag is Table t)
                            {
                                WorkspaceTableControl tc = _workArea.FindTableControlByTable(t);
                                // A first click selects the table's control. A click on the
                                // control that is already selected expands the sidebar instead.
                                if (_workArea.SelectedTableControl != tc)
                                {
                                    _workArea.SelectedTableControl = tc;
                                }
                                else
                                {
                                    _workArea.SideBar.ExpandContainer(true, true);
                                }

                                // In diagram mode the diagram's selection is kept in step with the
                                // clicked table.
                                if (_workArea.DiagramMode)
                                {
                                    _workArea.ModuleDiagram.SelectedTable = t;
                                }
                            }
                        }
                    }
                );
                button.ToolTip = table.Name;
                WpfUtil.AddToGrid
                (
                    button,
                    grid: _grid,
                    column: 1,
                    row: _grid.RowDefinitions.Count - 1,
                    columnSpan: 1,
                    rowSpan: 1
                );
                // A table with a note takes a second row, so one table can use two rows. This is
                // why row indexes come from the current count and not from the loop position.
                if (!string.IsNullOrEmpty(table.Note))
                {
                    _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    WpfUtil.AddToGrid
                    (
                        new NoteLinkView
                        {
                            Note = table.Note,
                            Margin = new Thickness(39, 3, 0, 0),
                        },
                        grid: _grid,
                        column: 1,
                        row: _grid.RowDefinitions.Count - 1,
                        columnSpan: 1,
                        rowSpan: 1
                    );
                }
            }
        }
        else
        {
            // With no tables, one row holds a message spanning both columns.
            _grid.AddGridRow();
            WpfUtil.AddToGrid
            (
                ControlFactory.CreateTextBlock
                (
                    Localizer.Localize("No files selected"),
                    new Thickness(10, 10, 10, 5),
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true,
                    false,
                    false,
                    null,
                    null
                ),
                grid: _grid,
                column: 0,
                row: _grid.RowDefinitions.Count - 1,
                columnSpan: 2,
                rowSpan: 1
            );
        }
    }

    /// <summary>
    /// Waits for Loaded so the buttons exist before focusing. Each call adds another subscription.
    /// </summary>
    public void FocusFirstButtonOnLoad()
    {
        Loaded += (object sender, RoutedEventArgs e) =>
        {
            List<Button> buttons = GetFileOverflowButtons();

            if (buttons.Count > 0)
            {
                buttons.First().Focus();
            }
        };
    }

    /// <summary>
    /// Returns the grid children that are Buttons tagged with a Table, which leaves out the icons
    /// and the notes.
    /// </summary>
    private List<Button> GetFileOverflowButtons()
    {
        return _grid.Children
            .OfType<UIElement>()
            .OfType<Button>()
            .Where(b => b.Tag is Table)
            .ToList();
    }

    #endregion

    #region Private Fields
    /// <summary>
    /// Holds one row per table, plus a row for each note, rebuilt by each ShowGroup.
    /// </summary>
    private readonly Grid _grid;

    /// <summary>
    /// Null until SetWorkArea runs. The click handler dereferences it, so it must be set before any
    /// table button is clicked.
    /// </summary>
    private WorkAreaControl _workArea = null;
    #endregion
}
