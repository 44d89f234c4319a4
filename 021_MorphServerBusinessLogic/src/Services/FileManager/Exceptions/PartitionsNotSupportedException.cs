/*
 * Signals a connector without partition support, with its name and runtime type name quoted in the
 * message.
 */
using System;
using Morph.CSContracts.DataConnectors;

namespace Morph.Server.BusinessLogic.Services.FileManager.Exceptions
{
    public class PartitionsNotSupportedException: Exception
    {
        public PartitionsNotSupportedException(DataConnectorBase connector) : base($"Connector '{connector.Name}' or type '{connector.GetType().Name}' doesn't support partitions")
        {
            
        }
    }
}
