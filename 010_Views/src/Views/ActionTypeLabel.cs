using System;

namespace Views;

/// <summary>
/// Shows an action type the way the action catalog lists it: its registered image and display
/// name (the data connector picker names with it the action it picks a connector for).
/// </summary>
internal sealed class ActionTypeLabel : IconLabel
{
    /// <summary>
    /// A type the action registry does not hold, or none, leaves the label empty.
    /// </summary>
    public void SetActionType(Type actionType)
    {
        ActionInfo info = actionType == null ? null : ActionRegistry.GetActionByType(actionType);
        Image = info?.Image;
        Text = info?.DisplayName;
    }
}
