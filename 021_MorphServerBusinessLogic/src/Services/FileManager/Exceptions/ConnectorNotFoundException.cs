/*
 * Signals a connector that was looked up by name and not found; the name is quoted in the message.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.FileManager.Exceptions
{
    public class ConnectorNotFoundException: Exception
    {
        public ConnectorNotFoundException(string connectorName) : base($"Connector '{connectorName}' not found")
        {
            
        }
    }
}
