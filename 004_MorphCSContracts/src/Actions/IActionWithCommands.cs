/*
 * Contract for actions that select a command by its Type and can give that command's display name.
 */
using System;

namespace Morph.CSContracts.Actions
{
    public interface IActionWithCommands
    {
        void SetCommand(Type type);
        string GetCommandDisplayName(Type type);
    }
}
