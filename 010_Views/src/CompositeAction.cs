/*
 * Bundles undoable edits so they are undone and restored as one unit. It holds either a
 * NavigationCommand over a collection of named items, or an ActionsCommand for one action plus an
 * optional TableActionsChange for the following action at the next index. Undo, Restore and
 * Description use the navigation command whenever it exists and otherwise fall back to the action
 * pair. Undo reverses the pair in the opposite order to Restore.
 */
using Morph.CSContracts.Actions;

internal sealed class CompositeAction : WorkAreaAction
{
    private readonly NavigationCommand navigationCommand;
    private readonly ActionsCommand actionsCommand;
    private readonly TableActionsChange tableActionsChange;

    public CompositeAction(NamedItemCollection items)
    {
        navigationCommand = new NavigationCommand(items, null);
    }

    /// <summary>
    /// The optional change for nextAction targets index + 1, the slot right after the main action.
    /// For example, index 4 puts it at 5.
    /// </summary>
    public CompositeAction(ActionBase action, ActionBase nextAction, int index)
    {
        actionsCommand = new ActionsCommand(action, index);
        if (nextAction != null)
        {
            tableActionsChange = new TableActionsChange(nextAction, index + 1);
        }
    }

    public override void Undo()
    {
        if (navigationCommand != null)
        {
            navigationCommand.Undo();
            return;
        }

        if (actionsCommand != null)
        {
            // The follow-up change is undone before the main command, which is the reverse of the
            // order Restore applies them.
            tableActionsChange?.Undo();
            actionsCommand.Undo();
        }
    }

    public override void Restore()
    {
        if (navigationCommand != null)
        {
            navigationCommand.Restore();
            return;
        }

        if (actionsCommand != null)
        {
            actionsCommand.Restore();
            tableActionsChange?.Restore();
        }
    }

    public override string Description
    {
        get
        {
            if (navigationCommand != null)
            {
                return navigationCommand.Description;
            }

            if (actionsCommand != null)
            {
                return actionsCommand.Description;
            }

            return string.Empty;
        }
    }

    public override bool IsGrouped()
    {
        // Instances of this class report themselves as grouped unconditionally, whichever
        // constructor built them.
        return true;
    }
}
