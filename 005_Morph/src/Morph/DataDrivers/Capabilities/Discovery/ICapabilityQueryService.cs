using Morph.CSContracts.Capabilities;

namespace Morph.DataDrivers.Capabilities.Discovery
{
    /// <summary>
    ///     Queries connector capabilities.
    /// </summary>
    public interface ICapabilityQueryService
    {
        /// <summary>
        ///     Queries the supported action by capability.
        /// </summary>
        /// <param name="capability">The capability.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetActionsByCapability(ActionCapability capability);

        /// <summary>
        ///     Queries the supported commands by capability.
        /// </summary>
        /// <param name="capability">The capability.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetCommandsByCapability(ActionCapability capability);

        /// <summary>
        ///     Queries the supported action by system.
        /// </summary>
        /// <param name="system">The system.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetActionsBySystem(KnownSystem system);

        /// <summary>
        ///     Queries the supported connectors by system.
        /// </summary>
        /// <param name="system">The system.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetConnectorsBySystem(KnownSystem system);

        /// <summary>
        ///     Queries the capabilities by action
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        System.Collections.Generic.IEnumerable<ActionCapability> GetCapabilitiesByAction(System.Type actionType);

        /// <summary>
        ///     Queries the systems by action
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        System.Collections.Generic.IEnumerable<KnownSystem> GetSystemsByAction(System.Type actionType);

        /// <summary>
        ///     Queries the actions by connector
        /// </summary>
        /// <param name="connectorType">Type of the connector.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetActionsByConnector(System.Type connectorType);

        /// <summary>
        ///     Queries the connectors by action
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetConnectorsByAction(System.Type actionType);

        /// <summary>
        ///     Queries the commands by action
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        System.Collections.Generic.IEnumerable<System.Type> GetCommandsByAction(System.Type actionType);

        /// <summary>
        ///     Gets the action by the command type.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        System.Type GetActionByCommand(System.Type commandType);
    }
}
