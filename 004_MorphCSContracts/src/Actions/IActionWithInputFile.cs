/*
 * Contract for actions that read an input file: a settable file definition plus filter and
 * extension strings, with path dependency collection from the base interface.
 */
namespace Morph.CSContracts.Actions
{
    public interface IActionWithInputFile: IActionWithPathDependencies
    {
        InputFileDefinition InputFileDefinition { get; set; }
        string Filter { get; }
        string DefaultExtension { get; }
        string SearchExtensions { get; }
    }
}
