/*
 * Records two property changes for each action that has a note and is still unmodified: the note
 * becomes empty and the state goes from Unmodified to Modified. Each action's changes are wrapped
 * as a navigation command, and this group stores those commands as one undoable step.
 */
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

/// <summary>
/// Undoable group that clears the notes of unmodified actions; Undo and Restore apply every
/// recorded change and then refresh the table controls once.
/// </summary>
internal sealed class NoteActionGroup : WorkAreaAction
{
    private readonly List<NavigationCommand> _propertyMetadatas = new List<NavigationCommand>();

    #region Constructors

    public NoteActionGroup(List<ActionBase> actions)
    {
        foreach (var action in actions)
        {
            // Actions with no note, or already changed, are skipped. An empty list, or one holding
            // only such actions, gives a group with no changes.
            if (string.IsNullOrEmpty(action.Note) 
                || action.ModificationState != ModificationState.Unmodified)
            {
                continue;
            }

            var nextPropertyDescriptor = new NamedItemCollection(action);
            nextPropertyDescriptor.AddItem(ResourceStrings.ResolveString(548574720), (object)action.Note, (object)string.Empty);
            nextPropertyDescriptor.AddItem(
                ResourceStrings.ResolveString(548612258),
                ModificationState.Unmodified,
                ModificationState.Modified);

            _propertyMetadatas.Add(new NavigationCommand(nextPropertyDescriptor, null));
        }
    }

    #endregion

    #region Methods

    public override void Undo()
    {
        // Commands are replayed in the order they were recorded, in both directions.
        foreach (var package in _propertyMetadatas)
        {
            package.Undo();
        }

        WorkAreaAction.GetWorkArea().RefreshTableControls();
    }

    public override void Restore()
    {
        foreach (var package in _propertyMetadatas)
        {
            package.Restore();
        }

        WorkAreaAction.GetWorkArea().RefreshTableControls();
    }

    #endregion

    #region Properties

    public override string Description
    {
        // The text embeds the number of recorded actions; for example, three noted, unmodified
        // actions give a count of 3.
        get { return $"{ResourceStrings.ResolveString(548434698)}{_propertyMetadatas.Count}{ResourceStrings.ResolveString(548434733)}"; }
    }

    #endregion
}
