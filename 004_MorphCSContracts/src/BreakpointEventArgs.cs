/*
 * Event data that carries the breakpoint action for a breakpoint event, fixed when the object is
 * created.
 */
namespace Morph.CSContracts;

public class BreakpointEventArgs : global::System.EventArgs
{
    private readonly Morph.CSContracts.Actions.BreakpointAction _action;

    public BreakpointEventArgs(Morph.CSContracts.Actions.BreakpointAction action)
    {
        _action = action;
    }

    public Morph.CSContracts.Actions.BreakpointAction Action => _action;
}
