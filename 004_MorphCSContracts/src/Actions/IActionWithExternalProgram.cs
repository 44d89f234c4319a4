/*
 * Contract for actions that expose a read-only program path as a TypifiedPath.
 */
namespace Morph.CSContracts.Actions
{
    public interface IActionWithExternalProgram
    {
        TypifiedPath ProgramPath { get; }
    }
}
