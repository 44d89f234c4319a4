/*
 * Gives a command access to the action it carries.
 */
using Morph.CSContracts.Actions;

namespace Morph.CSContracts.Commands
{
    public interface IActionCommand
    {
        ActionBase Action { get; }
    }
}
