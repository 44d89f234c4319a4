#pragma warning disable CA1707, IDE1006

using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Localization;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;


using Morph.DataDrivers.RepositoryProviders;
using Morph.CSContracts.ServerLink;

using Views;

namespace Morph.DataConnectors;

// The namespace Morph.ServerLink (the server link views) would hide the link type.
using ServerLink = Morph.CSContracts.ServerLink.ServerLink;

/// <summary>
/// Responsible for loading, detection of state, and management of data connectors,
/// at the App level.
/// </summary>
internal static class DataConnectorRepositoryManager
{
    /// <summary>
    /// The single active provider; every member other than Connect, CreateRepository and the flags
    /// dereferences it without a null check, so they assume a connect has already run.
    /// </summary>
    private static RepositoryProviderBase _provider;
    public static CancellationTokenSource _cts;
    private static bool _useServerRepository;
    private static string _repositoryFileName = string.Empty;

    /// <summary>
    /// Assigning through the properties raises RepositoryChanged during type initialization, before
    /// any provider exists.
    /// </summary>
    static DataConnectorRepositoryManager()
    {
        UseServerRepository = Global.Configuration.UseServerRepository;
        RepositoryFileName = Global.Configuration.DataConnectorRepositoryFileName;

        // Space changes reconnect only while UseServerRepository is true.
        ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
    }

    #region Connect/ Cancel/ Disconnect

    /// <summary>
    /// Connects to repository based on whether mode is based on a server connection
    /// or a selected file name. 
    /// </summary>
    public static void Connect()
    {
        // Reads the current mode each call; changing UseServerRepository or RepositoryFileName
        // alone does not reconnect.
        if (UseServerRepository)
        {
            Connect(ServerLinkManager.GetSelectedServerLink());
        }
        else
        {
            Connect(RepositoryFileName);
        }
    }

    /// <summary>
    /// Connects to repository with the specified file name. This also
    /// begins to asynchronously load the data connector collection
    /// from the server.
    /// </summary>
    /// <param name="fileName">The name of the repository to use.</param>
    public static void Connect(string fileName)
    {
        RepositoryProviderBase provider = RepositoryProviderFactory.Create(fileName);

        ConnectInternal(provider);
    }

    /// <summary>
    /// Connect using the source server link (Morph Server or MorphCap)
    /// </summary>
    /// <param name="serverLink">The server specific configuration information</param>
    public static void Connect(ServerLink serverLink)
    {
        // A null link is replaced with a default ServerLink so GetSpaceId always has an instance
        // to call.
        serverLink ??= new ServerLink();

        RepositoryProviderBase provider = RepositoryProviderFactory.Create(serverLink.GetSpaceId(), ServerConnections.GetConnectionProvider());

        ConnectInternal(provider);
    }

    private static void ConnectInternal(RepositoryProviderBase provider)
    {
        // Disconnect cancels the previous load and unhooks its StateChanged first, so a late state
        // change from the old provider cannot raise Loading, Loaded or Error for the new one.
        Disconnect();

        _provider = provider;

        _provider.StateChanged += provider_StateChanged;

        // A fresh source per connect; the old one was cancelled in Disconnect and is not reused.
        _cts = new CancellationTokenSource();

        // The password is looked up by the new provider's Identity, so it must be assigned before
        // this line.
        string password = Global.CredentialVault.LoadUserPassword(_provider.Identity);

        // Loading runs in the background; results arrive only through provider_StateChanged.
        _provider.InitiateLoadDataConnectorCollection(password, _cts.Token);
    }

    /// <summary>
    /// Disconnects the repository.
    /// </summary>
    private static void Disconnect()
    {
        // Cancel runs even when no provider exists, because _cts may outlive it.
        Cancel();

        if (_provider == null) return;

        _provider.StateChanged -= provider_StateChanged;

        _provider.Dispose();

        _provider = null;
    }
    #endregion

    #region Passwords and Managing

    /// <summary>
    /// Returns true without prompting when no write password is required or a cached one still
    /// validates; otherwise the dialog's result decides.
    /// </summary>
    public static bool CheckPassword(Window owner = null)
    {
        if (_provider.IsWritePasswordRequired)
        {
            bool isValid = false;
            try
            {
                // Any failure while checking the cache counts as not valid and falls through to
                // the prompt.
                isValid = _provider.IsValidPasswordCached(CancellationToken.None);
            }
            catch { }

            if (!isValid)
            {
                bool result = PasswordDialog.ShowPasswordDialog(Localize("Editing requires a a password."),
                    out _, out _, false, false, false,
                    ValidateAndCachePassword, owner);

                return result;
            }
        }

        return true;
    }

    /// <summary>
    /// Dialog callback; returning false shows the error and keeps the dialog asking.
    /// </summary>
    private static bool ValidateAndCachePassword(string password, Window owner)
    {
        try
        {
            if (!_provider.ValidateAndCachePassword(password, CancellationToken.None))
            {
                MessageDialogs.ShowError(Localize("The specified password is invalid for this repository (or server dependent repository cannot be accessed)."),
                    owner);

                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            if (e is AggregateException ae)
            {
                // Only the first inner exception of an AggregateException is shown; any others are
                // dropped.
                e = ae.InnerExceptions[0];
            }

            MessageDialogs.ShowError(e.Message, owner);

            return false;
        }
    }

    public static void CreateRepository(
        string folderPath,
        string repositoryName,
        string readPassword,
        string writePassword,
        out string repositoryFullPath)
    {
        // The new file provider replaces _provider after Disconnect unhooks and disposes the old
        // provider; the new one has no StateChanged handler.
        var provider = RepositoryProviderFactory.BuildNewFileRepositoryProvider();

        provider.CreateRepository(folderPath, repositoryName,
            readPassword, writePassword);

        // save the read key to the vault
        Global.CredentialVault.SaveUserPassword(provider.Identity, readPassword);

        // swap in the new provider
        Disconnect();
        _provider = provider;

        // Read from the provider after CreateRepository, which decides the final path.
        repositoryFullPath = provider.RepositoryFilePath;
    }

    public static void ChangeRepositoryPassword(string oldPassword, string newPassword)
    {
        _provider.ChangeRepositoryPassword(oldPassword, newPassword, CancellationToken.None);
    }

    /// <summary>
    /// Adds the specified <see cref="DataConnectorBase"/> to the repository's <see cref="DataConnectorCollection"/>.
    /// </summary>
    /// <param name="dataConnector">A <see cref="DataConnectorBase"/> instance.</param>
    /// <exception cref="Exception">
    /// Is thrown if the repository has not yet been loaded. State other than <see cref="RepositoryProviderState.Success"/>.
    /// </exception>
    public static void Add(DataConnectorBase dataConnector)
    {
        if(IsLoaded)
        {
            _provider.AddConnector(dataConnector, CancellationToken.None);
        }
        else
        {
            // Loading or faulted yields a descriptive exception; in any other state
            // GetRepositoryStateException returns a generic not-loaded exception.
            throw GetRepositoryStateException();
        }
    }

    /// <summary>
    /// Updates the named <see cref="DataConnectorBase"/> in the repository's <see cref="DataConnectorCollection"/>.
    /// </summary>
    /// <param name="dataConnector">A <see cref="DataConnectorBase"/> instance; the lookup is performed by <see cref="DataConnectorBase.Id"/>(Name).</param>
    /// <exception cref="Exception">
    /// Is thrown if the repository objects have not yet been loaded. Or if the connector being updated is no
    /// longer in the repository.
    /// </exception>
    public static void Update(DataConnectorBase dataConnector, CredentialSettings policy)
    {
        if (!IsLoaded)
        {
            throw GetRepositoryStateException();
        }

        // Server repositories take the editor policy's hint and note with the update; a null
        // policy passes nulls.
        if (_provider is ServerRepositoryProvider serverProvider)
        {
            serverProvider.UpdateConnectorV6(dataConnector,
                policy?.GetHint(), policy?.GetNote(),
                CancellationToken.None);
        }
        else
        {
            _provider.UpdateConnector(dataConnector, CancellationToken.None);
        }
    }

    /// <summary>
    /// Removes the specified <see cref="DataConnectorBase"/> from the repository's <see cref="DataConnectorCollection"/>.
    /// </summary>
    /// <param name="dataConnector">A <see cref="DataConnectorBase"/> instance; the lookup is performed by <see cref="DataConnectorBase.Id"/>(Name).</param>
    /// <exception cref="Exception">
    /// Is thrown if the repository objects have not yet been loaded. Or if the connector being updated is no
    /// longer in the repository.
    /// </exception>
    public static void Remove(DataConnectorBase dataConnector)
    {
        if(IsLoaded)
        {
            _provider.DropConnector(dataConnector, CancellationToken.None);
        }
        else
        {
            throw GetRepositoryStateException();
        }
    }

    /// <summary>
    /// Cancels the asynchronous data load.
    /// </summary>
    public static void Cancel()
    {
        _cts?.Cancel();
    }
   #endregion

    #region Global
    static public event EventHandler Loading;
    static public event EventHandler Loaded;
    static public event EventHandler Error;

    //raises the Loading event
    static public void OnLoading()
    {
        Loading?.Invoke(null, EventArgs.Empty);
    }

    //raises the Loaded event
    static public void OnLoaded()
    {
        Loaded?.Invoke(null, EventArgs.Empty);
    }

    //raises the Error event
    static public void OnError()
    {
        Error?.Invoke(null, EventArgs.Empty);
    }
    #endregion

    #region ServerLinkManager
    /// <summary>
    /// Handles the change of the selected space of the <see cref="ServerLinkManager"/>.
    /// </summary>
    private static void serverLinkManager_SelectedSpaceNameChanged(object sender, EventArgs e)
    {
        if (UseServerRepository)
        {
            Connect(ServerLinkManager.GetSelectedServerLink());
        }
    }
    #endregion

    #region Data Provider support
    /// <summary>
    /// Handles the change in state of whatever provider this is
    /// managing.
    /// </summary>
    private static void provider_StateChanged(object sender, RepositoryProviderState e)
    {
        // this event will likely be happening in a non-UI thread
        // so we need to dispatch to alert consumers

        if (Application.Current == null)
            return;

        // Invoke blocks the provider's thread until the UI handlers finish, so handlers run in
        // state order.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (e is RepositoryProviderState.RetrievingData)
            {
                OnLoading();
            }
            else if (e is RepositoryProviderState.Success)
            {
                OnLoaded();

                // Shared memory is configured after Loaded subscribers have run, using the
                // provider current at dispatch time.
                SharedMemoryProvider.ConfigureSharedMemory(_provider);
            }
            else if (e is RepositoryProviderState.Error)
            {
                OnError();
            }
        });
    }

    public static DataConnectorCollection GetDataConnectorCollection()
    {
        // Unlike SafeGetDataConnectorCollection this throws NullReferenceException when no
        // provider is connected.
        if (_provider.State is RepositoryProviderState.Success)
        {
            return _provider.GetDataConnectorCollection();
        }

        // repository has not successfully loaded...
        // there is a little bit of logic here to return a faulted
        // dataconnector collection when the repository is faulted
        // however, if consumers are using the DataConnectorCollection
        // without checking for success, then they will get holes in 
        // the processing.

        if (_provider.State is RepositoryProviderState.RetrievingData)
        {
            return new FaultedDataConnectorCollection(Localize("The repository is still loading."));
        }

        // Reached for Error and any other non-success state; outside Error, Exception is null and
        // the message detail is left empty.
        return new FaultedDataConnectorCollection(
            string.Format(Localize("The repository is faulted.\r{0}"), 
                Exception?.Message));
    }

    /// <summary>
    /// Does not throw. This will return an empty user or repository data connector collection
    /// in the case that the state is not valid at the time of calling.
    /// </summary>
    /// <returns>Results from calling GetDataConnectorCollection - or empty if a repository
    /// is not in a valid state.</returns>
    public static DataConnectorCollection SafeGetDataConnectorCollection()
    {
        try
        {
            // Never throws: any failure, including a missing provider, yields an empty collection,
            // so callers cannot tell empty from unavailable.
            return _provider.State is RepositoryProviderState.Success ? 
                _provider.GetDataConnectorCollection() : 
                new DataConnectorCollection();
        }
        catch
        {
            return new DataConnectorCollection();
        }
    }

    /// <summary>
    /// Returns whether the underlying repository is loaded.
    /// </summary>
    public static bool IsLoaded => _provider != null && _provider.State is RepositoryProviderState.Success;

    /// <summary>
    /// Returns whether the underlying repository is loading.
    /// </summary>
    public static bool IsLoading => _provider != null && _provider.State is RepositoryProviderState.RetrievingData;

    /// <summary>
    /// Returns whether the underlying repository is faulted.
    /// </summary>
    public static bool IsError => _provider != null && _provider.State is RepositoryProviderState.Error;

    /// <summary>
    /// Returns a flag indicating whether the current user is allowed to
    /// create a connector that will be saved in the repository.
    /// </summary>
    public static bool AllowCreate => HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.CreateConnector);

    /// <summary>
    /// Returns a flag indicating whether the current user is allowed to
    /// edit an existing connector that will be saved in the repository.
    /// The connector overrides are what the server grants as the editor permissions short of updating the
    /// connector: its base settings, and its credentials authorized per space or per user (the editor policy
    /// then tells which part the editor opens).
    /// </summary>
    public static bool AllowConfigure => HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.UpdateConnector) ||
                                         HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.ConfigureBaseSettings) ||
                                         HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.AuthorizePerSpace) ||
                                         HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.AuthorizePerUser);

    /// <summary>
    /// Returns a flag indicating whether the current user is allowed to
    /// remove a connector that has previously been saved in the repository.
    /// </summary>
    public static bool AllowRemove => HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.DeleteConnector);

    /// <summary>
    /// Returns a flag indicating whether the current user is allowed to
    /// make a copy or edit a copy of an existing connector that has previously been saved.
    /// </summary>
    public static bool AllowCopy => HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission.CopyToClipboardConnector);

    /// <summary>
    /// False when no provider is connected.
    /// </summary>
    public static bool IsServerRepository => _provider is ServerRepositoryProvider;

    /// <summary>
    /// Gets the server-negotiated editor policy for a connector, or a default when this repository
    /// isn't server-backed, or an alternate when the server returns no policy for the connector.
    /// </summary>
    public static CredentialSettings GetEditorPolicy(DataConnectorBase connector)
    {
        if (connector == null)
            return CredentialSettings.CreateDefault();

        if (_provider is ServerRepositoryProvider serverProvider)
        {
            // Keyed by connector Id.
            var raw = serverProvider.GetEditorPolicy(connector.Id);

            if (raw != null)
                return ToDesktopPolicy(raw);

            // Repository says this is a server repository but the server returned no policy for this
            // connector; surface it so this case can be investigated.
            Loggers.Ui.Warning("No editor policy returned for server repository connector {ConnectorId}; using default.", connector.Id);

            // A missing server policy gets the alternate settings, not the default used for file
            // repositories or a null connector.
            return CredentialSettings.CreateAlternate();
        }

        return CredentialSettings.CreateDefault();
    }

    /// <summary>
    /// Translates the MorphSdk-facing (string-keyed) policy into the desktop's typed policy.
    /// </summary>
    private static CredentialSettings ToDesktopPolicy(Morph.DataDrivers.ExtendedMorphSdk.Model.ConnectorEditorPolicy raw)
    {
        var p = new CredentialSettings();

        p.SetScope(ParseScope(raw.CredentialScope));
        p.SetKind(ParseStatus(raw.CapsuleStatus));
        p.SetMode(ParseEditorMode(raw.EditorMode));
        p.SetSaveToken(raw.CanEditBase);
        p.SetIsTemplate(raw.CanAuthorizePerSpace);
        p.SetIsDefault(raw.CanAuthorizePerUser);
        p.SetLabel(raw.CapsuleUiProfileKey);
        p.SetHint(raw.SharedSaveToken);
        p.SetNote(raw.CapsuleSaveToken);

        return p;
    }

    private static ConnectorCredentialScope ParseScope(string raw)
    {
        // Only the exact string "UserOnly" restricts scope; null, other casing or unknown values
        // widen to UserOrSpace.
        return raw == "UserOnly" ? ConnectorCredentialScope.UserOnly : ConnectorCredentialScope.UserOrSpace;
    }

    private static CredentialKind ParseStatus(string raw)
    {
        // Unknown or null status strings map to Unavailable.
        return raw switch
                {
                    "Disabled" => CredentialKind.Disabled,
                    "Preview" => CredentialKind.Preview,
                    "Available" => CredentialKind.Available,
                    _ => CredentialKind.Unavailable
                };
    }

    private static CredentialMode ParseEditorMode(string raw)
    {
        // Unknown or null modes map to Open, the least restrictive choice shown.
        return raw switch
                {
                    "Controlled" => CredentialMode.Controlled,
                    "Protected" => CredentialMode.Protected,
                    _ => CredentialMode.Open
                };
    }

    private static bool HasPermission(Morph.DataDrivers.RepositoryProviders.Model.RepositoryAccessPermission permission)
    {
        // Always false until the repository has loaded, so every Allow flag reads false while
        // loading or faulted.
        return IsLoaded && _provider.GetUserEffectivePermissions().Contains(permission);
    }

    /// <summary>
    /// Returns the exception, when there is a fault/error. Returns null
    /// if there is no exception to provide.
    /// </summary>
    public static Exception Exception
    {
        get
        {
            if (IsError)
            {
                // The cast holds because IsError just confirmed the Error state.
                return ((RepositoryProviderState.Error)_provider.State).Exception;
            }

            return null;
        }
    }

    /// <summary>
    /// Creates and returns an exception describing the state of the repository.
    /// </summary>
    /// <returns>An <see cref="Exception"/> if the repository is loading or faulted. A generic not-loaded exception otherwise.</returns>
    private static Exception GetRepositoryStateException()
    {
        if (_provider.State is RepositoryProviderState.RetrievingData)
        {
            return new Exception(Localize("The repository is loading. Please wait for the operation to complete before attempting this operation."));
        }

        if (_provider.State is RepositoryProviderState.Error)
        {
            return new Exception(string.Format(Localize("The repository is faulted.\r{0}"), 
                Exception.Message));
        }

        return new Exception(Localize("The repository has not been loaded."));
    }

    /// <summary>
    /// Performs a synchronous call which attempts to decrypt the connector content with the specified
    /// password, and convert into a <see cref="DataConnectorCollection"/>. The file is not changed.
    /// </summary>
    /// <param name="readPassword">The password to use</param>
    /// <returns>The decrypted <see cref="DataConnectorCollection"/></returns>
    public static DataConnectorCollection GetDataConnectorCollectionDirect(string readPassword)
    {
        return _provider.GetDataConnectorCollectionDirect(readPassword, CancellationToken.None);
    }

    /// <summary>
    /// Gets one of the mutable state providers from the repository.
    /// </summary>
    /// <returns><see cref="MutableStateProviderBase"/></returns>
    public static Morph.CSContracts.MutableStateProvider.MutableStateProviderBase GetMutableStateProvider()
    {
        return _provider.GetMutableStateProvider();
    }

    private static string Localize(string str)
    {
        return Localizer.Localize(str);
    }
    #endregion

    #region Configuration Information
    public static bool UseServerRepository
    {
        get => _useServerRepository;
        set
        {
            // Assigning the same value raises no RepositoryChanged event.
            if (_useServerRepository == value)
                return;

            _useServerRepository = value;

            OnRepositoryChanged();
        }
    }

    public static string RepositoryFileName
    {
        get => _repositoryFileName;
        set
        {
            if (_repositoryFileName == value)
                return;

            _repositoryFileName = value;

            OnRepositoryChanged();
        }
    }

    public static event EventHandler RepositoryChanged;
    public static void OnRepositoryChanged()
    {
        RepositoryChanged?.Invoke(null, EventArgs.Empty);
    }
    #endregion
}

#pragma warning restore CA1707, IDE1006
