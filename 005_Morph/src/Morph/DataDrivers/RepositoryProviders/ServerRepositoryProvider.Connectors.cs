using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// The connector writes of the shared connector repository: each one is a call of the space's connectors API
    /// (V6: the connector's save tokens of the last list, the write password hash), whose answer replaces the
    /// provider's copy of the connector and its editor policy.
    /// </summary>
    public sealed partial class ServerRepositoryProvider
    {
        /// <inheritdoc/>
        public override string Identity => _spaceIdentifier.ToCanonicalString();

        /// <summary>
        /// Hash of the write password the base class cached (none: empty, as <see cref="IsPasswordValidAsync"/> checks it).
        /// </summary>
        string WritePasswordHash => string.IsNullOrEmpty(CachedWritePassword) ? string.Empty : CalculatePasswordHash(CachedWritePassword);

        Task<bool> IsPasswordHashValidAsync(string passwordHash, CancellationToken cancellationToken) =>
            RequestApiCallAsync((client, session, endpoint) => client.SharedConnectorsValidateWritePasswordAsync(session, endpoint,
                new SharedConnectorValidateWritePasswordRequest { PasswordHash = passwordHash }, cancellationToken), cancellationToken);

        /// <inheritdoc/>
        protected override async Task AddConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken)
        {
            var request = new SharedConnectorCreateRequestV6
            {
                Id = dataConnector.Id,
                ConnectorData = _serializer.ToSerializedConnector(dataConnector),
                WritePasswordHash = WritePasswordHash
            };
            var created = await RequestApiCallAsync((client, session, endpoint) =>
                client.SharedConnectorCreateV6Async(session, endpoint, request, cancellationToken), cancellationToken);
            Keep(created, dataConnector.Id);
        }

        /// <inheritdoc/>
        protected override Task UpdateConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken)
        {
            var policy = GetEditorPolicy(dataConnector.Id);
            return UpdateConnectorV6Async(dataConnector, policy?.SharedSaveToken, policy?.CapsuleSaveToken, cancellationToken);
        }

        /// <summary>
        /// Saves the connector with the save tokens the editor got with it (the server refuses a save over a newer one).
        /// </summary>
        public async Task<DataConnectorBase> UpdateConnectorV6Async(
            DataConnectorBase dataConnector,
            string? sharedSaveToken,
            string? capsuleSaveToken,
            CancellationToken cancellationToken)
        {
            var request = new SharedConnectorUpdateRequestV6
            {
                ConnectorData = _serializer.ToSerializedConnector(dataConnector),
                SharedSaveToken = sharedSaveToken,
                CapsuleSaveToken = capsuleSaveToken,
                WritePasswordHash = WritePasswordHash
            };
            var updated = await RequestApiCallAsync((client, session, endpoint) =>
                client.SharedConnectorUpdateV6Async(session, endpoint, dataConnector.Id, request, cancellationToken), cancellationToken);
            return Keep(updated, dataConnector.Id);
        }

        /// <inheritdoc/>
        protected override async Task DropConnectorAsync(DataConnectorBase dataConnector, CancellationToken cancellationToken)
        {
            var request = new SharedConnectorDeleteRequestV6
            {
                SharedSaveToken = GetEditorPolicy(dataConnector.Id)?.SharedSaveToken,
                WritePasswordHash = WritePasswordHash
            };
            await RequestApiCallAsync((client, session, endpoint) =>
                client.SharedConnectorDeleteV6Async(session, endpoint, dataConnector.Id, request, cancellationToken), cancellationToken);
            _rwLock.EnterWriteLock();
            try
            {
                _dataConnectors.RemoveAll(connector => connector.Id == dataConnector.Id);
                _editorPolicies.Remove(dataConnector.Id);
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Puts the connector the server answered with in place of the provider's copy (or adds it), with its policy.
        /// </summary>
        DataConnectorBase Keep(SharedConnectorV6 saved, Guid connectorId)
        {
            var item = RepositoryProviderHelper.ToDataConnector(saved.SharedConnector, _serializer);
            item.InitializeMutableStateAsync(_mutableStateProvider.Value, CancellationToken.None);
            _rwLock.EnterWriteLock();
            try
            {
                var index = _dataConnectors.FindIndex(connector => connector.Id == connectorId);
                if (index >= 0) _dataConnectors[index] = item;
                else _dataConnectors.Add(item);
                if (saved.EditorPolicy != null) _editorPolicies[item.Id] = saved.EditorPolicy;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
            return item;
        }
    }
}
