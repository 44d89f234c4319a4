/*
 * Builds the panel that shows one runtime event: a bordered grid with an icon, the message text,
 * an optional second row with location and project links, whatever a subclass adds through
 * ExtendLayout, and a copy-to-clipboard button spanning all rows. Clicks on the links do not act
 * directly; they raise one of the handler chains, which hosts fill through the Add and Remove
 * methods. Those methods update the delegate fields with a compare-and-swap loop, so concurrent
 * subscriptions are not lost. The display target decides which rows appear and whether a location
 * click opens an external application or selects an action or module in the active project.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Layout user control for a <c>RuntimeEvent</c> to appear on the Sidebar diagnostics,
/// in the errors dialog and on the launcher.
/// </summary>
internal abstract class RuntimeEventPanelBase : UserControl
{
    /// <summary>
    /// The event being shown. InitializeLayout sets it, and the click handlers read it later.
    /// </summary>
    private RuntimeEvent _Event;

    /// <summary>
    /// Where the panel is shown. It decides the message height, which rows appear and how location
    /// clicks navigate.
    /// </summary>
    private ErrorDisplayTarget _Target;

    /// <summary>
    /// Project used to test whether the event belongs to it and to resolve actions and modules when
    /// a location is clicked.
    /// </summary>
    protected Project ActiveProject;

    /// <summary>
    /// Folder where ExternalApplicationNavigation writes input state files.
    /// </summary>
    protected string SaveFolder = string.Empty;

    /// <summary>
    /// Delegate chains for the four notifications. Each is changed only through its Add and Remove
    /// methods and read once per raise.
    /// </summary>
    private ObjectEventHandler<ActionBase> _ActionHandler;

    private ObjectEventHandler<Morph.CSContracts.Module> _ModuleHandler;

    private ObjectEventHandler<Tuple<string, string>> _MessageHandler;

    private ObjectEventHandler<Tuple<string, InputState>> _InputHandler;

    public RuntimeEventPanelBase(RuntimeEvent runtimeEvent, ErrorDisplayTarget target, Project project, string path)
    {
        // The layout is built during construction, so the subclass GetIcon and ExtendLayout
        // overrides run before the subclass constructor body.
        this.InitializeLayout(runtimeEvent, target, project, path);
    }

    public RuntimeEvent GetErrorEvent()
    {
        return _Event;
    }

    private void SetErrorEvent(RuntimeEvent value)
    {
        _Event = value;
    }

    public ErrorDisplayTarget GetViewKind()
    {
        return _Target;
    }

    private void SetViewKind(ErrorDisplayTarget value)
    {
        _Target = value;
    }

    /// <summary>
    /// Icon for the first column, requested once per layout build.
    /// </summary>
    protected abstract ImageSource GetIcon();

    /// <summary>
    /// Hook that runs after the standard rows and before the copy button, so rows added here fall
    /// inside that button's row span.
    /// </summary>
    protected virtual void ExtendLayout(Grid layoutGrid)
    {
    }

    /// <summary>
    /// Can be called again to rebuild the panel. Each call replaces Content with a new grid. The
    /// event, target, project and folder are set first because the layout reads them.
    /// </summary>
    public void InitializeLayout(RuntimeEvent runtimeEvent, ErrorDisplayTarget target, Project project, string path)
    {
        SetErrorEvent(runtimeEvent);
        SetViewKind(target);
        ActiveProject = project;
        SaveFolder = path;

        var layoutGrid = new Grid { Margin = new Thickness(3) };

        // Three columns: the icon, the message taking the remaining width, and the copy button.
        WpfUtil.AddGridColumns(layoutGrid,
            new GridLength(0, GridUnitType.Auto),
            new GridLength(1, GridUnitType.Star),
            new GridLength(0, GridUnitType.Auto));

        WpfUtil.AddGridRow(layoutGrid);

        // Warnings get the warning background and style; every other event gets the error ones.
        Content = runtimeEvent is Warning
            ? ControlFactory.CreateBorder(layoutGrid, "WarnBackground", "Warning", null, null, null, null)
            : ControlFactory.CreateBorder(layoutGrid, "ErrorBackground", "Error", null, null, null, null);

        WpfUtil.AddToGrid(
            ControlFactory.CreateImage(
                GetIcon(),
                16,
                16,
                new Thickness(5, 7, 5, 5),
                HorizontalAlignment.Left,
                VerticalAlignment.Top,
                null),
            layoutGrid,
            0, 0, 1, 1);

        var messageText = ControlFactory.CreateTextBlock(
            GetErrorEvent().Message,
            new Thickness(5, 7, 5, 5),
            HorizontalAlignment.Stretch,
            VerticalAlignment.Top,
            true,
            true,
            false,
            null,
            null);

        // In the sidebar, long messages are capped at a fixed height to keep the entry compact.
        if (GetViewKind() == ErrorDisplayTarget.Sidebar)
        {
            messageText.MaxHeight = 45;
        }

        WpfUtil.AddToGrid(messageText, layoutGrid, 1, 0, 1, 1);

        // The location row appears only in the errors dialog or on the launcher, and only when the
        // event has a location.
        var showLocation = HelperUtil.IsOneOf(GetViewKind(), ErrorDisplayTarget.ErrorsDialog, ErrorDisplayTarget.Launcher) &&
                           GetErrorEvent().Location != null;

        // Events that are not in the active project always get the second row.
        var locationNotInProject = !GetErrorEvent().IsInProject(ActiveProject);

        // Whether to show a second row that includes the optional
        // project location if this RuntimeEvent instance has one
        // and the Project Path if this RuntimeEvent instance has one.

        if (showLocation || locationNotInProject)
        {
            WpfUtil.AddGridRow(layoutGrid);

            var runtimeEventGrid = new Grid();

            WpfUtil.AddGridColumns(runtimeEventGrid,
                new GridLength(0, GridUnitType.Auto),
                new GridLength(1, GridUnitType.Star));

            // The nested grid sits under the message, in column 1 of the newly added last row.
            WpfUtil.AddToGrid(runtimeEventGrid, layoutGrid, 1, layoutGrid.RowDefinitions.Count - 1, 1, 1);

            var projectPath = GetErrorEvent().GetProjectPath();

            if (showLocation)
            {
                // Add the optional Project Location (which can itself be inline or module/action).

                WpfUtil.AddGridRow(runtimeEventGrid);

                WpfUtil.AddToGrid(
                    ControlFactory.CreateTextBlock("Location:", new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
                    runtimeEventGrid, 0, 0, 1, 1);

                // A link is shown only when the location is navigable and the event has a project
                // path; otherwise the description is plain text. The link's Tag carries the
                // location to ProjectLocationClicked.
                if (GetErrorEvent().Location is NavigableLocation && !string.IsNullOrEmpty(projectPath))
                {
                    WpfUtil.AddToGrid(
                        ControlFactory.CreateLinkTextBlock(
                            GetErrorEvent().Location.Description,
                            new Thickness(0, 5, 5, 5),
                            ProjectLocationClicked,
                            HorizontalAlignment.Left,
                            VerticalAlignment.Center,
                            null,
                            GetErrorEvent().Location,
                            true,
                            true,
                            null),
                        runtimeEventGrid, 1, 0, 1, 1);
                }
                else
                {
                    WpfUtil.AddToGrid(
                        ControlFactory.CreateTextBlock(GetErrorEvent().Location.Description, new Thickness(0, 5, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null),
                        runtimeEventGrid, 1, 0, 1, 1);
                }
            }

            // Add the Project Path

            if (locationNotInProject || GetViewKind() == ErrorDisplayTarget.Launcher)
            {
                // The project row is shown for events outside the project and always on the
                // launcher, but only with a non-empty path. It takes the next row of the nested
                // grid, after the location row when that row exists.
                if (!string.IsNullOrEmpty(projectPath))
                {
                    WpfUtil.AddGridRow(runtimeEventGrid);

                    WpfUtil.AddToGrid(
                        ControlFactory.CreateTextBlock("Project:", new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
                        runtimeEventGrid, 0, runtimeEventGrid.RowDefinitions.Count - 1, 1, 1);

                    // Shows only the file name; the full path travels in the link's Tag to
                    // ProjectFileClicked.
                    WpfUtil.AddToGrid(
                        ControlFactory.CreateLinkTextBlock(
                            FileSystemUtil.SafeGetFileName(projectPath),
                            new Thickness(0, 5, 5, 5),
                            ProjectFileClicked,
                            HorizontalAlignment.Left,
                            VerticalAlignment.Center,
                            null,
                            projectPath,
                            true,
                            true,
                            null),
                        runtimeEventGrid, 1, runtimeEventGrid.RowDefinitions.Count - 1, 1, 1);
                }
            }
        }

        // Runs before the copy button below is added. That button goes in column 2 and spans every
        // row counted at that point, including subclass rows. Its tooltip key includes the event
        // type's lowercased name.
        ExtendLayout(layoutGrid);

        // Add the copy to clipboard icon button.

        WpfUtil.AddToGrid(
            ControlFactory.CreateImageButton(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548577185)),
                "RuntimeEventLayout" + GetErrorEvent().GetType().Name.ToLower() + "CopyToClipboardTip",
                24,
                24,
                16,
                16,
                new Thickness(5, 3, 0, 5),
                new Thickness(0),
                null,
                true,
                HorizontalAlignment.Left,
                VerticalAlignment.Top,
                null,
                null,
                CopyToClipboardClicked),
            layoutGrid, 2, 0, 1, layoutGrid.RowDefinitions.Count);
    }

    private void ProjectLocationClicked(object sender, RoutedEventArgs e)
    {
        // The Tag was set to the location when the link was created.
        var location = (Location)((LinkTextBlock)sender).Tag;

        // On the launcher, or for events outside the active project, a navigable location opens in
        // an external application. Otherwise actions and modules are resolved in the active
        // project.
        if ((GetViewKind() == ErrorDisplayTarget.Launcher || !GetErrorEvent().IsInProject(ActiveProject)) &&
            location is NavigableLocation navigable)
        {
            ExternalApplicationNavigation(navigable);
        }
        else if (location is ActionLocation actionLocation)
        {
            // Nothing is raised when the action is not found in the active project.
            var action = actionLocation.FindAction(ActiveProject);

            if (action != null)
            {
                RaiseActionChanged(action);
            }
        }
        else if (location is ModuleLocation moduleLocation)
        {
            // Nothing is raised when the module is not found in the active project.
            var module = moduleLocation.FindModule(ActiveProject);

            if (module != null)
            {
                RaiseModuleChanged(module);
            }
        }
    }

    private void ExternalApplicationNavigation(NavigableLocation navigable)
    {
        // A null location does nothing.
        if (navigable == null)
        {
            return;
        }

        try
        {
            string path = null;

            var moduleName = string.Empty;

            var tableName = string.Empty;

            // Stays -1 unless the location is an action location.
            var actionPosition = -1;

            if (navigable is ModuleLocation moduleLocation)
            {
                moduleName = moduleLocation.ModuleName;
            }
            else if (navigable is ActionLocation actionLocation)
            {
                moduleName = actionLocation.ModuleName;

                tableName = actionLocation.TableName;

                actionPosition = actionLocation.Position;
            }

            // Without a module name, no state file is written and path stays null, so only the
            // project path is sent.
            if (!string.IsNullOrEmpty(moduleName))
            {
                var state = new InputState
                {
                    ModuleName = moduleName,
                    TableName = tableName,
                    ActionPosition = actionPosition
                };

                // A new GUID in the file name gives each click its own state file in SaveFolder.
                var filePath = Path.Combine(SaveFolder, $"{ResourceStrings.ResolveString(548475303)}{Guid.NewGuid()}");

                state.SaveFile(filePath);

                // The argument is a resolved prefix followed by the file path, passed through
                // StringUtil.WrapIfContains with two resolved strings.
                path = ResourceStrings.ResolveString(548475221) + StringUtil.WrapIfContains(filePath, ResourceStrings.ResolveString(548604189), ResourceStrings.ResolveString(548548904));
            }

            // Hosts receive the project path and the optional state-file argument.
            RaiseMessage(navigable.ProjectPath, path);
        }
        catch (Exception e)
        {
            // Any failure, such as writing the state file, is shown in an error dialog, and no
            // message is raised.
            MessageDialogs.ShowError($"Error creating encoded file argument for external application navigation: {e.Message}", this);
        }
    }

    private void ProjectFileClicked(object sender, RoutedEventArgs e)
    {
        var projectPath = (string)((LinkTextBlock)sender).Tag;

        // An empty Tag raises nothing.
        if (string.IsNullOrEmpty(projectPath))
        {
            return;
        }

        // Plain project links write no state file, so the second tuple item is null.
        RaiseMessage(projectPath, null);
    }

    private void CopyToClipboardClicked(object sender, RoutedEventArgs e)
    {
        // Copies the event's full ToString text, not just the displayed message.
        ClipboardHelper.Copy(GetErrorEvent().ToString(), this);
    }

    public void AddActionHandler(ObjectEventHandler<ActionBase> handler)
    {
        // Lock-free add. It reads the field, builds a combined delegate and swaps it in only if
        // the field still holds the value it read. If another thread changed the field, it retries
        // with the new value, so no subscription is lost.
        var current = _ActionHandler;

        ObjectEventHandler<ActionBase> previous;

        do
        {
            previous = current;

            var combined = previous + handler;

            // CompareExchange returns the value it found; when that equals previous, the swap took
            // place.
            current = Interlocked.CompareExchange(ref _ActionHandler, combined, previous);
        }
        while ((object)current != previous);
    }

    public void RemoveActionHandler(ObjectEventHandler<ActionBase> handler)
    {
        var current = _ActionHandler;

        ObjectEventHandler<ActionBase> previous;

        do
        {
            previous = current;

            // Delegate subtraction builds a new chain without the last occurrence of handler.
            // Removing a handler that is not registered leaves the chain as it was, and removing
            // the only one leaves null.
            var removed = previous - handler;

            current = Interlocked.CompareExchange(ref _ActionHandler, removed, previous);
        }
        while ((object)current != previous);
    }

    public void AddModuleHandler(ObjectEventHandler<Morph.CSContracts.Module> handler)
    {
        // Same compare-and-swap loop as AddActionHandler, for the module chain.
        var current = _ModuleHandler;

        ObjectEventHandler<Morph.CSContracts.Module> previous;

        do
        {
            previous = current;

            var combined = previous + handler;

            current = Interlocked.CompareExchange(ref _ModuleHandler, combined, previous);
        }
        while ((object)current != previous);
    }

    public void RemoveModuleHandler(ObjectEventHandler<Morph.CSContracts.Module> handler)
    {
        // Same loop as RemoveActionHandler, for the module chain.
        var current = _ModuleHandler;

        ObjectEventHandler<Morph.CSContracts.Module> previous;

        do
        {
            previous = current;

            var removed = previous - handler;

            current = Interlocked.CompareExchange(ref _ModuleHandler, removed, previous);
        }
        while ((object)current != previous);
    }

    public void AddMessageHandler(ObjectEventHandler<Tuple<string, string>> handler)
    {
        // Same compare-and-swap loop as AddActionHandler, for the message chain.
        var current = _MessageHandler;

        ObjectEventHandler<Tuple<string, string>> previous;

        do
        {
            previous = current;

            var combined = previous + handler;

            current = Interlocked.CompareExchange(ref _MessageHandler, combined, previous);
        }
        while ((object)current != previous);
    }

    public void RemoveMessageHandler(ObjectEventHandler<Tuple<string, string>> handler)
    {
        // Same loop as RemoveActionHandler, for the message chain.
        var current = _MessageHandler;

        ObjectEventHandler<Tuple<string, string>> previous;

        do
        {
            previous = current;

            var removed = previous - handler;

            current = Interlocked.CompareExchange(ref _MessageHandler, removed, previous);
        }
        while ((object)current != previous);
    }

    public void AddInputHandler(ObjectEventHandler<Tuple<string, InputState>> handler)
    {
        // Same compare-and-swap loop as AddActionHandler, for the input chain.
        var current = _InputHandler;

        ObjectEventHandler<Tuple<string, InputState>> previous;

        do
        {
            previous = current;

            var combined = previous + handler;

            current = Interlocked.CompareExchange(ref _InputHandler, combined, previous);
        }
        while ((object)current != previous);
    }

    public void RemoveInputHandler(ObjectEventHandler<Tuple<string, InputState>> handler)
    {
        // Same loop as RemoveActionHandler, for the input chain.
        var current = _InputHandler;

        ObjectEventHandler<Tuple<string, InputState>> previous;

        do
        {
            previous = current;

            var removed = previous - handler;

            current = Interlocked.CompareExchange(ref _InputHandler, removed, previous);
        }
        while ((object)current != previous);
    }

    protected virtual void RaiseActionChanged(ObjectEventArgs<ActionBase> e)
    {
        // Reads the field once; with no subscribers, nothing happens.
        _ActionHandler?.Invoke(this, e);
    }

    protected virtual void RaiseActionChanged(ActionBase action)
    {
        // Called when a location click resolves an action in the active project.
        RaiseActionChanged(new ObjectEventArgs<ActionBase>(action));
    }

    protected virtual void RaiseModuleChanged(ObjectEventArgs<Morph.CSContracts.Module> e)
    {
        _ModuleHandler?.Invoke(this, e);
    }

    protected virtual void RaiseModuleChanged(Morph.CSContracts.Module module)
    {
        // Called when a location click resolves a module in the active project.
        RaiseModuleChanged(new ObjectEventArgs<Morph.CSContracts.Module>(module));
    }

    protected virtual void RaiseMessage(ObjectEventArgs<Tuple<string, string>> args)
    {
        _MessageHandler?.Invoke(this, args);
    }

    protected virtual void RaiseMessage(string arguments, string fileToEncodeInState)
    {
        // Item1 is the argument text, a project path; Item2 is the optional state-file argument
        // and may be null.
        RaiseMessage(new ObjectEventArgs<Tuple<string, string>>(new Tuple<string, string>(arguments, fileToEncodeInState)));
    }

    protected virtual void RaiseInputChanged(ObjectEventArgs<Tuple<string, InputState>> args)
    {
        // Nothing in this class calls this; subclasses can raise input changes through it.
        _InputHandler?.Invoke(this, args);
    }
}
