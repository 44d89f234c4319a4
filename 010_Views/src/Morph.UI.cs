#pragma warning disable

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;
using FileSystemActionHelper = Morph.Workflow.FileSystemActionHelper;
using Size = Morph.CSContracts.Configuration.Size;

internal sealed class ActionProgressControl : TooltipPopup
{
    private ActionBase action;

    private readonly global::System.Windows.Controls.TextBlock titleTextBlock;
    private readonly global::System.Windows.Controls.TextBlock elapsedTextBlock;

    public ActionProgressControl()
    {
        global::System.Windows.Controls.Orientation orientation = global::System.Windows.Controls.Orientation.Vertical;
        Brush background = (Brush)base.FindResource("ControlBackgroundBrush");
        StackPanel panel = ControlFactory.CreateStackPanel(orientation, null, background, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
        Border border = ControlFactory.CreateBorder(panel, "ControlBackgroundBrush", ResourceStrings.ResolveString(548411319), null, null, null, null);
        base.Child = border;
        titleTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
        titleTextBlock.MaxWidth = 350;
        panel.Children.Add(titleTextBlock);
        elapsedTextBlock = ControlFactory.CreateTextBlock(null, new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
        panel.Children.Add(elapsedTextBlock);
    }

    public ActionBase Action
    {
        get { return action; }
        private set { action = value; }
    }

    public void SetAction(ActionBase action)
    {
        Action = action;
        RefreshDisplay();
    }

    public void SetActionFromAnyThread(ActionBase action)
    {
        // The argument is copied to a local for the delayed callback, and null actions are
        // ignored. The display itself is updated later through ShowAfterDelay.
        ActionBase action1 = action;
        if (action1 != null)
            ShowAfterDelay(() => SetAction(action1));
    }

    public void RefreshDisplay()
    {
        if (Action == null)
            return;

        try
        {
            titleTextBlock.Text = Action.DisplayName;

            // Elapsed time is shown only for actions whose output is valid and that were not
            // skipped.
            bool valid = (Action.IsOutputValid && !Action.IsSkipped);

            WpfUtil.SetVisibility(valid, elapsedTextBlock);
            if (valid)
                elapsedTextBlock.Text = ActionDetailsView.FormatElapsed(Action.Stopwatch.Elapsed.TotalSeconds);
            WpfUtil.SetVisibility(valid, elapsedTextBlock);
        }
        catch (Exception exception)
        {
            // Errors reading action state are sent to the global handler so the popup itself keeps
            // working.
            global::Morph.Global.HandleException(exception, null, null);
        }
    }
}

internal sealed class ReportObjectNavigator : WorkAreaAction
{
    private readonly ReportObject reportObject;
    private readonly ReportPage reportPage;

    public ReportObjectNavigator(ReportObject reportObject, ReportPage reportPage)
    {
        this.reportObject = reportObject;
        this.reportPage = reportPage;
    }

    /// <summary>
    /// The steps run in order: select the module, switch mode, open the page's tab, then highlight
    /// the object. The object can only be highlighted on a tab that is already open.
    /// </summary>
    public override void Remove2()
    {
        GetModuleBar().SelectModule(reportObject.Module);

        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.SelectTabPage(GetWorkArea().ReportTabControl.GetTabPageFor(reportPage));
        GetWorkArea().ReportTabControl.HighlightVisual(reportObject, reportPage, true);
    }

    /// <summary>
    /// This follows the same navigation as Remove2 but draws a ghost image instead of a highlight.
    /// </summary>
    public override void Restore()
    {
        GetModuleBar().SelectModule(reportObject.Module);

        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.SelectTabPage(GetWorkArea().ReportTabControl.GetTabPageFor(reportPage));
        GetWorkArea().ReportTabControl.DrawGhostImage(reportObject, reportPage);
    }

    public override string Description
    {
        get { return $@"Link to report object '{reportObject.DisplayName}' on report page '{reportPage.Name}' in module '{reportPage.Module.DisplayName}'"; }
    }
}

internal abstract class ConnectorEditorBase : UserControl, IDisposable
{
    private QlikServerDataConnector dataConnector;
    private QlikSenseCommandBase command;
    private AppControlWatcher controlWatcher;
    private Morph.Actions.ActionContainer actionContainer;

    public abstract void ShowProperties();
    public abstract void GetPropertyChanges(NamedItemCollection changes);
    public abstract void Apply();

    protected ConnectorEditorBase()
    {

    }

    public virtual QlikServerDataConnector DataConnector
    {
        get { return dataConnector; }
        set { dataConnector = value; }
    }

    public QlikSenseCommandBase GetCommand()
    {
        return command;
    }

    public void SetCommand(QlikSenseCommandBase command)
    {
        this.command = command;
    }

    public virtual void Dispose()
    {

    }

    /// <summary>
    /// Only the control's current Content is watched, so Content must be set before this is called.
    /// </summary>
    public void BindEvents(Action<EventArgs> changed)
    {
        controlWatcher = new AppControlWatcher(new object[] { Content }, changed, Array.Empty<string>());
        controlWatcher.Attach();
    }

    public void UnbindEvents()
    {
        // If BindEvents was never called, this does nothing.
        controlWatcher?.Detach();
    }

    public Morph.Actions.ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    /// <summary>
    /// Null is allowed. When a container is given, its properties are initialised from the current
    /// Content.
    /// </summary>
    public void SetActionContainer(Morph.Actions.ActionContainer value)
    {
        actionContainer = value;
        actionContainer?.AutoInitializeProperties(Content);
    }
}

internal sealed class SelectableListItem : global::System.Windows.Controls.Border
{
    private readonly global::System.Windows.Controls.Grid grid;
    private readonly global::System.Windows.Controls.Image image;
    private readonly global::System.Windows.Controls.TextBlock textBlock;
    private readonly ImageButtonPair buttonPair;

    private bool isSelected;
    private Nullable<global::System.Windows.Point> dragStartPoint;

    private event MouseEventHandler dragStarted;
    private event EventHandler selectionChanged;
    private event EventHandler buttonPressed;
    private event EventHandler valueChanging;
    private event EventHandler valueChanged;

    public SelectableListItem()
    {
        AllowDrop = true;
        base.Background = (Brush)FindResource("EmptyValueBackground");
        base.BorderThickness = new Thickness(1);
        base.CornerRadius = new CornerRadius(2);
        base.BorderBrush = (Brush)FindResource("ControlBorderBrush");
        this.grid = new Grid
        {
            AllowDrop = true
        };
        // The columns are the image (Auto), the text (fills the rest) and the button pair (fixed
        // at 58).
        WpfUtil.AddGridColumns(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star), new GridLength(58));
        base.Child = grid;
        this.image = ControlFactory.CreateImage(null, 16, 16, new Thickness(5, 5, 0, 5),
            global::System.Windows.HorizontalAlignment.Left,
            global::System.Windows.VerticalAlignment.Center, null);
        image.AllowDrop = true;
        WpfUtil.AddToGrid(image, grid, 0, 0);
        this.textBlock = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5),
            global::System.Windows.HorizontalAlignment.Stretch,
            global::System.Windows.VerticalAlignment.Center,
            false,
            true,
            false,
            null, null);
        textBlock.AllowDrop = true;
        WpfUtil.AddToGrid(textBlock, grid, 1, 0);
        ImageButtonPair pair = new ImageButtonPair();
        pair.SetOrientation(global::System.Windows.Controls.Orientation.Horizontal);
        pair.Margin = new Thickness(5);
        this.buttonPair = pair;
        // The preview events select the row before the button's own click handlers run, so those
        // handlers see a selected row.
        buttonPair.PreviewMouseDown += (s, e) => { IsSelected = true; };
        buttonPair.PreviewGotKeyboardFocus += (s, e) => { IsSelected = true; };
        buttonPair.PrimaryClicked += (s, e) => { OnButtonPressed(e); };
        buttonPair.SecondaryClicked += (s, e) => { OnValueChanging(e); };
        buttonPair.ButtonMouseDown += (s, e) => { OnValueChanged(e); };
        WpfUtil.AddToGrid(buttonPair, grid, 2, 0);
        // Assigning null here hides the image, so the Auto column collapses until an image is set.
        Image = null;
    }

    public ImageSource Image
    {
        get { return image.Source; }
        set
        {
            image.Source = value;
            WpfUtil.SetVisibility(image.Source != null, image);
        }
    }

    public object ImageToolTip
    {
        get { return image.ToolTip; }
        set { image.ToolTip = value; }
    }

    public string Text
    {
        get { return textBlock.Text; }
        set { textBlock.Text = value; }
    }

    public Brush GetTextForeground()
    {
        return textBlock.Foreground;
    }

    public void SetTextForeground(Brush value)
    {
        textBlock.Foreground = value;
    }

    public global::System.Windows.FontStyle GetTextFontStyle()
    {
        return textBlock.FontStyle;
    }

    public void SetTextFontStyle(global::System.Windows.FontStyle value)
    {
        textBlock.FontStyle = value;
    }

    public void ConfigureDivider(bool navigateTo, bool fullPathVisible)
    {
        buttonPair.SetButtonVisibility(navigateTo, fullPathVisible);
    }

    public void ShowDivider()
    {
        buttonPair.FocusPrimaryButton();
    }

    public void HideDivider()
    {
        buttonPair.FocusSecondaryButton();
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            // The early return stops the brush swap and SelectionChanged from repeating when the
            // row is selected again.
            if (isSelected == value)
                return;

            isSelected = value;

            grid.Background = isSelected
                ? (Brush)FindResource("SelectedBrush")
                : (Brush)FindResource("EmptyValueBackground");

            // SelectionChanged is raised only when the row becomes selected, never when it is
            // deselected.
            if (isSelected)
            {
                ShowDivider();
                OnSelectionChanged(System.EventArgs.Empty);
            }
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        IsSelected = true;
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // A drag can only start from a left-button press, because the start point is recorded
            // only then.
            dragStartPoint = e.GetPosition(this);
        }
        // The press is marked handled so it does not bubble to parent containers.
        e.Handled = true;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        dragStartPoint = null;
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && dragStartPoint.HasValue)
        {
            if (WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), dragStartPoint.Value, null, null))
            {
                // The start point is cleared once the drag begins, so one press starts at most one
                // drag. OnMouseUp also clears it when no drag happened.
                dragStartPoint = null;
                OnDragStarted(e);
            }
        }
    }

    public void AddDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted += handler;
    }

    public void RemoveDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted -= handler;
    }

    protected void OnDragStarted(MouseEventArgs e)
    {
        dragStarted?.Invoke(this, e);
    }

    public void AddSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged -= handler;
    }

    public void AddButtonPressedHandler(EventHandler handler)
    {
        buttonPressed += handler;
    }

    public void RemoveButtonPressedHandler(EventHandler handler)
    {
        buttonPressed -= handler;
    }

    public void AddValueChangingHandler(EventHandler handler)
    {
        valueChanging += handler;
    }

    public void RemoveValueChangingHandler(EventHandler handler)
    {
        valueChanging -= handler;
    }

    public void AddValueChangedHandler(EventHandler handler)
    {
        valueChanged += handler;
    }

    public void RemoveValueChangedHandler(EventHandler handler)
    {
        valueChanged -= handler;
    }

    protected void OnSelectionChanged(System.EventArgs e)
    {
        selectionChanged?.Invoke(this, e);
    }

    protected void OnButtonPressed(System.EventArgs e)
    {
        buttonPressed?.Invoke(this, e);
    }

    protected void OnValueChanging(System.EventArgs e)
    {
        valueChanging?.Invoke(this, e);
    }

    protected void OnValueChanged(System.EventArgs e)
    {
        valueChanged?.Invoke(this, e);
    }
}

static internal partial class FileDropHelper
{
    /// <summary>
    /// Only files directly in the folder are read, not subfolders. If reading fails, the error is
    /// logged and an empty list is passed on.
    /// </summary>
    static public ActionBase CreateActionFromFolder(string path, Project project, Module module, Window owner)
    {
        string[] files = new string[] {};

        try
        {
            files = Directory.GetFiles(path);
        }
        catch (Exception exception)
        {
            Loggers.App.Error(exception, @"Unable to read files from catalog path: {Path}", path);
        }

        return CreateActionFromPaths(files, path, true, project, module, owner);
    }

    static public ActionBase CreateActionFromFiles(string[] filePaths, Project project, Module module, Window owner)
    {
        return CreateActionFromPaths(filePaths, string.Empty, false, project, module, owner);
    }

    /// <summary>
    /// The extension is compared after lower-casing, so it must be given in lower case with its dot
    /// (".csv"). Only file names are returned, without directories.
    /// </summary>
    static private List<string> GetFileNamesWithExtension(IEnumerable<string> filePaths, string extension)
    {
        return ((from filePath in filePaths where Path.GetExtension(filePath).ToLower() == extension
                 select Path.GetFileName(filePath)) as IEnumerable<string>).ToList();
    }

    static private List<string> GetFileNamesWithExtensions(IEnumerable<string> filePaths, string[] extensions)
    {
        return ((from filePath in filePaths where Path.GetExtension(filePath).ToLower().IsOneOf(extensions)
                 select Path.GetFileName(filePath)) as IEnumerable<string>).ToList();
    }

    static private bool ContainsExtension(string[] filePaths, string extension)
    {
        return filePaths.Any(r => r == extension);
    }

    static private bool ContainsAnyExtension(string[] files, string[] extensions)
    {
        return files.Any(r => r.IsOneOf(extensions));
    }

    static private string GetFirstPath(string currentPath, List<string> items)
    {
        // This returns an empty string for a null or empty list. Otherwise it returns the first
        // name joined to currentPath.
        return items.IsListNullOrEmpty() ? string.Empty : Path.Combine(currentPath, items[0]);
    }

    static public void GetDragDropInfo(string[] paths, out string toolTip, out ImageSource image)
    {
        toolTip = null;
        image = null;

        var paths2 = new List<string>();

        for (int i = 0; i <= paths.Length - 1; i++)
        {
            // Shortcuts are replaced by their target paths before any extension is read.
            string resolvedPath = ShortcutHelper.ResolveShortcut(paths[i]);
            paths2.Add(resolvedPath);
        }

        var paths3 = paths2.Select(r => r.SafeGetExtension().ToLower()).Distinct();

        // Mixed types get only a warning tooltip and no image. Extensions are compared after
        // shortcuts are resolved, so a shortcut counts as the type of its target.
        if (paths3.Count() > 1)
        {
            toolTip = "Selected files have different file extensions";
            return;
        }

        // Every path is reduced to a single lower-cased extension first, so "a.CSV" and "b.csv"
        // count as one type and get the tooltip and image for ".csv".
        FileSystemActionHelper.GetFileDragDropInfoByExtension(paths3.First(), out toolTip, out image);
    }
}

internal sealed class WindowSizeSettings
{
    private Size windowSize = new Size("RemoteServer");

    public WindowSizeSettings()
    {

    }

    public Size GetWindowSize()
    {
        return windowSize;
    }

    public void SetWindowSize(Size value)
    {
        windowSize = value;
    }

    public void LoadWindowSize(XElement element)
    {
        GetWindowSize().Read(element);
    }

    public void SaveWindowSize(XElement element)
    {
        // The virtual screen dimensions are stored here, not the window's own size.
        // MatchesScreenSize compares against them on the next run.
        GetWindowSize().Width = (int)SystemParameters.VirtualScreenWidth;
        GetWindowSize().Height = (int)SystemParameters.VirtualScreenHeight;
        GetWindowSize().Save(element);
    }

    /// <summary>
    /// This is true when nothing was stored yet, or when the stored values equal the current
    /// virtual screen. A change in monitor layout makes it false.
    /// </summary>
    public bool MatchesScreenSize()
    {
        return GetWindowSize().IsEmpty
               || (GetWindowSize().Width == (int)SystemParameters.VirtualScreenWidth
                   && GetWindowSize().Height == (int)SystemParameters.VirtualScreenHeight);
    }
}

static internal class FileBrowserHelper
{
    static public string BrowseForItemPath(string path, Window owner)
    {
        // The path of the selected catalog item is returned. This is null on cancel, on error, or
        // when the result is not a catalog item.
        var result = ShowFileBrowser(ResultPicker.CreateWithDefaultFilter(path, owner));

        return (result?.Item2 as CatalogItemBase)?.FullPath;
    }

    static public string BrowseForCatalogItemPath(string path, Window owner)
    {

        var result = ShowFileBrowser(ResultPicker.CreateForMetric(path, owner));

        return (result?.Item2 as CatalogItemBase)?.FullPath;
    }

    /// <summary>
    ///     Select a directory in the file browser.
    /// </summary>
    /// <param name="path"> The default path to highlight. </param>
    /// <param name="owner"> The owner (parent) of the file browser. </param>
    /// <returns> The selected full path. </returns>
    static public string BrowseForDirectory(string path, Window owner)
    {
        try
        {
            object result;

            FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, owner), out result, path,
                ResourceStrings.ResolveString(548655629), ResourceStrings.ResolveString(548655662), null,
                false, false, true, string.Empty,
                ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), owner);

            var directory = result as CatalogDirectory;
            if (directory != null)
            {
                return directory.FullPath;
            }

            var str = result as string;
            // A string made only of spaces and slashes, such as "\\" or " / ", is taken to mean
            // the catalog root and is returned as "/".
            if (str != null && string.IsNullOrWhiteSpace(str.Trim(new char[] { ' ', '\\', '/' })))
            {
                return "/";
            }
        }
        catch (Exception exception)
        {
            ExceptionDialog.ShowException(exception, "Unable to open folder browser", owner);
            return null;
        }

        // Null is returned for a cancelled dialog or any result that is neither a directory nor a
        // root string.
        return null;
    }

    static public Tuple<string, object> ShowFileBrowser(ResultPicker picker)
    {
        // A null picker throws before the try block, so it reaches the caller instead of the error
        // dialog.
        System.ArgumentNullException.ThrowIfNull(picker, nameof(picker));

        try
        {
            CatalogFileBrowser browser = new CatalogFileBrowser(picker.GetShowAll(), picker.GetWindow());
            browser.SetResultTypeFilter(picker.GetFilter());

            object result;
            string path = FileBrowserDialog.ShowDialog(browser, out result, picker.GetSearchText(),
                ResourceStrings.ResolveString(548636988), ResourceStrings.ResolveString(548655555), null,
                false, true, true, string.Empty,
                ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), picker.GetWindow());

            return new Tuple<string, object>(path, result);
        }
        catch (Exception exception)
        {
            ExceptionDialog.ShowException(exception, "Unable to open folder browser", picker.GetWindow());
            return null;
        }
    }

    static public Tuple<string, object> ShowFileBrowser(string targetPath, Window owner)
    {
        return ShowFileBrowser(ResultPicker.CreateWithDefaultFilter(targetPath, owner));
    }

    static public Tuple<string, object> ShowFileBrowserForFiles(string targetPath, Window owner)
    {
        return ShowFileBrowser(ResultPicker.CreateForTypeFilter(targetPath, owner));
    }

    static public Tuple<string, object> ShowFileBrowserWithFilter(string targetPath, Window owner)
    {
        return ShowFileBrowser(ResultPicker.CreateWithFilter(targetPath, owner, new ResultPicker.ResultFilter(IsResultAccepted)));
    }

    /// <summary>
    ///     Select a directory in the file browser.
    /// </summary>
    /// <param name="path"> The default path to highlight. </param>
    /// <param name="owner"> The owner (parent) of the file browser. </param>
    /// <returns> The selected full path and object. </returns>
    static public Tuple<string, object> BrowseForDirectoryWithResult(string path, Window owner)
    {
        try
        {
            object result;

            FileBrowserDialog.ShowDialog(new CatalogFileBrowser(false, owner), out result, path,
                ResourceStrings.ResolveString(548655629), ResourceStrings.ResolveString(548655662), null,
                false, false, true, string.Empty,
                ResourceStrings.ResolveString(548617762), ResourceStrings.ResolveString(548657239), owner);

            var directory = result as CatalogDirectory;
            if (directory != null)
            {
                return new Tuple<string, object>(directory.FullPath, result);
            }

            var str = result as string;
            if (str != null && string.IsNullOrWhiteSpace(str.Trim(new char[] { ' ', '\\', '/' })))
            {
                return new Tuple<string, object>("/", result);
            }

            // Unlike BrowseForDirectory, the raw result is still returned here with a null path. A
            // null tuple comes back only when the dialog throws.
            return new Tuple<string, object>(null, result);
        }
        catch (Exception exception)
        {
            ExceptionDialog.ShowException(exception, "Unable to open folder browser", owner);
            return null;
        }
    }

    /// <summary>
    /// Every catalog result type except a folder is accepted.
    /// </summary>
    static internal bool IsResultAccepted(CatalogResultType checkResult)
    {
        return checkResult != CatalogResultType.Folder;
    }
}
