/*
 * Provides three UI helpers for choosing and browsing file locations. A small popup toggle button
 * offers three radio choices and an optional list of decimal presets. It reports what was picked
 * through private events that callers subscribe to with add and remove methods. A state holder
 * gathers everything a running file task needs and registers itself with a status view as soon as
 * it is built. A static router keeps a table from data connector type to a handler. BrowseAsync
 * uses that table to open the matching modal file browser dialog and return its string result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Disposable;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.DataDrivers.Dropbox;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// A 24 by 24 toggle whose popup holds three radio buttons and a collapsible preset list.
/// GetSelectedType reads the checked radio back as a TypifiedNumberType. A picked preset is exposed
/// through Value.
/// </summary>
internal sealed class TypifiedNumberEditor : PopupToggleButton
{
    /// <summary>
    /// Set only in CreateContent. GetSelectedType, SetSelectedType, SetChoices and the show and
    /// hide methods all dereference these controls, so they depend on the popup content having been
    /// created first.
    /// </summary>
    private RadioButton LocalOptionRadio;

    private RadioButton HttpOption;

    private RadioButton FtpOption;

    private HyperlinkSelector CloudOptionSelector;

    /// <summary>
    /// Text appended after each preset label. It is read only while SetChoices builds items, so
    /// changing it later does not relabel items already built.
    /// </summary>
    private string InputString = string.Empty;

    /// <summary>
    /// Format string passed to decimal.ToString for every preset. The empty default behaves like
    /// the general "G" format.
    /// </summary>
    private string NumericStringFormat = string.Empty;

    /// <summary>
    /// Both events are private. Outside code attaches through AddValueChanged, AddSelectionChanged
    /// and their Remove counterparts.
    /// </summary>
    private event EventHandler ValueChanged;

    private event EventHandler SelectionChanged;

    public TypifiedNumberEditor()
    {
        Width = 24;
        Height = 24;
        ToolTip = Localizer.Localize("Source or Destination");
    }

    /// <inheritdoc />
    protected override UIElement CreateContent()
    {
        // Each call builds new controls and reassigns the fields to them. Presets and checked
        // state applied to earlier controls stay with those earlier controls.
        var _sp = ControlFactory.CreateStackPanel(Orientation.Vertical,
                                                  null,
                                                  null,
                                                  HorizontalAlignment.Stretch,
                                                  VerticalAlignment.Stretch);

        // All three radios share one Checked handler. They have the same parent panel and no group
        // name, so WPF groups them: checking one unchecks the other two.
        LocalOptionRadio =
            ControlFactory.CreateRadioButton(
                Localizer.Localize("Local / Network drive"),
                new Thickness(5),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                LocalOrNetworkRadioChecked);

        _sp.Children.Add(LocalOptionRadio);

        // Collapsed until SetChoices receives at least one preset. The left margin of 20 indents
        // it under the first radio.
        CloudOptionSelector = new HyperlinkSelector
        {
            Margin = new(20, 5, 10, 5),
            Visibility = Visibility.Collapsed
        };

        CloudOptionSelector.LinkSelected += CloudOptionSelectorOnItemClicked;
        _sp.Children.Add(CloudOptionSelector);

        HttpOption =
            ControlFactory.CreateRadioButton(
                Localizer.Localize("HTTP / WebDAV link"),
                new Thickness(5),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                LocalOrNetworkRadioChecked);

        _sp.Children.Add(HttpOption);

        FtpOption =
            ControlFactory.CreateRadioButton(
                Localizer.Localize("FTP / SFTP link"),
                new Thickness(5),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                LocalOrNetworkRadioChecked);

        _sp.Children.Add(FtpOption);

        return _sp;
    }

    /// <summary>
    /// Runs on the Checked event of any of the three radios, including when code sets IsChecked, as
    /// SetSelectedType does. It does not look at which radio fired, so listeners must call
    /// GetSelectedType to learn the choice.
    /// </summary>
    private void LocalOrNetworkRadioChecked(object sender, RoutedEventArgs e)
    {
        Close();
        RaiseValueChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Picking a preset counts as the Number type. It stores the preset as Value and raises
    /// SelectionChanged rather than ValueChanged, so listeners can tell a preset pick from a plain
    /// radio change.
    /// </summary>
    private void CloudOptionSelectorOnItemClicked(object sender, ObjectEventArgs e)
    {
        SetSelectedType(TypifiedNumberType.Number);
        // The item object is the boxed decimal stored by SetChoices, so unboxing to decimal?
        // succeeds. An item carrying any other type would throw InvalidCastException here.
        Value = (decimal?)e.Object;

        Close();
        RaiseSelectionChanged(EventArgs.Empty);
    }

    public string GetSuffix()
    {
        return InputString;
    }

    public void SetSuffix(string suffix)
    {
        InputString = suffix;
    }

    public string GetFormat()
    {
        return NumericStringFormat;
    }

    public void SetFormat(string format)
    {
        NumericStringFormat = format;
    }

    /// <summary>
    /// Rebuilds the preset list. For example, connections {2.5}, format "0.00" and suffix "GB" give
    /// one item labelled "2.50 - GB" that carries 2.5. Set the format and suffix before calling
    /// this, because labels are fixed when it runs.
    /// </summary>
    public void SetChoices(decimal[] connections)
    {
        // A null array and an empty array are treated alike: the selector's items are set to null
        // and the selector is collapsed.
        var connected = !CollectionUtil.IsListNullOrEmpty(connections);

        if (connected)
        {
            var items = new List<HyperlinkSelectorItem>();

            foreach (var connection in connections)
                items.Add(new($"{connection.ToString(GetFormat(), CultureInfo.InvariantCulture)} - {GetSuffix()}",
                             null,
                             connection));

            CloudOptionSelector.SetItems(items);
        }
        else
            CloudOptionSelector.SetItems(null);

        WpfUtil.SetVisibility(connected, CloudOptionSelector);
    }

    /// <summary>
    /// Tests the first two radios in order and otherwise reports FirstValue, so it can return only
    /// these three values. The ! only silences the nullable warning; if IsChecked were null, .Value
    /// would throw.
    /// </summary>
    public TypifiedNumberType GetSelectedType()
    {
        if (LocalOptionRadio.IsChecked!.Value)
            return TypifiedNumberType.Number;

        if (HttpOption.IsChecked!.Value)
            return TypifiedNumberType.Parameter;

        return TypifiedNumberType.FirstValue;
    }

    /// <summary>
    /// Any value other than Number or Parameter checks the third radio, whether or not it is currently
    /// visible.
    /// </summary>
    public void SetSelectedType(TypifiedNumberType option)
    {
        if (option == TypifiedNumberType.Number)
            LocalOptionRadio.IsChecked = true;
        else if (option == TypifiedNumberType.Parameter)
            HttpOption.IsChecked = true;
        else
            FtpOption.IsChecked = true;
    }

    /// <summary>
    /// Assigned only when a preset is picked. Choosing a radio afterwards leaves the last preset
    /// value in place.
    /// </summary>
    public decimal? Value { get; private set; }

    /// <summary>
    /// Changes visibility only. A hidden third radio keeps its checked state, so GetSelectedType
    /// can still return FirstValue while it is collapsed.
    /// </summary>
    public void ShowThirdOption()
    {
        WpfUtil.SetVisibility(true, FtpOption);
    }

    public void HideThirdOption()
    {
        WpfUtil.SetVisibility(false, FtpOption);
    }

    public void AddValueChanged(EventHandler handler)
    {
        ValueChanged += handler;
    }

    public void RemoveValueChanged(EventHandler handler)
    {
        ValueChanged -= handler;
    }

    public void AddSelectionChanged(EventHandler handler)
    {
        SelectionChanged += handler;
    }

    public void RemoveSelectionChanged(EventHandler handler)
    {
        SelectionChanged -= handler;
    }

    /// <summary>
    ///     Fires the value changed event
    /// </summary>
    /// <param name="e"></param>
    protected void RaiseValueChanged(EventArgs e)
    {
        // With no subscribers the event field is null and the call does nothing.
        ValueChanged?.Invoke(this, e);
    }

    /// <summary>
    ///     Fires the selection changed event
    /// </summary>
    /// <param name="e"></param>
    protected void RaiseSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }
}

/// <summary>
///     Holds the state of a running file task
/// </summary>
internal sealed class FileTransferJob
{
    /// <summary>
    /// Plain storage behind the accessor pairs below, which add no checks. Each constructor calls
    /// registry.SetTask, so a null registry throws there.
    /// </summary>
    private FileTask task;

    private DropAction owner;

    private FileTaskWindowBase progressSink;

    private FileTaskStatusView registry;

    private CancellationTokenSource tokenSource;

    private ILocation secondaryLocation;

    /// <summary>
    /// No constructor sets this; only SetTargetLocation assigns it, so it is null until then.
    /// </summary>
    private ILocation targetLocation;

    private ILocation fallbackLocation;

    /// <summary>
    /// Stays empty unless the constructor taking a string argument supplies one.
    /// </summary>
    private string argument = string.Empty;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="task"></param>
    /// <param name="owner"></param>
    /// <param name="location"></param>
    /// <param name="secondaryLocation"></param>
    /// <param name="progressSink"></param>
    /// <param name="registry"></param>
    /// <param name="tokenSource"></param>
    public FileTransferJob(FileTask task,
                           DropAction owner,
                           ILocation location,
                           ILocation secondaryLocation,
                           FileTaskWindowBase progressSink,
                           FileTaskStatusView registry,
                           CancellationTokenSource tokenSource)
    {
        // Every field is assigned before the job registers itself, so the registry receives a job
        // whose getters already return the constructor values.
        SetFileTask(task);
        SetOwner(owner);
        Location = location;
        SetSecondaryLocation(secondaryLocation);
        SetProgressSink(progressSink);
        SetRegistry(registry);
        SetCancellationSource(tokenSource);

        // The other two constructors chain here, so this registration also runs for them before
        // their own extra field is stored.
        registry.SetTask(this);
    }

    public FileTransferJob(FileTask task,
                           DropAction owner,
                           ILocation location,
                           FileTaskWindowBase progressSink,
                           FileTaskStatusView registry,
                           CancellationTokenSource tokenSource,
                           string argument)
        : this(task, owner, location, null, progressSink, registry, tokenSource)
    {
        // Stored after the chained constructor has already registered the job. The SetTask call
        // below runs again once the argument is in place.
        SetArgument(argument);

        registry.SetTask(this);
    }

    public FileTransferJob(FileTask task,
                           DropAction owner,
                           ILocation location,
                           ILocation secondaryLocation,
                           FileTaskWindowBase progressSink,
                           FileTaskStatusView registry,
                           CancellationTokenSource tokenSource,
                           ILocation fallbackLocation)
        : this(task, owner, location, secondaryLocation, progressSink, registry, tokenSource)
    {
        // Same order as the argument constructor: the fallback is stored, then the job registers
        // again with it set.
        SetFallbackLocation(fallbackLocation);

        registry.SetTask(this);
    }

    public FileTask GetFileTask()
    {
        return task;
    }

    public void SetFileTask(FileTask value)
    {
        task = value;
    }

    public DropAction GetOwner()
    {
        return owner;
    }

    public void SetOwner(DropAction value)
    {
        owner = value;
    }

    public FileTaskWindowBase GetProgressSink()
    {
        return progressSink;
    }

    public void SetProgressSink(FileTaskWindowBase value)
    {
        progressSink = value;
    }

    public FileTaskStatusView GetRegistry()
    {
        return registry;
    }

    public void SetRegistry(FileTaskStatusView value)
    {
        registry = value;
    }

    public CancellationTokenSource GetCancellationSource()
    {
        return tokenSource;
    }

    public void SetCancellationSource(CancellationTokenSource value)
    {
        tokenSource = value;
    }

    /// <summary>
    /// Unlike the other values, this is an auto-property with a public getter and setter rather
    /// than a Get/Set method pair.
    /// </summary>
    public ILocation Location { get; set; }

    public ILocation GetSecondaryLocation()
    {
        return secondaryLocation;
    }

    public void SetSecondaryLocation(ILocation value)
    {
        secondaryLocation = value;
    }

    public string GetArgument()
    {
        return argument;
    }

    public void SetArgument(string value)
    {
        argument = value;
    }

    public ILocation GetTargetLocation()
    {
        return targetLocation;
    }

    public void SetTargetLocation(ILocation value)
    {
        targetLocation = value;
    }

    public ILocation GetFallbackLocation()
    {
        return fallbackLocation;
    }

    public void SetFallbackLocation(ILocation value)
    {
        fallbackLocation = value;
    }

    #region Methods

    public void CancelOperation()
    {
        // Does nothing when no token source was given. Otherwise it signals cancellation to every
        // holder of that source's token.
        GetCancellationSource()?.Cancel();
    }

    public void DismissTask()
    {
        // Forwards to the task's Dismiss when a task is set, and does nothing otherwise.
        GetFileTask()?.Dismiss();
    }

    #endregion
}

/// <summary>
/// Chooses a browse handler by the connector's exact runtime type. CanBrowse lets callers check
/// support before calling BrowseAsync.
/// </summary>
public static class FileBrowserRouter
{
    #region Static Members

    /// <summary>
    /// Mutable options object. Create returns a new instance, and each With method changes that
    /// same instance and returns it so calls can be chained.
    /// </summary>
    public sealed class BrowseOptions
    {
        #region Instance Members

        private string path;

        private string[] filters;

        private Window ownerWindow;

        /// <summary>
        /// File selection and navigation default to allowed. Path, filters and owner window default
        /// to null, and the title defaults to empty.
        /// </summary>
        private bool fileSelectionAllowed = true;

        private bool canNavigate = true;

        private string title = string.Empty;

        public BrowseOptions()
        {
        }

        public string GetPath()
        {
            return path;
        }

        public void SetPath(string value)
        {
            path = value;
        }

        public bool IsFileSelectionAllowed()
        {
            return fileSelectionAllowed;
        }

        public void SetFileSelectionAllowed(bool value)
        {
            fileSelectionAllowed = value;
        }

        public bool CanNavigate()
        {
            return canNavigate;
        }

        public void SetCanNavigate(bool value)
        {
            canNavigate = value;
        }

        public string[] GetFilters()
        {
            return filters;
        }

        public void SetFilters(string[] value)
        {
            filters = value;
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        public Window GetOwnerWindow()
        {
            return ownerWindow;
        }

        public void SetOwnerWindow(Window value)
        {
            ownerWindow = value;
        }

        public static BrowseOptions Create() { return new(); }

        public BrowseOptions WithPath(string locationString)
        {
            SetPath(locationString);

            return this;
        }

        public BrowseOptions WithTitle(string value)
        {
            SetTitle(value);

            return this;
        }

        public BrowseOptions WithoutNavigation()
        {
            SetCanNavigate(false);

            return this;
        }

        public BrowseOptions WithFilters(string[] fileMask)
        {
            SetFilters(fileMask);

            return this;
        }

        public BrowseOptions WithOwnerWindow(Window owner)
        {
            SetOwnerWindow(owner);

            return this;
        }

        public BrowseOptions WithFileSelection()
        {
            SetFileSelectionAllowed(true);

            return this;
        }

        public BrowseOptions WithoutFileSelection()
        {
            SetFileSelectionAllowed(false);

            return this;
        }

        #endregion
    }

    /// <summary>
    ///     The browse handlers keyed by connector type
    /// </summary>
    private static readonly Dictionary<Type, Func<DataConnectorBase, BrowseOptions, CancellationToken, Task<string>>>
        LocationTaskies;

    #endregion

    #region Constructors and Destructors

    static FileBrowserRouter()
    {
        // Dictionary.Add throws on a duplicate key, so each connector type can be registered only
        // once. Both S3 connector types share one handler.
        LocationTaskies =
            new();

        LocationTaskies.Add(typeof(AmazonS3CompatibleDataConnector), FileLocationTaskyS3Compatible);
        LocationTaskies.Add(typeof(AmazonS3DataConnector), FileLocationTaskyS3Compatible);

        LocationTaskies.Add(typeof(AzureBlobStorageDataConnector), FileLocationTaskyAzureBlobStorage);

        LocationTaskies.Add(typeof(OneDriveDataConnector), FileLocationTaskyOneDrive);

        LocationTaskies.Add(typeof(GoogleDriveDataConnector), FileLocationTaskyGoogleDrive);

        LocationTaskies.Add(typeof(SshDataConnector), FileLocationTaskySshFtp);

        LocationTaskies.Add(typeof(DropboxDataConnector), FileLocationTaskyDropbox);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Builds an SFTP client over the shared session pool, then opens or reuses a session before
    /// showing the browser. No start path or filters are passed, so those options are unused here.
    /// </summary>
    private static async Task<string> FileLocationTaskySshFtp(DataConnectorBase locationConnector,
                                                              BrowseOptions args,
                                                              CancellationToken cancellationToken)
    {
        // The using declarations dispose the cursor scope and the client only when the method
        // returns. That happens after the modal dialog closes, so the browser can use the client
        // for as long as it is open.
        using var busyCursor = BusyCursorScope.Begin();

        using DisposableContainer<SftpFilesBrowserClient> client =
            FilesBrowserClientFactory.Build(locationConnector as SshDataConnector, Global.FileSessionPool);

        // The one awaited step. It receives CancellationToken.None, so the cancellationToken
        // parameter does not affect session opening.
        var session = await client.Obj.GetOrOpenSession(CancellationToken.None);

        var fileBrowser = new SftpFileBrowser(client.Obj, session, args.IsFileSelectionAllowed(), null);

        // Called after the slow setup and just before the modal dialog opens.
        busyCursor.ApplyCursor();

        // ShowDialog blocks until the user closes the dialog, and its string result is returned
        // unchanged.
        var result = FileBrowserDialog.ShowDialog(fileBrowser,
                                                  args.GetTitle(),
                                                  null,
                                                  null,
                                                  null,
                                                  false,
                                                  args.IsFileSelectionAllowed(),
                                                  args.CanNavigate(),
                                                  string.Empty,
                                                  args.GetOwnerWindow());

        return result;
    }

    /// <summary>
    /// Browser creation is awaited with the caller's token and receives the start path and
    /// selection flag. Filters are not passed.
    /// </summary>
    private static async Task<string> FileLocationTaskyGoogleDrive(DataConnectorBase locationConnector,
                                                                   BrowseOptions args,
                                                                   CancellationToken cancellationToken)
    {
        // As in the SFTP handler, this scope is disposed only after the dialog returns.
        using var busyCursor = BusyCursorScope.Begin();

        var fileBrowser =
            await GoogleDriveFileBrowser.CreateForGoogleDriveActions(locationConnector as GoogleDriveDataConnector,
                                                                     args.GetPath(),
                                                                     args.IsFileSelectionAllowed(),
                                                                     cancellationToken);

        busyCursor.ApplyCursor();

        return FileBrowserDialog.ShowDialog(fileBrowser,
                                            args.GetTitle(),
                                            null,
                                            null,
                                            null,
                                            false,
                                            args.IsFileSelectionAllowed(),
                                            args.CanNavigate(),
                                            string.Empty,
                                            args.GetOwnerWindow());
    }

    /// <summary>
    /// The S3 browser gets the shared pool, the start path, the selection flag and the filters. No
    /// other handler passes filters.
    /// </summary>
    private static Task<string> FileLocationTaskyS3Compatible(DataConnectorBase locationConnector,
                                                              BrowseOptions args,
                                                              CancellationToken cancellationToken)
    {
        // A blank path shows an error and returns null without opening a
        // browser.
        if (string.IsNullOrWhiteSpace(args.GetPath()))
        {
            MessageDialogs.ShowError(Localizer.Localize<FileBrowserDialog>("Parameter <args.LocationString> is not set"));

            return Task.FromResult<string>(null);
        }

        // The as cast yields null for a connector that is not an AmazonS3CompatibleDataConnector.
        // The constructor receives whatever the cast produced.
        var fileBrowser =
            new S3FileBrowser(locationConnector as AmazonS3CompatibleDataConnector,
                              Global.FileSessionPool,
                              args.GetPath(),
                              args.IsFileSelectionAllowed(),
                              args.GetFilters());

        var result = FileBrowserDialog.ShowDialog(fileBrowser,
                                                  args.GetTitle(),
                                                  null,
                                                  null,
                                                  null,
                                                  false,
                                                  args.IsFileSelectionAllowed(),
                                                  args.CanNavigate(),
                                                  string.Empty,
                                                  args.GetOwnerWindow());

        // Wrapped in an already completed task to fit the handler signature. The dialog has
        // already run synchronously on the calling thread.
        return Task.FromResult(result);
    }

    /// <summary>
    /// Same steps as the S3 handler, minus the blank path check and the filters. It has no cursor
    /// scope and nothing awaited.
    /// </summary>
    private static Task<string> FileLocationTaskyAzureBlobStorage(DataConnectorBase locationConnector,
                                                                  BrowseOptions args,
                                                                  CancellationToken cancellationToken)
    {
        var fileBrowser =
            new AzureBlobStorageFileBrowser(locationConnector as AzureBlobStorageDataConnector,
                                            Global.FileSessionPool,
                                            args.GetPath(),
                                            args.IsFileSelectionAllowed());

        var result = FileBrowserDialog.ShowDialog(fileBrowser,
                                                  args.GetTitle(),
                                                  null,
                                                  null,
                                                  null,
                                                  false,
                                                  args.IsFileSelectionAllowed(),
                                                  args.CanNavigate(),
                                                  string.Empty,
                                                  args.GetOwnerWindow());

        return Task.FromResult(result);
    }

    /// <summary>
    /// Only the selection flag reaches this browser. Neither the start path nor the filters are
    /// used.
    /// </summary>
    private static Task<string> FileLocationTaskyOneDrive(DataConnectorBase locationConnector,
                                                          BrowseOptions args,
                                                          CancellationToken cancellationToken)
    {
        return Task.FromResult(FileBrowserDialog.ShowDialog(
                                                            new OneDriveFileBrowser(locationConnector as OneDriveDataConnector,
                                                                                    Global.FileSessionPool,
                                                                                    args.IsFileSelectionAllowed()),
                                                            args.GetTitle(),
                                                            null,
                                                            null,
                                                            null,
                                                            false,
                                                            args.IsFileSelectionAllowed(),
                                                            args.CanNavigate(),
                                                            string.Empty,
                                                            args.GetOwnerWindow()));
    }

    /// <summary>
    /// Builds the browser from the connector, the shared session pool and the selection flag. Path
    /// and filters are ignored.
    /// </summary>
    private static Task<string> FileLocationTaskyDropbox(DataConnectorBase locationConnector,
                                                         BrowseOptions args,
                                                         CancellationToken cancellationToken)
    {
        var fileBrowser =
            new DropboxFileBrowser(locationConnector as DropboxDataConnector,
                                   Global.FileSessionPool,
                                   args.IsFileSelectionAllowed());

        var result = FileBrowserDialog.ShowDialog(fileBrowser,
                                                  args.GetTitle(),
                                                  null,
                                                  null,
                                                  null,
                                                  false,
                                                  args.IsFileSelectionAllowed(),
                                                  args.CanNavigate(),
                                                  string.Empty,
                                                  args.GetOwnerWindow());

        return Task.FromResult(result);
    }

    /// <summary>
    /// Looks up the connector's exact runtime type. A subclass of a registered connector is not
    /// found and ends at the exception below. taskArgs is not checked here, and every handler reads
    /// it straight away.
    /// </summary>
    public static async Task<string> BrowseAsync(DataConnectorBase locationConnector,
                                                 BrowseOptions taskArgs,
                                                 CancellationToken cancellationToken)
    {
        if (locationConnector is null)
            throw new ArgumentNullException($"Parameter <{nameof(locationConnector)}> is null");

        if (LocationTaskies.TryGetValue(locationConnector.GetType(), out var taskFunc))
        {
            // Synchronous handlers return completed tasks, so this await finishes at once after
            // their dialog has closed.
            var r = await taskFunc(locationConnector, taskArgs, cancellationToken);

            return r;
        }

        // Thrown for any connector type missing from the table. Callers can avoid it by asking
        // CanBrowse first.
        throw new Exception($"{nameof(LocationTaskies)} does not contain a key for {locationConnector.GetType().Name}");
    }

    public static bool CanBrowse(DataConnectorBase locationConnector)
    {
        // Uses the same exact-type lookup as BrowseAsync, so the two always agree. A null
        // connector throws NullReferenceException from GetType.
        return LocationTaskies.ContainsKey(locationConnector.GetType());
    }

    #endregion
}
