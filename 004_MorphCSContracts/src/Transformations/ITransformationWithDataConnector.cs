/*
 * Marks a transformation that exposes a read-only data connector definition.
 */
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Transformations
{
    public interface ITransformationWithDataConnector
    {
        DataConnectorDefinition DataConnectorDefinition { get; }
    }
}
