/*
 * Contract for actions bound to a data connector, which is set by name plus a shared flag and
 * exposes its definition, dependency kind and module.
 */
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
    public interface IActionWithDataConnector
    {
        DataConnectorDefinition DataConnectorDefinition { get; }
        void SetDataConnectorReference(string name, bool isShared);
        DependencyKind DependencyKind { get;  }
        Module Module { get; }
    }
}
