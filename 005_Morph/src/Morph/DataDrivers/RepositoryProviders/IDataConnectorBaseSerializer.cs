/*
 * Converts between DataConnectorBase and SerializedConnectorData in both directions; when
 * converting back to a connector, the caller passes the connector's Guid as a separate argument.
 */
using System;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.RepositoryProviders
{
    public interface IDataConnectorBaseSerializer
    {
        DataConnectorBase ToDataConnector( SerializedConnectorData serializedConnector, Guid id );
        SerializedConnectorData ToSerializedConnector( DataConnectorBase dataConnectorBase );
    }
}
