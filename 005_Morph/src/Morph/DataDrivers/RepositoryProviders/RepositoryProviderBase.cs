using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// A repository of shared data connectors (a local file or a server space), as the desktop drives it: the
    /// connector list is loaded in the background and its progress told through <see cref="State"/> and
    /// <see cref="StateChanged"/>; writes need the write password, which is checked and cached once.
    /// </summary>
    public abstract class RepositoryProviderBase : IDisposable
    {
        /// <summary>
        /// What the current user may do in the repository; filled by the subclass as it loads.
        /// </summary>
        protected List<RepositoryAccessPermission> _userEffectivePermissions = new List<RepositoryAccessPermission>();

        RepositoryProviderState _state;

        string _cachedWritePassword;

        /// <summary>
        /// Raised on every change of <see cref="State"/>, on the thread that made it.
        /// </summary>
        public event EventHandler<RepositoryProviderState> StateChanged;

        /// <summary>
        /// Null until a load is started.
        /// </summary>
        public RepositoryProviderState State => _state;

        /// <summary>
        /// What names this repository in the credential vault (the file path, the server space).
        /// </summary>
        public abstract string Identity { get; }

        public abstract bool IsWritePasswordRequired { get; }

        public abstract DataConnectorCollection GetDataConnectorCollection();

        public abstract MutableStateProviderBase GetMutableStateProvider();

        public abstract Task ChangeRepositoryPasswordAsync(string? oldPassword, string? newPassword, CancellationToken cancellationToken);

        public abstract Task<bool> IsPasswordValidAsync(string? password, CancellationToken cancellationToken);

        /// <summary>
        /// Reads the connectors with the read password into the provider's own list.
        /// </summary>
        protected abstract Task LoadDataConnetorCollectionAsync(string? readPassword, CancellationToken cancellationToken);

        protected abstract Task AddConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken);

        protected abstract Task UpdateConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken);

        protected abstract Task DropConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken);

        /// <summary>
        /// The write password that <see cref="ValidateAndCachePassword"/> accepted last (null: none yet).
        /// </summary>
        protected string CachedWritePassword => _cachedWritePassword;

        protected static string CalculatePasswordHash(string password) => StringUtil.GetPasswordHash(password);

        protected void SetState(RepositoryProviderState state)
        {
            _state = state;
            StateChanged?.Invoke(this, state);
        }

        /// <summary>
        /// Starts loading the connectors in the background: the state turns to RetrievingData, then to Success with
        /// the loaded collection, or to Error with what failed.
        /// </summary>
        public void InitiateLoadDataConnectorCollection(string readPassword, CancellationToken cancellationToken)
        {
            SetState(new RepositoryProviderState.RetrievingData());
            Task.Run(async () =>
            {
                try
                {
                    await LoadDataConnetorCollectionAsync(readPassword, cancellationToken).ConfigureAwait(false);
                    SetState(new RepositoryProviderState.Success(GetDataConnectorCollection()));
                }
                catch (Exception ex)
                {
                    SetState(new RepositoryProviderState.Error(ex));
                }
            }, CancellationToken.None);
        }

        /// <summary>
        /// Loads the connectors now, on the caller's thread, and returns them; the state is left as it is.
        /// </summary>
        public DataConnectorCollection GetDataConnectorCollectionDirect(string readPassword, CancellationToken cancellationToken)
        {
            Task.Run(() => LoadDataConnetorCollectionAsync(readPassword, cancellationToken), cancellationToken).GetAwaiter().GetResult();
            return GetDataConnectorCollection();
        }

        public IReadOnlyList<RepositoryAccessPermission> GetUserEffectivePermissions() => _userEffectivePermissions;

        /// <summary>
        /// Whether the write password cached earlier still opens the repository for writing.
        /// </summary>
        public bool IsValidPasswordCached(CancellationToken cancellationToken)
        {
            var password = _cachedWritePassword;
            return password != null && Run(() => IsPasswordValidAsync(password, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Checks the write password; a valid one is kept for the writes that follow.
        /// </summary>
        public bool ValidateAndCachePassword(string password, CancellationToken cancellationToken)
        {
            if (!Run(() => IsPasswordValidAsync(password, cancellationToken), cancellationToken))
            {
                return false;
            }
            _cachedWritePassword = password ?? string.Empty;
            return true;
        }

        public void ChangeRepositoryPassword(string oldPassword, string newPassword, CancellationToken cancellationToken)
        {
            Run(async () =>
            {
                await ChangeRepositoryPasswordAsync(oldPassword, newPassword, cancellationToken).ConfigureAwait(false);
                _cachedWritePassword = newPassword ?? string.Empty;
                return 0;
            }, cancellationToken);
        }

        public void AddConnector(DataConnectorBase dataConnector, CancellationToken cancellationToken) =>
            Write(() => AddConnectorAsync(dataConnector, cancellationToken), cancellationToken);

        public void UpdateConnector(DataConnectorBase dataConnector, CancellationToken cancellationToken) =>
            Write(() => UpdateConnectorAsync(dataConnector, cancellationToken), cancellationToken);

        public void DropConnector(DataConnectorBase dataConnector, CancellationToken cancellationToken) =>
            Write(() => DropConnectorAsync(dataConnector, cancellationToken), cancellationToken);

        /// <summary>
        /// Runs a write, then tells the listeners the changed collection (a new Success state).
        /// </summary>
        void Write(Func<Task> write, CancellationToken cancellationToken)
        {
            Run(async () => { await write().ConfigureAwait(false); return 0; }, cancellationToken);
            SetState(new RepositoryProviderState.Success(GetDataConnectorCollection()));
        }

        /// <summary>
        /// Runs the asynchronous step on the thread pool, so that waiting for it cannot deadlock on the caller's
        /// synchronization context.
        /// </summary>
        static T Run<T>(Func<Task<T>> step, CancellationToken cancellationToken) =>
            Task.Run(step, cancellationToken).GetAwaiter().GetResult();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
