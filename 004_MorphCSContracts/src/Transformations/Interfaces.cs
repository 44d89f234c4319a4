/*
 * Contracts for actions bound to a data connector definition, or to an input file with its filter,
 * default extension and search extensions.
 */
namespace Morph.CSContracts.Transformations
{
    public interface IActionWithDataConnector
    {
        Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition { get; }
    }

    public interface IActionWithInputFile
    {
        InputFileDefinition InputFileDefinition { get; set; }
        string Filter { get; }
        string DefaultExtension { get; }
        string SearchExtensions { get; }
    }
}
