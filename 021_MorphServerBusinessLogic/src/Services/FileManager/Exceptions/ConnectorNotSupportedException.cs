/*
 * Signals a connector the file manager cannot handle, with its name and runtime type name quoted
 * in the message.
 */
using System;
using Morph.CSContracts.DataConnectors;

namespace Morph.Server.BusinessLogic.Services.FileManager.Exceptions
{
    public class ConnectorNotSupportedException: Exception
    {
        public ConnectorNotSupportedException(DataConnectorBase connector) : base($"Connector '{connector.Name}' of type '{connector.GetType().Name}' is not supported by File manager")
        {
            
        }
    }
}
