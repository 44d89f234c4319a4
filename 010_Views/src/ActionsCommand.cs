using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Actions;

#region Types
/// <summary>
/// An undoable command that inserts a set of actions into a table.
/// </summary>
internal class ActionsCommand : WorkAreaAction
{
    #region Fields
    /// <summary>
    /// All actions are assumed to belong to the table of the first one; an empty list makes
    /// Undo, Restore and Description throw.
    /// </summary>
    protected List<ActionBase> actions;
    protected int insertIndex;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ActionsCommand"/> class.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="idx">The index.</param>
    public ActionsCommand(ActionBase action, int idx) : this(new[] { action }.ToList(), idx)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionsCommand"/> class.
    /// </summary>
    /// <param name="actions">The actions.</param>
    /// <param name="idx">The index.</param>
    public ActionsCommand(List<ActionBase> actions, int idx) : base()
    {
        this.actions = actions;
        insertIndex = idx;
    }
    #endregion
    #region Methods
    /// <summary>
    /// Removes the actions from their table.
    /// </summary>
    public override void Undo()
    {
        // The work area navigates to the table before removing the actions, both when undoing and
        // when redoing.
        GetWorkArea().NavigateToTable(actions[0].Table, null);
        GetWorkArea().RemoveActions(actions);
    }

    /// <summary>
    /// Adds the actions back to their table at their insert position.
    /// </summary>
    public override void Restore()
    {
        GetWorkArea().NavigateToTable(actions[0].Table, null);
        // The actions are reinserted as a block at the index captured when the command was
        // created.
        GetWorkArea().AddActions(actions[0].Table, actions, insertIndex, true, false);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public override string Description
    {
        get
        {
            // Any count other than one, including zero, uses the plural wording with the count;
            // exactly one uses the action's display name.
            if (actions.Count != 1)
            {
                return $"{ResourceStrings.ResolveString(548635496)}{actions.Count}{ResourceStrings.ResolveString(548436255)}{actions[0].Table.Name}";
            }
            return ResourceStrings.ResolveString(548436230) + actions[0].DisplayName + ResourceStrings.ResolveString(548436276) + actions[0].Table.Name;
        }
    }
    #endregion
}
#endregion
