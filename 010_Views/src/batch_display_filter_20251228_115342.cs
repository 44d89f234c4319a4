internal sealed class OverflowConnectorAdorner : ConnectorSelectorBase {
    /// <summary>
    /// Holds the candidate inputs for the overflow connector; the constructor puts exactly one item
    /// here, and because GetOverflowItems hands out the list itself, callers can add more, which
    /// switches the adorner into selectable mode.
    /// </summary>
    private System.Collections.Generic.List<Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1> overflowItems;
    private Morph.Workflow.Workspace.WorkspaceTableControl ownerTable;
    public OverflowConnectorAdorner(Morph.Workflow.Workspace.WorkspaceTableControl owner, Morph.Workflow.Workspace.WorkspaceTableControl table, Morph.Workflow.Workspace.WorkspaceControl workspace, string actionName) : base(3) {
        SetOwnerTable(owner);
        SetOverflowItems(new System.Collections.Generic.List<Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1> {
            new Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1(table, workspace, actionName)
        });
    }
    public System.Collections.Generic.List<Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1> GetOverflowItems() {
        return overflowItems;
    }
    private void SetOverflowItems(System.Collections.Generic.List<Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1> items) {
        overflowItems = items;
    }
    public Morph.Workflow.Workspace.WorkspaceTableControl GetOwnerTable() {
        return ownerTable;
    }
    private void SetOwnerTable(Morph.Workflow.Workspace.WorkspaceTableControl table) {
        ownerTable = table;
    }
    /// <summary>
    /// Draws a 25-unit dashed vertical line that ends at the table's top edge, centred over its
    /// overflow button, with a down arrow at the bottom and an icon above. For example, with a
    /// canvas left of 100, a button offset of 40 and a width of 20, x becomes 100 + (int)(40 + 10)
    /// = 150. The line then runs at x 149.5 from top-25 to top, and the icon sits at (139.5,
    /// top-45.5). The int casts drop any fractional canvas position.
    /// </summary>
    public override void CreateVisuals() {
        int x = (int)System.Windows.Controls.Canvas.GetLeft(GetOwnerTable());
        System.Windows.Controls.Primitives.ToggleButton overflowButton = GetOwnerTable().OverflowButton;
        System.Windows.Point buttonOffset = overflowButton.TransformToAncestor(GetOwnerTable()).Transform(new System.Windows.Point(0d, 0d));
        x += (int)(buttonOffset.X + overflowButton.ActualWidth / 2d);
        int top = (int)System.Windows.Controls.Canvas.GetTop(GetOwnerTable());
        System.Windows.Point start = new System.Windows.Point(x - 0.5, top - 25);
        System.Windows.Point end = new System.Windows.Point(start.X, top);
        System.Windows.Media.PathFigure lineFigure = new System.Windows.Media.PathFigure() { StartPoint = start };
        lineFigure.Segments.Add(new System.Windows.Media.LineSegment(end, true));
        System.Windows.Media.PathGeometry lineGeometry = new System.Windows.Media.PathGeometry();
        lineGeometry.Figures.Add(lineFigure);
        // Paths 0, 1 and 2 hold the line, the arrow head and the icon, so the base must provide at
        // least three paths.
        GetPaths()[0].Data = lineGeometry;
        GetPaths()[0].StrokeDashArray = new System.Windows.Media.DoubleCollection() { 2d, 2d };
        System.Windows.Media.PathGeometry arrowGeometry = new System.Windows.Media.PathGeometry();
        arrowGeometry.Figures.Add(ConnectorSelectorBase.CreateDownArrowFigure(end));
        GetPaths()[1].Data = arrowGeometry;
        System.Windows.Point iconPoint = new System.Windows.Point(start.X - 10d, start.Y - 20d - 0.5);
        // With several candidates, the icon's tooltip lists every item's display text joined by a
        // resource separator. With one candidate, the icon is bound directly to that item's table
        // instead.
        if (GetOverflowItems().Count > 1) {
            ApplyExpandedIconWithTooltip(GetPaths()[2], iconPoint, string.Join(ResourceStrings.ResolveString(548604065), System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(GetOverflowItems(), item => item.ToStringWithActionDisplayName()))));
            return;
        }
        ApplyCollapsedIconWithTable(GetPaths()[2], iconPoint, GetOverflowItems()[0].Table1.Table);
    }
    public override bool SupportsSelection() {
        return true;
    }
    /// <summary>
    /// Selection is offered only when there is a real choice, meaning more than one overflow item.
    /// </summary>
    public override bool IsSelectable() {
        return GetOverflowItems().Count > 1;
    }
    public override System.Collections.IEnumerable GetItems() {
        return GetOverflowItems();
    }
    /// <summary>
    /// When not selectable, the passed item is ignored and the single item's table is returned.
    /// First throws if the list has been emptied.
    /// </summary>
    public override Morph.Workflow.Workspace.WorkspaceTableControl CreateTableControl(object item) {
        if (!IsSelectable()) {
            return System.Linq.Enumerable.First(GetOverflowItems()).Table1;
        }
        return ((Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1)item).Table1;
    }
}
/// <summary>
/// A grouped undo step for a table rename, holding both names so either direction can be replayed.
/// </summary>
internal sealed class TableRenameCommand : WorkAreaAction {
    private readonly Morph.CSContracts.Table table;
    private readonly string newName = string.Empty;
    private readonly string oldName = string.Empty;
    public TableRenameCommand(Morph.CSContracts.Table table, string newName, string oldName) {
        this.table = table;
        this.newName = newName;
        this.oldName = oldName;
    }
    /// <summary>
    /// Undo applies newName and Restore applies oldName. Both then leave extensions mode and select
    /// the table's group so the renamed table is visible.
    /// </summary>
    public override void Undo() {
        WorkAreaAction.GetWorkArea().RenameTable(table, newName);
        WorkAreaAction.GetAppControl().SwitchFromExtensionsMode();
        WorkAreaAction.GetWorkArea().SelectedGroup = table.Group;
    }
    public override void Restore() {
        WorkAreaAction.GetWorkArea().RenameTable(table, oldName);
        WorkAreaAction.GetAppControl().SwitchFromExtensionsMode();
        WorkAreaAction.GetWorkArea().SelectedGroup = table.Group;
    }
    public override string Description {
        get {
            // The description is built from resolved resource fragments with newName placed before
            // oldName.
            return ResourceStrings.ResolveString(548434515) + newName + ResourceStrings.ResolveString(548434501) + oldName;
        }
    }
    public override bool IsGrouped() {
        return true;
    }
}
/// <summary>
/// A tab that shows one analysis object. The title is copied from the object's name only at
/// construction, so a later SetAnalysisObject does not retitle the tab.
/// </summary>
internal sealed class AnalysisObjectTab : Morph.Controls.TabControlEx.TabItemEx {
    private Morph.CSContracts.Analysis.AnalysisObject analysisObject;
    public AnalysisObjectTab(Morph.CSContracts.Analysis.AnalysisObject analysisObject, Morph.Analysis.AnalysisObjectControlBase control, System.Windows.Controls.ContextMenu headerMenu) {
        Title = analysisObject.Name;
        SetAnalysisObject(analysisObject);
        HeaderContextMenu = headerMenu;
        // FindResource throws if the template or focus style key cannot be resolved, so
        // construction fails when those resources are absent.
        base.Template = (System.Windows.Controls.ControlTemplate)base.FindResource(ResourceStrings.ResolveString(548665069));
        base.Focusable = true;
        base.FocusVisualStyle = (System.Windows.Style)base.FindResource(ResourceStrings.ResolveString(548664983));
        base.Content = control;
        // Caps the header title at 100 characters and 150 units of width.
        MaxTitleLength = 100;
        MaxTitleWidth = 150d;
    }
    public Morph.CSContracts.Analysis.AnalysisObject GetAnalysisObject() {
        return analysisObject;
    }
    public void SetAnalysisObject(Morph.CSContracts.Analysis.AnalysisObject value) {
        analysisObject = value;
    }
    public Morph.Analysis.AnalysisObjectControlBase GetAnalysisControl() {
        // Returns null if Content has been replaced by something other than an analysis control.
        return base.Content as Morph.Analysis.AnalysisObjectControlBase;
    }
}
/// <summary>
/// A grouped undo step for a group's add/remove. Cross-group references are recorded in the
/// constructor, while they still hold their original values.
/// </summary>
internal sealed class GroupAddAction : WorkAreaAction {
    private readonly Morph.CSContracts.Group group;
    private readonly int index;
    private NamedItemCollection bindings;
    public GroupAddAction(Morph.CSContracts.Group group, int index) {
        this.group = group;
        this.index = index;
        CollectBindings();
    }
    /// <summary>
    /// For each table in the group, records two kinds of reference from tables outside the group.
    /// The first is derive actions whose source is this table. The second is actions of dependent
    /// tables whose SecondTable is this table. Each reference is stored with its original table, so
    /// it can be written back later.
    /// </summary>
    private void CollectBindings() {
        bindings = new NamedItemCollection();
        foreach (Morph.CSContracts.Table table in group.Tables) {
            foreach (Morph.CSContracts.Table derived in System.Linq.Enumerable.Where(TableActions.GetDerivedTables(table), t => t.Group != group)) {
                bindings.AddItem(derived.SourceAction, ResourceStrings.ResolveString(548605273), ((Morph.CSContracts.Actions.DeriveTableAction)derived.SourceAction).SourceTable, null);
            }
            foreach (Morph.CSContracts.Table dependent in System.Linq.Enumerable.Where(TableActions.GetDependentTables(table), t => t.Group != group)) {
                foreach (Morph.CSContracts.Actions.ActionBase action in System.Linq.Enumerable.Where(dependent.Actions, a => a.SecondTable == table)) {
                    bindings.AddItem(action, ResourceStrings.ResolveString(548603925), table, null);
                }
            }
        }
    }
    private void ApplyBindings() {
        // Every entry is treated as a PropertyBinding and reset to the value captured in
        // CollectBindings.
        foreach (PropertyBinding binding in bindings) {
            binding.ApplyOriginalValue();
        }
    }
    private void InvalidateDependentActions() {
        foreach (Morph.CSContracts.Table table in group.Tables) {
            Morph.Engine.ModelServices.InvalidateDependentActions(table.Module, table.SourceAction);
        }
    }
    /// <summary>
    /// Dependent actions are invalidated first, then the group is reinserted at its old index. The
    /// bindings are reapplied only after AddGroup, so the tables they point at are back in the work
    /// area when the values are written.
    /// </summary>
    public override void Undo() {
        InvalidateDependentActions();
        WorkAreaAction.GetWorkArea().AddGroup(group, index);
        ApplyBindings();
        WorkAreaAction.GetWorkArea().SelectedGroup = group;
    }
    /// <summary>
    /// Restore only removes the group. The bindings captured at construction are left as recorded,
    /// so a later Undo can reapply them.
    /// </summary>
    public override void Restore() {
        WorkAreaAction.GetWorkArea().RemoveGroup(group);
    }
    public override string Description {
        get {
            return ResourceStrings.ResolveString(548434654) + group.Name + ResourceStrings.ResolveString(548667252) + group.Module.Name;
        }
    }
    public override bool IsGrouped() {
        return true;
    }
}
