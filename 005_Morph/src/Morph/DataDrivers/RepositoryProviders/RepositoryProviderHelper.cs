using System;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// Contains worker functions around <see cref="RepositoryProviderBase"/>.
    /// </summary>
    public static class RepositoryProviderHelper
    {
        /// <summary>
        /// Converts <paramref name="sharedConnector"/> to <see cref="DataConnectorBase"/>.
        /// </summary>
        /// <param name="sharedConnector">A <see cref="SharedConnector"/>.</param>
        /// <param name="dataConnectorBaseSerializer">A <see cref="IDataConnectorBaseSerializer"/>.</param>
        /// <returns>A <see cref="DataConnectorBase"/> instance.</returns>
        public static DataConnectorBase ToDataConnector(
            SharedConnector sharedConnector, 
            IDataConnectorBaseSerializer dataConnectorBaseSerializer)
        {
            if (sharedConnector == null)
            {
                throw new ArgumentNullException(nameof(sharedConnector));
            }

            // The id is passed beside the serialized data, so the shared record's Id decides the
            // connector's identity, not anything inside ConnectorData.
            var connector = dataConnectorBaseSerializer.ToDataConnector(sharedConnector.ConnectorData, sharedConnector.Id);
            // Any metadata set by the serializer is replaced. Only LastUpdated is carried over,
            // and ToSharedConnector reads it back, so a round trip keeps the timestamp for change
            // detection.
            connector.DataConnectorMetadata = new DataConnectorMetadata(sharedConnector.LastUpdated);

            return connector;
        }

        /// <summary>
        /// Converts <paramref name="dataConnectorBase"/> to <see cref="SharedConnector"/>.
        /// </summary>
        /// <param name="dataConnectorBase">A <see cref="DataConnectorBase"/>.</param>
        /// <param name="dataConnectorBaseSerializer">A <see cref="IDataConnectorBaseSerializer"/>.</param>
        /// <returns>A <see cref="SharedConnector"/> instance.</returns>
        public static SharedConnector ToSharedConnector(
            DataConnectorBase dataConnectorBase, 
            IDataConnectorBaseSerializer dataConnectorBaseSerializer)
        {
            // A plain reference null test: DataConnectorBase defines no == operator.
            if (dataConnectorBase == null)
            {
                throw new ArgumentNullException(nameof(dataConnectorBase));
            }

            // DataConnectorMetadata must already be set. Connectors built by ToDataConnector
            // always have it, but a null value throws here before any serialization result is
            // returned.
            return new SharedConnector
            {
                ConnectorData = dataConnectorBaseSerializer.ToSerializedConnector(dataConnectorBase),
                Id = dataConnectorBase.Id,
                LastUpdated = dataConnectorBase.DataConnectorMetadata.LastUpdated
            };
        }
    }
}
