using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.Qlik
{
    /// <summary>
    /// The name the Qlik Cloud driver reads from the connector's class (<see cref="QlikCloudDriver"/>'s data connection
    /// lookup), which the 004 <see cref="QlikCloudDataConnector"/> does not declare.
    /// </summary>
    internal static class QlikCloudDataConnectorNames
    {
        extension(QlikCloudDataConnector)
        {
            /// <summary>
            /// The name of the data connection Qlik Cloud gives each space for its data files ("DataFiles", the
            /// <c>lib://DataFiles/</c> of load scripts); the driver falls back to the first connection whose name
            /// starts with it when the space owns none.
            /// </summary>
            public static string ProtoDataConnectionName => "DataFiles";
        }
    }
}
