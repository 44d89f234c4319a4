/*
 * Hosts a WPF control for choosing between a file-based and a server-based data connector
 * repository and for managing the connectors in it through an embedded list control. The view
 * follows the static DataConnectorRepositoryManager: its Loaded, Loading and Error events call
 * ShowDataConnectors, ShowProgress or ShowError. Those methods set the _isLoading and _isError
 * flags, and SetAvailabilityOfControls turns the flags into visibility and list permissions. The
 * list control does no repository work itself; it calls back into this class to read, create,
 * configure, remove and paste connectors. ReadSettings and SaveSettings move the repository choice
 * to and from the global configuration, and Close removes the handlers added in OnInitialized.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.ServerLink;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors;

internal partial class SharedDataConnectorsControl
{
    #region Private Fields

    /// <summary>
    /// Only ShowError sets this and only ShowProgress sets _isLoading, and each of the three Show
    /// methods clears the other flag, so at most one of the two is true at a time.
    /// </summary>
    private bool _isError;
    private bool _isLoading;
    /// <summary>
    /// Holds a name passed to Select before connectors could be shown; the next ShowDataConnectors
    /// applies it and it is then reset to empty.
    /// </summary>
    private string _selectedName = string.Empty;

    #endregion

    #region Constructor

    public SharedDataConnectorsControl()
    {
        // In the designer the method returns before InitializeComponent, so no named element
        // exists at design time.
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        InitializeComponent();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Set to true by every successful create, configure, remove or paste, and by every repository
    /// switch; nothing in this class resets it.
    /// </summary>
    public bool HasChanges { get; private set; }
    public Action SelectionChangedCallback { get; set; }

    #endregion

    #region Event Handling

    /// <summary>
    /// Wires the list callbacks first, then matches the view to whatever state the manager is
    /// already in. If the manager is neither loaded, loading nor in error, none of the three views
    /// is chosen here.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
        InitializeListControl();
        Global.RecentRepositoriesManager.AddMenu(btnBrowse.GetMenu().Items);
        Global.RecentRepositoriesManager.MenuClick += recentRepositoriesManager_MenuClick;
        // Loaded is tested before Loading and Error, so it wins if more than one flag is set.
        if (DataConnectorRepositoryManager.IsLoaded)
        {
            ShowDataConnectors(_selectedName);
            _selectedName = string.Empty;
        }
        else if (DataConnectorRepositoryManager.IsLoading)
        {
            ShowProgress();
        }
        else if (DataConnectorRepositoryManager.IsError)
        {
            ShowError(DataConnectorRepositoryManager.Exception);
        }
        ctlServerLink.Initialize();
        SubscribeRepositoryEvents();
        ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);
        base.OnInitialized(e);
    }

    private void serverLinkManager_StatusChanged(object sender, EventArgs e)
    {
        // Reacts only when the link becomes Connected while server mode is selected; the
        // repository is then reconnected so it loads from the server.
        if (ServerLinkManager.GetConnectionState() == ConnectionState.Connected && UseServerRepository)
        {
            //try reconnecting to server repository
            Reconnect();
        }
    }

    private void dataConnectorRepositoryManager_Loaded(object sender, EventArgs e)
    {
        // Like OnInitialized, this consumes and clears a pending selection.
        ShowDataConnectors(_selectedName);
        _selectedName = string.Empty;
    }

    private void dataConnectorRepositoryManager_Error(object sender, EventArgs e)
    {
        ShowError(DataConnectorRepositoryManager.Exception);
    }

    private void dataConnectorRepositoryManager_Loading(object sender, EventArgs e)
    {
        ShowProgress();
    }

    #endregion


    private void InitializeListControl()
    {
        ctlList.GetDataConnectorsCallback = GetDataConnectors;
        ctlList.BeforeChangeCallback = CheckPassword;
        ctlList.CreateDataConnectorCallback = CreateDataConnector;
        ctlList.ConfigureDataConnectorCallback = ConfigureDataConnector;
        ctlList.RemoveDataConnectorCallback = RemoveDataConnector;
        ctlList.PasteDataConnectorCallback = PasteDataConnector;
        // Refresh in the list goes to Reconnect, which first copies the current mode and file name
        // from the UI into the manager.
        ctlList.RefreshCallback = Reconnect;
        ctlList.SelectionChangedCallback = HandleSelectionChanged;
    }

    private DataConnectorCollection GetDataConnectors()
    {
        return DataConnectorRepositoryManager.SafeGetDataConnectorCollection();
    }

    /// <summary>
    /// The mode and file name are copied into the manager before Connect, so the manager uses what
    /// the UI shows. In server mode with a Failed link, the server reconnect is awaited first so
    /// that Connect runs against a live link.
    /// </summary>
    private async void Reconnect()
    {
        DataConnectorRepositoryManager.UseServerRepository = UseServerRepository;
        DataConnectorRepositoryManager.RepositoryFileName = RepositoryFileName;
        //order of connecting is very important!
        if (DataConnectorRepositoryManager.UseServerRepository && ServerLinkManager.GetConnectionState() == ConnectionState.Failed)
        {
            //try reconnecting
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
        }
        DataConnectorRepositoryManager.Connect();
    }

    private bool CheckPassword()
    {
        // The list uses this as its before-change check; the owning window is passed on as the
        // dialog owner.
        return DataConnectorRepositoryManager.CheckPassword(Window.GetWindow(this));
    }

    private DataConnectorBase CreateDataConnector(ConnectorDefinition mapping)
    {
        // The dialog returns null when it is cancelled, and HasChanges is then left unchanged.
        DataConnectorBase dataConnector = DataConnectorEditDialog.ShowCreateDialog(mapping, Window.GetWindow(this));
        if (dataConnector != null)
            HasChanges = true;
        return dataConnector;
    }

    private bool ConfigureDataConnector(DataConnectorBase dataConnector, Func<bool> beforeChangeCallback)
    {
        // A non-null result from the edit dialog means the edit was accepted. The before-change
        // callback is handed on so the dialog can run the password check itself.
        bool isChanged = DataConnectorEditDialog.ShowEditDialog(dataConnector, beforeChangeCallback, Window.GetWindow(this)) != null;
        if (isChanged)
            HasChanges = true;
        return isChanged;
    }

    private bool RemoveDataConnector(DataConnectorBase dataConnector)
    {
        // On failure, an AggregateException is replaced by its first inner exception so the dialog
        // shows the underlying error. The method then returns false and leaves HasChanges
        // unchanged.
        try
        {
            DataConnectorRepositoryManager.Remove(dataConnector);
            Loggers.Ui.Debug("{Source}: Removed {DataConnector}", nameof(SharedDataConnectorsControl), dataConnector.Name);
            HasChanges = true;
            return true;
        }
        catch (Exception ex)
        {
            if (ex is AggregateException ae)
            {
                ex = ae.InnerExceptions[0];
            }
            ExceptionDialog.ShowException(ex, Localize("Failed to remove data connector"), Window.GetWindow(this));
            return false;
        }
    }

    private bool PasteDataConnector(DataConnectorBase dataConnector)
    {
        // Uses the same error handling as RemoveDataConnector, with Add in place of Remove.
        try
        {
            DataConnectorRepositoryManager.Add(dataConnector);
            Loggers.Ui.Debug("{Source}: Pasted {DataConnector}", nameof(SharedDataConnectorsControl), dataConnector.Name);
            HasChanges = true;
            return true;
        }
        catch (Exception ex)
        {
            if (ex is AggregateException ae)
            {
                ex = ae.InnerExceptions[0];
            }
            ExceptionDialog.ShowException(ex, Localize("Failed to paste data connector"), Window.GetWindow(this));
            return false;
        }
    }

    private void HandleSelectionChanged()
    {
        SelectionChangedCallback?.Invoke();
    }

    /// <summary>
    /// Both flags are cleared before SetAvailabilityOfControls so the list becomes visible. An
    /// empty selectedName is passed when no selection is pending.
    /// </summary>
    private void ShowDataConnectors(string selectedName)
    {
        _isLoading = false;
        _isError = false;
        SetAvailabilityOfControls();
        lblError.ShowError(null, null, string.Empty);

        ctlList.ShowDataConnectors();
        ctlList.Select(selectedName);
    }

    private void ShowProgress()
    {
        _isLoading = true;
        _isError = false;
        SetAvailabilityOfControls();

        // Clears the list so that connectors from the previous repository are not kept while the
        // new one loads.
        ctlList.Clear();
        lblError.ShowError(null, null, string.Empty);
    }

    private void ShowError(Exception ex)
    {
        _isError = true;
        _isLoading = false;
        SetAvailabilityOfControls();

        ctlList.Clear();
        lblError.ShowError(ex, null, string.Empty);
    }

    #region Public method


    public DataConnectorBase ActiveConnector
    {
        get => ctlList.ActiveConnector;
        set => ctlList.ActiveConnector = value;
    }

    #endregion

    #region Control Event Handling

    /// <summary>
    /// Checked fires only for the button that becomes checked, so one mode switch triggers one
    /// Reconnect, which reads the already updated UseServerRepository.
    /// </summary>
    private void rbFileRepository_Checked(object sender, RoutedEventArgs e)
    {
        HasChanges = true;
        Reconnect();
        SetAvailabilityOfControls();
    }

    private void rbServerRepository_Checked(object sender, RoutedEventArgs e)
    {
        HasChanges = true;
        Reconnect();
        SetAvailabilityOfControls();
    }

    private void btnBrowse_Click(object sender, RoutedEventArgs e)
    {
        string fileName = FileDialogService.ShowOpenFile(Localize("Select Data Connector File"), null, Morph.Wpf.Common.Services.FileDialog.FilterAllFiles,
            RepositoryFileName, true, Window.GetWindow(this));
        if (!string.IsNullOrEmpty(fileName))
        {
            ChangeFileRepository(fileName);
        }
    }

    private void recentRepositoriesManager_MenuClick(object sender, ObjectEventArgs<Tuple<MenuItem, string>> e)
    {
        ChangeFileRepository(e.Object.Item2);
    }

    private void btnChangePassword_Click(object sender, RoutedEventArgs e)
    {
        ChangeFileRepositoryPassword();
    }

    private void btnCreateRepository_Click(object sender, RoutedEventArgs e)
    {
        CreateFileRepository();
    }

    /// <summary>
    /// In server mode only the server link is reconnected; the repository then reconnects through
    /// serverLinkManager_StatusChanged once the state becomes Connected. In file mode the
    /// repository reconnects directly.
    /// </summary>
    private async void btnReconnect_Click(object sender, RoutedEventArgs e)
    {
        if (UseServerRepository)
        {
            //try reconnecting
            await ServerLinkManager.ReconnectAsync(CancellationToken.None);
        }
        else
        {
            Reconnect();
        }
    }

    #endregion

    #region UI Logic

    public void SetAvailabilityOfControls()
    {
        // The file controls are shown only in file mode, and are enabled only when the manager is
        // also not loading.
        WpfUtil.SetVisibility(!UseServerRepository, txtRepository, btnBrowse, btnCreateRepository, btnChangePassword);
        WpfUtil.EnableControls(!UseServerRepository && !DataConnectorRepositoryManager.IsLoading, btnBrowse, btnCreateRepository, btnChangePassword);

        WpfUtil.SetVisibility(!_isError && !_isLoading, ctlList);
        WpfUtil.SetVisibility(_isError, pnlError);
        WpfUtil.SetVisibility(_isLoading, ctlProgress);

        // Each list permission combines the manager's permission with "neither loading nor in
        // error"; UpdateCommands then applies the new flags to the list's commands.
        ctlList.AllowCreate = DataConnectorRepositoryManager.AllowCreate && !_isError && !_isLoading;
        ctlList.AllowConfigure = DataConnectorRepositoryManager.AllowConfigure && !_isError && !_isLoading;
        ctlList.AllowRemove = DataConnectorRepositoryManager.AllowRemove && !_isError && !_isLoading;
        ctlList.AllowCopy = DataConnectorRepositoryManager.AllowCopy && !_isError && !_isLoading;
        ctlList.AllowRefresh = !_isError && !_isLoading;
        ctlList.UpdateCommands();
    }

    /// <summary>
    /// The new name is written to the text box and the recent list before Connect. If Connect
    /// throws, only the recent-list entry is removed; the text box and HasChanges keep the new
    /// name.
    /// </summary>
    private void ChangeFileRepository(string fileName)
    {
        try
        {
            RepositoryFileName = fileName;
            Global.RecentRepositoriesManager.Add(RepositoryFileName);
            HasChanges = true;
            DataConnectorRepositoryManager.Connect(RepositoryFileName);
        }
        catch (Exception ex)
        {
            Global.RecentRepositoriesManager.Remove(fileName);
            if (ex is AggregateException ae) ex = ae.InnerExceptions[0];
            ExceptionDialog.ShowException(ex, Localize("Failed to change data connector file repository"), Window.GetWindow(this));
        }

    }

    private void CreateFileRepository()
    {
        // A null or empty name means the dialog was cancelled, and nothing changes. On success,
        // Reconnect is used rather than Connect(fileName), so the UI mode is also pushed to the
        // manager.
        string fileName = CreateRepositoryDialog.ShowCreateRepositoryDialog();
        if (!string.IsNullOrEmpty(fileName))
        {
            RepositoryFileName = fileName;
            HasChanges = true;
            Reconnect();
            Global.RecentRepositoriesManager.Add(RepositoryFileName);
        }
    }

    private void ChangeFileRepositoryPassword()
    {
        // The password changes only if the dialog is confirmed; the current and new passwords both
        // come from that dialog.
        if (PasswordDialog.ShowPasswordDialog(Localize("Change data connector repository password"), out string password, out string currentPassword, true, true, true, null, Window.GetWindow(this)))
        {
            try
            {
                DataConnectorRepositoryManager.ChangeRepositoryPassword(currentPassword, password);
            }
            catch (Exception ex)
            {
                if (ex is AggregateException ae) ex = ae.InnerExceptions[0];
                ExceptionDialog.ShowException(ex, Localize("Failed to change data connector repository password"), Window.GetWindow(this));
            }
        }
    }

    #endregion


    #region Properties

    /// <summary>
    /// Backed directly by the text box, so the shown text is the only stored file name.
    /// </summary>
    private string RepositoryFileName
    {
        get => txtRepository.Text;
        set => txtRepository.Text = value;
    }

    /// <summary>
    /// The setter always checks one of the two buttons: false checks the file button rather than
    /// unchecking the server one.
    /// </summary>
    private bool UseServerRepository
    {
        get => rbServerRepository.IsChecked.Value;
        set
        {
            if (value)
                rbServerRepository.IsChecked = true;
            else
                rbFileRepository.IsChecked = true;
        }
    }

    #endregion

    #region Public Methods

    public void Filter(string className)
    {
        ctlList.Filter(className);
    }
        
    public void Select(string name)
    {
        // The name is applied at once only when the manager is loaded and the list holds
        // connectors; otherwise it is kept for the next ShowDataConnectors.
        if (DataConnectorRepositoryManager.IsLoaded && !CollectionUtil.IsListNullOrEmpty(ctlList.Connectors))
        {
            ctlList.Select(name);
        }
        else
        {
            _selectedName = name;
        }
    }

    /// <summary>
    /// Removes the handlers added in OnInitialized. Without this, the static managers would keep
    /// referencing this control and keep calling it.
    /// </summary>
    public void Close()
    {
        Global.RecentRepositoriesManager.MenuClick -= recentRepositoriesManager_MenuClick;
        ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
        UnsubscribeRepositoryEvents();
        ctlList.Close();
    }

    /// <summary>
    /// Each call adds another set of handlers, so calls should stay paired with
    /// UnsubscribeRepositoryEvents.
    /// </summary>
    public void SubscribeRepositoryEvents()
    {
        DataConnectorRepositoryManager.Loaded += dataConnectorRepositoryManager_Loaded;
        DataConnectorRepositoryManager.Loading += dataConnectorRepositoryManager_Loading;
        DataConnectorRepositoryManager.Error += dataConnectorRepositoryManager_Error;
    }
        
    public void UnsubscribeRepositoryEvents()
    {
        DataConnectorRepositoryManager.Loaded -= dataConnectorRepositoryManager_Loaded;
        DataConnectorRepositoryManager.Loading -= dataConnectorRepositoryManager_Loading;
        DataConnectorRepositoryManager.Error -= dataConnectorRepositoryManager_Error;
    }

    public void ReadSettings()
    {
        // The Checked handlers are detached while the configuration is applied, so loading
        // settings neither sets HasChanges nor starts a Reconnect. They are reattached before the
        // controls are refreshed.
        rbFileRepository.Checked -= rbFileRepository_Checked;
        rbServerRepository.Checked -= rbServerRepository_Checked;
        RepositoryFileName = Global.Configuration.DataConnectorRepositoryFileName;
        UseServerRepository = Global.Configuration.UseServerRepository;
        ctlList.ReadSettings(Global.Configuration.DataConnectorsDialogConfiguration.DataControlSettings);
        rbFileRepository.Checked += rbFileRepository_Checked;
        rbServerRepository.Checked += rbServerRepository_Checked;
        SetAvailabilityOfControls();
    }

    public void SaveSettings()
    {
        // Writes the UI state into the global configuration and then persists it with
        // Global.SaveConfiguration.
        Global.Configuration.DataConnectorRepositoryFileName = RepositoryFileName;
        Global.Configuration.UseServerRepository = UseServerRepository;
        ctlList.SaveSettings(Global.Configuration.DataConnectorsDialogConfiguration.DataControlSettings);
        Global.SaveConfiguration();
    }

    private string Localize(string str)
    {
        return Localizer.Localize(this, str);
    }

    #endregion
}
