/*
 * An actions command whose Description builds text from resource strings, the action list and the
 * insert index. It uses one wording for exactly one action and another for any other count.
 */
using System.Collections.Generic;
using Morph.CSContracts.Actions;

internal sealed class SelectionDescription : ActionsCommand
{
    ///<summary>Initializes a new instance of the SelectionDescription class.</summary>
    public SelectionDescription(List<ActionBase> actions, int insertIndex) : base(actions, insertIndex)
    {
    }

    ///<summary>Text describing the actions and where they go.</summary>
    public override string Description
    {
        get
        {
            if (actions.Count != 1)
            {
                // Example: 3 actions at index 5 give the count 3, the first action's table name
                // and 5. Only actions[0] is named here, so the text assumes all the actions share
                // one table.
                return $"{ResourceStrings.GetString(548437124)}{actions.Count}{ResourceStrings.GetString(548436255)}{actions[0].Table.Name}{ResourceStrings.GetString(548437600)}{insertIndex}";
            }

            // With exactly one action, the text shows its display name instead of a count.
            return $"{ResourceStrings.GetString(548437082)}{actions[0].DisplayName}{ResourceStrings.GetString(548436276)}{actions[0].Table.Name}{ResourceStrings.GetString(548437552)}{insertIndex}";
        }
    }
}
