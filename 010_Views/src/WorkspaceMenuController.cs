/*
 * Wires a derive pin and a context menu for creating tables from the selected workspace table,
 * plus named shortcuts for the same six commands. The constructor creates the pin and hooks its
 * click to open the menu. It builds the six menu items, then registers them with the
 * ShortcutManager under resource-string names. When the manager raises its triggered event, the
 * name is matched to a DeriveTable call with a chosen flag and view mode. ShowMenuForSelection
 * attaches the pin beside the selected table outside analysis mode and detaches it otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts;
using Morph.Workflow.Workspace;

/// <summary>
/// Context menu for deriving tables from the selected workspace table, with its shortcuts.
/// </summary>
internal sealed class WorkspaceMenuController
{
    private readonly WorkspaceControl workspace;
    private readonly DerivePin tableConnector;
    private ContextMenu deriveMenu;
    private MenuItem deriveTableItem;
    private MenuItem deriveTableAltItem;
    private MenuItem deriveColumnsItem;
    private MenuItem deriveColumnsAltItem;
    private MenuItem deriveChartItem;
    private MenuItem deriveChartAltItem;
    /// <summary>
    /// Public and created with the controller; RegisterShortcuts fills it, binds it to the work
    /// area and subscribes the handlers.
    /// </summary>
    public ShortcutManager commandMenu = new ShortcutManager();

    public WorkspaceMenuController(WorkspaceControl workspace)
    {
        this.workspace = workspace;
        tableConnector = new DerivePin();
        tableConnector.AddClickHandler(OnConnectorClick);
        // BuildMenu must run before RegisterShortcuts, because registration passes the menu item
        // fields, which are null until BuildMenu assigns them.
        BuildMenu();
        RegisterShortcuts();
    }

    public void ShowMenuForSelection()
    {
        // The pin shows only with a selected table outside analysis mode; in every other case it
        // is removed from the canvas.
        if (workspace.SelectedTableControl != null && !workspace.AnalysisMode)
        {
            tableConnector.Attach(workspace.SelectedTableControl, workspace.canvas);
            return;
        }
        ShowCanvasMenu();
    }

    /// <summary>
    /// After the work area put the table controls back at their tables' places (leaving the diagram mode): the pin,
    /// which is drawn from its table's place when attached, is drawn again beside the selected table.
    /// </summary>
    public void SetConnectorLocations() => ShowMenuForSelection();

    public void ShowCanvasMenu()
    {
        // Only removes the pin from the canvas; no menu is opened here.
        tableConnector.Detach(workspace.canvas);
    }

    public void OpenCommandMenu()
    {
        commandMenu.Clear3();
    }

    public DerivePin HitTestTableMenu(Point point)
    {
        var hit = VisualTreeHelper.HitTest(workspace.canvas, point);
        // Only a Path whose Tag holds a DerivePin counts, so a hit on any other visual, or no hit
        // at all, returns null.
        if (hit != null && hit.VisualHit is Path path && path.Tag is DerivePin connector)
        {
            return connector;
        }
        return null;
    }

    private void RegisterShortcuts()
    {
        commandMenu.Reset();
        // The handler below resolves each of these ids again and compares the result, so a
        // registered name and its comparison must use the same id.
        commandMenu.Register(ResourceStrings.ResolveString(548433913), deriveTableItem, null);
        commandMenu.Register(ResourceStrings.ResolveString(548447831), deriveTableAltItem, null);
        commandMenu.Register(ResourceStrings.ResolveString(548433682), deriveColumnsItem, null);
        commandMenu.Register(ResourceStrings.ResolveString(548445160), deriveColumnsAltItem, null);
        commandMenu.Register(ResourceStrings.ResolveString(548445068), deriveChartItem, null);
        commandMenu.Register(ResourceStrings.ResolveString(548445109), deriveChartAltItem, null);
        commandMenu.SetHostElement(workspace.WorkArea);
        commandMenu.AddDiagramRequestedHandler(OnDiagramRequested);
        // Names are compared with ordinal string equality, and a name matching none of the six is
        // ignored.
        commandMenu.AddTriggeredHandler((sender, e) =>
        {
            string name = e.GetName();
            if (name == ResourceStrings.ResolveString(548433913))
            {
                // The first DeriveTable argument is false for the plain items and true for the Alt
                // items, and the second is always false. The view mode follows the pair: table
                // items use Data, column items Columns, and chart items Chart.
                workspace.WorkArea.DeriveTable(false, false, TableViewMode.Data);
            }
            else if (name == ResourceStrings.ResolveString(548447831))
            {
                workspace.WorkArea.DeriveTable(true, false, TableViewMode.Data);
            }
            else if (name == ResourceStrings.ResolveString(548433682))
            {
                workspace.WorkArea.DeriveTable(false, false, TableViewMode.Columns);
            }
            else if (name == ResourceStrings.ResolveString(548445160))
            {
                workspace.WorkArea.DeriveTable(true, false, TableViewMode.Columns);
            }
            else if (name == ResourceStrings.ResolveString(548445068))
            {
                workspace.WorkArea.DeriveTable(false, false, TableViewMode.Chart);
            }
            else if (name == ResourceStrings.ResolveString(548445109))
            {
                workspace.WorkArea.DeriveTable(true, false, TableViewMode.Chart);
            }
        });
        // Registration ends with the same RequestAll call that ShowMenu makes before opening the
        // context menu.
        CloseCommandMenu();
    }

    public void CloseCommandMenu()
    {
        commandMenu.RequestAll();
    }

    private void OnDiagramRequested(object sender, StatusEventArgs e)
    {
        // Every diagram request from the shortcut manager is marked handled, and nothing else is
        // done with it.
        e.SetIsHandled(true);
    }

    private void BuildMenu()
    {
        deriveMenu = new ContextMenu();
        // Items are added as plain and Alt pairs, with separators splitting them into table,
        // column and chart groups.
        deriveTableItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548450835), null, null, null, null);
        deriveMenu.Items.Add(deriveTableItem);
        deriveTableAltItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548445012), null, null, null, null);
        deriveMenu.Items.Add(deriveTableAltItem);
        deriveMenu.Items.Add(new Separator());
        deriveColumnsItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548433664), null, null, null, null);
        deriveMenu.Items.Add(deriveColumnsItem);
        deriveColumnsAltItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548445041), null, null, null, null);
        deriveMenu.Items.Add(deriveColumnsAltItem);
        deriveMenu.Items.Add(new Separator());
        deriveChartItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548444942), null, null, null, null);
        deriveMenu.Items.Add(deriveChartItem);
        deriveChartAltItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548444981), null, null, null, null);
        deriveMenu.Items.Add(deriveChartAltItem);
    }

    private void ShowMenu()
    {
        CloseCommandMenu();
        deriveMenu.IsOpen = true;
    }

    private void OnConnectorClick(object sender, MouseButtonEventArgs e)
    {
        ShowMenu();
        // Marking the mouse event handled stops it from reaching later handlers on the route that
        // do not listen for handled events.
        e.Handled = true;
    }
}
