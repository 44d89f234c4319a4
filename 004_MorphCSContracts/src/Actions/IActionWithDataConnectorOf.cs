using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// An action whose data connector must be of the class T; the engine asks for the connector through this type.
    /// </summary>
    public interface IActionWithDataConnector<T> : IActionWithDataConnector
        where T : DataConnectorBase
    {
    }

    /// <summary>
    /// An action whose data connector may be of either class.
    /// </summary>
    public interface IActionWithDataConnector<T1, T2> : IActionWithDataConnector
        where T1 : DataConnectorBase
        where T2 : DataConnectorBase
    {
    }

    /// <summary>
    /// An action whose data connector may be of any of the three classes.
    /// </summary>
    public interface IActionWithDataConnector<T1, T2, T3> : IActionWithDataConnector
        where T1 : DataConnectorBase
        where T2 : DataConnectorBase
        where T3 : DataConnectorBase
    {
    }

    /// <summary>
    /// An action whose data connector may be of any of the four classes.
    /// </summary>
    public interface IActionWithDataConnector<T1, T2, T3, T4> : IActionWithDataConnector
        where T1 : DataConnectorBase
        where T2 : DataConnectorBase
        where T3 : DataConnectorBase
        where T4 : DataConnectorBase
    {
    }
}
