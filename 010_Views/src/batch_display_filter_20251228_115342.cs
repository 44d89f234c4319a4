internal sealed class OverflowConnectorAdorner : ConnectorSelectorBase {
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
    public override void CreateVisuals() {
        int x = (int)System.Windows.Controls.Canvas.GetLeft(GetOwnerTable());
        System.Windows.Controls.Primitives.ToggleButton overflowButton = GetOwnerTable().OverflowButton;
        System.Windows.Point buttonOffset = overflowButton.TransformToAncestor(GetOwnerTable()).Transform(new System.Windows.Point(0d, 0d));
        // Centre the connector on the overflow button: the table's canvas X plus the button's
        // offset inside the table plus half its width, e.g. table at 200, button at 40 wide 16
        // gives 248.
        x += (int)(buttonOffset.X + overflowButton.ActualWidth / 2d);
        int top = (int)System.Windows.Controls.Canvas.GetTop(GetOwnerTable());
        // The half-pixel shift keeps the one-pixel dashed line on a device pixel, and the line
        // starts 25 units above the table and ends at its top edge.
        System.Windows.Point start = new System.Windows.Point(x - 0.5, top - 25);
        System.Windows.Point end = new System.Windows.Point(start.X, top);
        System.Windows.Media.PathFigure lineFigure = new System.Windows.Media.PathFigure() { StartPoint = start };
        lineFigure.Segments.Add(new System.Windows.Media.LineSegment(end, true));
        System.Windows.Media.PathGeometry lineGeometry = new System.Windows.Media.PathGeometry();
        lineGeometry.Figures.Add(lineFigure);
        // The base is built with three paths: 0 is the dashed line, 1 the arrowhead, 2 the icon.
        GetPaths()[0].Data = lineGeometry;
        GetPaths()[0].StrokeDashArray = new System.Windows.Media.DoubleCollection() { 2d, 2d };
        System.Windows.Media.PathGeometry arrowGeometry = new System.Windows.Media.PathGeometry();
        arrowGeometry.Figures.Add(ConnectorSelectorBase.CreateDownArrowFigure(end));
        GetPaths()[1].Data = arrowGeometry;
        // The icon sits 10 units left of the line and 20 units above its start, with the same
        // half-pixel shift as the line.
        System.Windows.Point iconPoint = new System.Windows.Point(start.X - 10d, start.Y - 20d - 0.5);
        // With several overflow inputs the icon gets a tooltip that joins every item's display
        // text; with exactly one it shows that item's table. The single-item branch indexes
        // element 0, so the list must never be empty when visuals are built.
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
    /// Selection is offered only when there is more than one item to choose from; a single item is
    /// used directly.
    /// </summary>
    public override bool IsSelectable() {
        return GetOverflowItems().Count > 1;
    }
    public override System.Collections.IEnumerable GetItems() {
        return GetOverflowItems();
    }
    public override Morph.Workflow.Workspace.WorkspaceTableControl CreateTableControl(object item) {
        // When not selectable the item argument is ignored and the only overflow item's table is
        // returned.
        if (!IsSelectable()) {
            return System.Linq.Enumerable.First(GetOverflowItems()).Table1;
        }
        return ((Morph.Workflow.Workspace.Connectors.ActionOverflowInputConnectorItem1)item).Table1;
    }
}
internal sealed class ParameterInfo {
    private string parameterName = string.Empty;
    private string defaultValue = string.Empty;
    private string currentValue = string.Empty;
    public ParameterInfo(string parameterName, string defaultValue, string currentValue) {
        ParameterName = parameterName;
        DefaultValue = defaultValue;
        CurrentValue = currentValue;
    }
    public string ParameterName {
        get {
            return parameterName;
        }
        set {
            parameterName = value;
        }
    }
    public string DefaultValue {
        get {
            return defaultValue;
        }
        set {
            defaultValue = value;
        }
    }
    public string CurrentValue {
        get {
            return currentValue;
        }
        set {
            currentValue = value;
        }
    }
}
internal sealed class TableRenameCommand : WorkAreaAction {
    private readonly Morph.CSContracts.Table table;
    private readonly string newName = string.Empty;
    private readonly string oldName = string.Empty;
    public TableRenameCommand(Morph.CSContracts.Table table, string newName, string oldName) {
        this.table = table;
        this.newName = newName;
        this.oldName = oldName;
    }
    public override void Remove2() {
        WorkAreaAction.GetWorkArea().RenameTable(table, newName);
        // Both directions leave extensions mode and select the table's group so the renamed table
        // is visible.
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
            return ResourceStrings.ResolveString(548434515) + newName + ResourceStrings.ResolveString(548434501) + oldName;
        }
    }
    public override bool IsGrouped() {
        return true;
    }
}
internal sealed class TableConnectorAdorner : ArrowShapeBase {
    private Morph.Workflow.ModuleDiagram.TableControl table;
    private ConnectionAdorner connectorSource;
    public TableConnectorAdorner(Morph.Workflow.ModuleDiagram.TableControl table, ConnectionAdorner source, SizeProfile sizeProfile) : base(table.GroupControl.canvas, sizeProfile, 1) {
        Table = table;
        SetConnectorSource(source);
    }
    public Morph.Workflow.ModuleDiagram.TableControl Table {
        get {
            return table;
        }
        private set {
            table = value;
        }
    }
    public ConnectionAdorner GetConnectorSource() {
        return connectorSource;
    }
    public void SetConnectorSource(ConnectionAdorner source) {
        connectorSource = source;
    }
    public override void Render() {
        int left = (int)Table.Left;
        // The arrow enters the table at its vertical middle; both operands are truncated to int
        // before adding, so an odd height drops half a unit.
        int middle = (int)Table.Top + (int)Table.ActualHeight / 2;
        System.Windows.Point start = GetConnectorSource().GetEndPoint();
        // The bend sits one gap to the left of the table, so the path runs from the source end
        // point to the bend and then straight right into the table's left edge.
        System.Windows.Point bend = new System.Windows.Point(left - GetMetrics().GetGap(), middle - 0.5);
        System.Windows.Point end = new System.Windows.Point(left, bend.Y);
        System.Windows.Media.PathFigure figure = new System.Windows.Media.PathFigure() { StartPoint = start };
        figure.Segments.Add(new System.Windows.Media.LineSegment(bend, true));
        figure.Segments.Add(new System.Windows.Media.LineSegment(end, true));
        System.Windows.Media.PathGeometry geometry = new System.Windows.Media.PathGeometry();
        geometry.Figures.Add(figure);
        // The arrowhead is a second figure in the same geometry, so one path draws both line and
        // head.
        geometry.Figures.Add(CreateLeftArrowhead(end, GetMetrics()));
        GetPaths()[0].Data = geometry;
    }
}
internal sealed class AnalysisObjectTab : Morph.Controls.TabControlEx.TabItemEx {
    private Morph.CSContracts.Analysis.AnalysisObject analysisObject;
    public AnalysisObjectTab(Morph.CSContracts.Analysis.AnalysisObject analysisObject, Morph.Analysis.AnalysisObjectControlBase control, System.Windows.Controls.ContextMenu headerMenu) {
        Title = analysisObject.Name;
        SetAnalysisObject(analysisObject);
        HeaderContextMenu = headerMenu;
        base.Template = (System.Windows.Controls.ControlTemplate)base.FindResource(ResourceStrings.ResolveString(548665069));
        base.Focusable = true;
        base.FocusVisualStyle = (System.Windows.Style)base.FindResource(ResourceStrings.ResolveString(548664983));
        base.Content = control;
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
        return base.Content as Morph.Analysis.AnalysisObjectControlBase;
    }
}
public static class SharedMemoryProvider {
    /// <summary>
    /// Until configured, the no-op shared memory instance is used, so callers never get null.
    /// </summary>
    private static Morph.CSContracts.MutableStates.ISharedMemoryShim sharedMemory = Morph.CSContracts.MutableStates.NoSharedMemory.Instance;
    public static Morph.CSContracts.MutableStates.ISharedMemoryShim GetSharedMemory() {
        return sharedMemory;
    }
    private static void SetSharedMemory(Morph.CSContracts.MutableStates.ISharedMemoryShim value) {
        sharedMemory = value;
    }
    /// <summary>
    /// Only file and server repository providers are supported; any other provider throws and
    /// leaves the current shared memory unchanged.
    /// </summary>
    public static void ConfigureSharedMemory(Morph.DataDrivers.RepositoryProviders.RepositoryProviderBase provider) {
        if (provider is Morph.DataDrivers.RepositoryProviders.FileRepositoryProvider fileProvider) {
            SetSharedMemory(new Morph.CSContracts.MutableStates.LocalSharedMemoryService(fileProvider.GetLocalMutableStateProvider()));
            return;
        }
        if (provider is Morph.DataDrivers.RepositoryProviders.ServerRepositoryProvider) {
            // The server service receives a factory rather than a connection, so each connection
            // is obtained with the currently selected space when needed.
            SetSharedMemory(new Morph.DataDrivers.SharedMemory.RemoteSharedMemoryService(OpenServerConnectionAsync));
            return;
        }
        throw new System.ArgumentOutOfRangeException(ResourceStrings.ResolveString(548412347));
    }
    private static async System.Threading.Tasks.Task<Morph.DataDrivers.MorphServer.IServerConnection> OpenServerConnectionAsync(System.Threading.CancellationToken cancellationToken) {
        return await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), cancellationToken);
    }
}
internal abstract class FileTaskWindowBase : System.Windows.Window {
    private Morph.DataDrivers.FileManager.Locations.ILocation location;
    private Morph.DataDrivers.FileManager.FileTask fileTask;
    protected abstract void RunOnLoaded();
    public FileTaskWindowBase() {
        // Placement is read in the constructor so the saved size and location apply before the
        // window is first shown.
        RestoreWindowPlacement();
        // Input to the owner is blocked only once the window is loaded, and released again in
        // OnClosing.
        base.Loaded += (sender, args) => {
            if (base.Owner is BlockableWindow owner) {
                owner.BlockInput();
            }
            RunOnLoaded();
        };
    }
    public Morph.DataDrivers.FileManager.Locations.ILocation Location {
        get {
            return location;
        }
        set {
            location = value;
        }
    }
    public Morph.DataDrivers.FileManager.FileTask GetFileTask() {
        return fileTask;
    }
    public void SetFileTask(Morph.DataDrivers.FileManager.FileTask task) {
        fileTask = task;
    }
    protected override void OnInitialized(System.EventArgs e) {
        base.OnInitialized(e);
        base.ShowInTaskbar = false;
        base.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        base.SnapsToDevicePixels = true;
        System.Windows.Media.TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);
        base.SizeToContent = System.Windows.SizeToContent.Manual;
        base.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        base.UseLayoutRounding = false;
    }
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
        base.OnClosing(e);
        if (base.Owner is BlockableWindow owner) {
            owner.UnblockInput();
        }
        // A closing request while a task is still cancellable or has failed only hides the window,
        // so the task keeps its window for progress and later reopening; the owner was already
        // unblocked above.
        if (GetFileTask() != null) {
            if (CanCancel() || IsStopped()) {
                e.Cancel = true;
                base.Hide();
            }
        }
        // The owner is activated even when the close was turned into a hide, because hiding does
        // not hand focus back the way closing does.
        base.Owner?.Activate();
    }
    protected override void OnClosed(System.EventArgs e) {
        base.OnClosed(e);
        SaveWindowPlacement();
        base.Owner?.Activate();
    }
    protected bool CanCancel() {
        // Pending, running and waiting for input count as cancellable; failed is handled
        // separately by IsStopped.
        return GetFileTask() != null && Morph.CSContracts.Util.HelperUtil.IsOneOf(GetFileTask().State, new object[] { Morph.DataDrivers.FileManager.FileTaskState.Pending, Morph.DataDrivers.FileManager.FileTaskState.Running, Morph.DataDrivers.FileManager.FileTaskState.WaitingForInput });
    }
    protected bool IsStopped() {
        return GetFileTask() != null && GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Failed;
    }
    protected virtual void OnStarted() {
    }
    protected virtual void OnFailed(string message) {
    }
    protected virtual void OnStatusMessage(string message) {
    }
    protected virtual void OnWaitingForInput(Morph.DataDrivers.FileManager.FileTask task) {
    }
    protected virtual void ApplyProgress(Morph.DataDrivers.FileManager.Progress.IFileTaskProgress progress) {
    }
    /// <summary>
    /// Two property names are handled: the status-message change, which reports either a failure or
    /// a plain status, and the state change, which routes to waiting, failure or closing on
    /// completion. Any other name is ignored.
    /// </summary>
    public virtual void OnTaskPropertyChanged(string propertyName) {
        if (propertyName == ResourceStrings.ResolveString(548519153)) {
            if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Failed) {
                OnFailed(GetFileTask().StatusMessage);
                return;
            }
            OnStatusMessage(GetFileTask().StatusMessage);
            return;
        }
        if (propertyName != ResourceStrings.ResolveString(548583994)) {
            return;
        }
        if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.WaitingForInput) {
            OnWaitingForInput(GetFileTask());
            return;
        }
        if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Failed) {
            OnFailed(GetFileTask().StatusMessage);
            return;
        }
        // Closing on completion goes through OnClosing, where a completed task is neither
        // cancellable nor failed, so the window really closes.
        if (GetFileTask().State == Morph.DataDrivers.FileManager.FileTaskState.Completed) {
            base.Close();
        }
    }
    public void ReportProgress(Morph.DataDrivers.FileManager.Progress.IFileTaskProgress progress) {
        ApplyProgress(progress);
    }
    /// <summary>
    /// Without a task this does nothing.
    /// </summary>
    public void ReleaseTask() {
        if (GetFileTask() != null) {
            FileOperationService.CancelTask(GetFileTask());
        }
    }
    /// <summary>
    /// Each part of the progress is optional: the count is shown only when both numbers are
    /// present, the title only when non-empty, and the detail is cleared when no byte total is
    /// reported.
    /// </summary>
    protected void ApplyProgress(Views.ProgressPanel panel, Morph.DataDrivers.FileManager.Progress.IFileTaskProgress progress) {
        if (progress.CurrentItemNumber.HasValue && progress.TotalItems.HasValue) {
            panel.SetProgress(progress.CurrentItemNumber.Value, progress.TotalItems.Value);
        }
        if (!string.IsNullOrEmpty(progress.CurrentName)) {
            panel.SetTitle(progress.CurrentName);
        }
        if (progress.TotalBytesTransferred.HasValue) {
            panel.SetDetail(Morph.CSContracts.Util.ContractsUtil.FormatSizeInBytes(progress.TotalBytesTransferred.Value));
            return;
        }
        panel.SetDetail(string.Empty);
    }
    /// <summary>
    /// A failed task takes precedence over the cancellable label; in any other state the label is
    /// left as it was.
    /// </summary>
    protected void UpdateButtonLabel(System.Windows.Controls.Button button) {
        if (IsStopped()) {
            button.Content = ResourceStrings.ResolveString(548651664);
            return;
        }
        if (CanCancel()) {
            button.Content = ResourceStrings.ResolveString(548516510);
        }
    }
    protected void CloseWindow() {
        base.Close();
    }
    /// <summary>
    /// The task is tagged before being dismissed so code reading that tag can tell a dismissal made
    /// from this window.
    /// </summary>
    protected void HideAndDismiss() {
        GetFileTask().SetTag<object>(new object(), ResourceStrings.ResolveString(548516832));
        GetFileTask().Dismiss();
        base.Hide();
    }
    protected virtual void RestoreWindowPlacement() {
        Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.FileManagerConfiguration.GetTaskWindowSettings());
    }
    protected virtual void SaveWindowPlacement() {
        Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.FileManagerConfiguration.GetTaskWindowSettings());
    }
}
internal sealed class SearchResultItem {
    private System.Windows.Media.ImageSource image;
    private bool isFolder;
    private Morph.CSContracts.ComplexityLevel complexity;
    private string name = string.Empty;
    private string note = string.Empty;
    private string fullPath = string.Empty;
    private string location = string.Empty;
    public SearchResultItem(System.Windows.Media.ImageSource image, string name, string fullPath, bool isFolder) {
        Image = image;
        Name = name;
        FullPath = fullPath;
        SetIsFolder(isFolder);
    }
    private static readonly System.Windows.Media.Brush lowBrush;
    private static readonly System.Windows.Media.Brush mediumBrush;
    private static readonly System.Windows.Media.Brush highBrush;
    public System.Windows.Media.ImageSource Image {
        get {
            return image;
        }
        set {
            image = value;
        }
    }
    public string Name {
        get {
            return name;
        }
        set {
            name = value;
        }
    }
    public string Note {
        get {
            return note;
        }
        set {
            note = value;
        }
    }
    public string FullPath {
        get {
            return fullPath;
        }
        set {
            fullPath = value;
        }
    }
    public string Location {
        get {
            return location;
        }
        private set {
            location = value;
        }
    }
    public bool GetIsFolder() {
        return isFolder;
    }
    public void SetIsFolder(bool value) {
        isFolder = value;
    }
    public Morph.CSContracts.ComplexityLevel GetComplexity() {
        return complexity;
    }
    public void SetComplexity(Morph.CSContracts.ComplexityLevel value) {
        complexity = value;
    }
    /// <summary>
    /// The trailing separator is stripped before the directory is trimmed to fit the given width;
    /// with no full path the location is empty.
    /// </summary>
    public void UpdateLocation(double maxWidth, System.Windows.Media.FontFamily fontFamily, double fontSize, System.Windows.Media.Brush foreground) {
        if (!string.IsNullOrEmpty(FullPath)) {
            string directory = System.IO.Path.GetDirectoryName(FullPath);
            directory = Morph.CSContracts.Util.StringUtil.RemoveIfEndsWith(directory, ResourceStrings.ResolveString(548617599));
            Location = Morph.Wpf.Common.Utils.WpfUtil.GetTrimmedPath(directory, maxWidth, fontFamily, fontSize, foreground);
            return;
        }
        Location = string.Empty;
    }
    public string ComplexityStr {
        get {
            return Morph.CSContracts.Util.EnumUtil.GetEnumDescription(GetComplexity());
        }
    }
    /// <summary>
    /// Any level other than medium or high uses the low brush.
    /// </summary>
    public System.Windows.Media.Brush ComplexityBackground {
        get {
            switch (GetComplexity()) {
            case Morph.CSContracts.ComplexityLevel.Medium:
                return GetMediumBrush();
            case Morph.CSContracts.ComplexityLevel.High:
                return GetHighBrush();
            default:
                return GetLowBrush();
            }
        }
    }
    public static System.Windows.Media.Brush GetLowBrush() {
        return lowBrush;
    }
    public static System.Windows.Media.Brush GetMediumBrush() {
        return mediumBrush;
    }
    public static System.Windows.Media.Brush GetHighBrush() {
        return highBrush;
    }
}
internal sealed class ValidatedEntry : PersistedStringSet {
    public ValidatedEntry(object owner, string key) : base(owner, key) {
    }
    protected override bool IsItemAllowed(string item) {
        return PathRecentItems.IsValidPath(item);
    }
}
internal sealed class TextTokenizer : TextBuffer {
    public TextTokenizer() {
    }
    public TextTokenizer(string text) : base(text) {
    }
    public TextTokenizer(char c) : base(c) {
    }
    /// <summary>
    /// Splits the text into runs of letter-or-digit characters and runs of everything else, e.g.
    /// "ab, c" gives "ab", ", " and "c". Empty text gives an empty list.
    /// </summary>
    public System.Collections.Generic.List<PositionedText> Tokenize() {
        System.Collections.Generic.List<PositionedText> tokens = new System.Collections.Generic.List<PositionedText>();
        bool previousIsWord = false;
        PositionedText current = null;
        for (int i = 0; i < Text.Length; i++) {
            char c = Text[i];
            bool isWord = char.IsLetterOrDigit(c);
            if (current == null || isWord != previousIsWord) {
                current = new PositionedText();
                // The line number field holds the token's start index in the text, and the column
                // number the exclusive end index after the last character.
                current.SetLineNumber(i);
                tokens.Add(current);
            }
            current.Text += c;
            current.SetColumnNumber(i + 1);
            previousIsWord = isWord;
        }
        return tokens;
    }
    /// <summary>
    /// Returns the first token whose end, counted from the start of the text, reaches the position,
    /// so a position on a boundary matches the token ending there. Returns null when the position
    /// lies past all text.
    /// </summary>
    public static PositionedText FindTokenAt(System.Collections.Generic.List<PositionedText> tokens, int position) {
        PositionedText found = null;
        int offset = 0;
        foreach (PositionedText token in tokens) {
            if (offset + token.Text.Length >= position) {
                found = token;
                break;
            }
            offset += token.Text.Length;
        }
        return found;
    }
}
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
    /// Collected in the constructor, while the group is still in place, so the cross-group links
    /// can be restored after the group is added back.
    /// </summary>
    private void CollectBindings() {
        bindings = new NamedItemCollection();
        foreach (Morph.CSContracts.Table table in group.Tables) {
            // Only tables in other groups are recorded, since links inside the group travel with
            // the group.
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
    /// Dependent actions are invalidated before the group is added, and the original bindings are
    /// applied after, so the links point at the re-added tables.
    /// </summary>
    public override void Remove2() {
        InvalidateDependentActions();
        WorkAreaAction.GetWorkArea().AddGroup(group, index);
        ApplyBindings();
        WorkAreaAction.GetWorkArea().SelectedGroup = group;
    }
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
internal sealed class CreatesUsesColumnEditor : SearchConditionRowBase {
    private Views.ActionTextBox columnTextBox;
    public CreatesUsesColumnEditor(Morph.CSContracts.FindActions.ActionSearchConditionBase condition) : base(condition) {
    }
    public Morph.CSContracts.FindActions.ActionSearchConditionCreatesUsesColumn GetColumnCondition() {
        return GetCondition() as Morph.CSContracts.FindActions.ActionSearchConditionCreatesUsesColumn;
    }
    protected override void BuildContent() {
        AddLabel(GetCondition().Name);
        columnTextBox = ControlFactory.CreateActionTextBox(null, 200d, 24d, new System.Windows.Thickness(5d), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, null, false);
        AddElement(columnTextBox);
    }
    public override void LoadFromCondition() {
        SetColumnName(GetColumnCondition().ColumnName);
    }
    public override bool Validate() {
        return columnTextBox.ValidateInput(ResourceStrings.ResolveString(548617553), false, null, false);
    }
    public override void SaveToCondition() {
        GetColumnCondition().ColumnName = GetColumnName();
    }
    private string GetColumnName() {
        // The column name is trimmed before saving, so surrounding spaces are never stored.
        return columnTextBox.Text.Trim();
    }
    private void SetColumnName(string value) {
        columnTextBox.Text = value;
    }
}
internal static class ColumnWidthConfiguration {
    /// <summary>
    /// Saved widths are applied by position; extra saved values beyond the grid's columns are
    /// ignored, and a zero or negative width falls back to 100.
    /// </summary>
    public static void ApplyColumnWidths(Views.GridHost grid, Morph.CSContracts.Configuration.IntListConfiguration configuration) {
        if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(configuration.Values)) {
            return;
        }
        for (int i = 0; i < configuration.Values.Count; i++) {
            if (i > grid.Columns.Count - 1) {
                break;
            }
            if (configuration.Values[i] <= 0) {
                grid.Columns[i].Width = 100d;
            } else {
                grid.Columns[i].Width = configuration.Values[i];
            }
        }
    }
    /// <summary>
    /// An empty grid leaves the saved widths untouched rather than clearing them. Widths are
    /// truncated to whole units.
    /// </summary>
    public static void SaveColumnWidths(Views.GridHost grid, Morph.CSContracts.Configuration.IntListConfiguration configuration) {
        if (grid.Columns.Count == 0) {
            return;
        }
        configuration.Values.Clear();
        for (int i = 0; i < grid.Columns.Count; i++) {
            configuration.Values.Add((int)grid.Columns[i].Width);
        }
    }
}
