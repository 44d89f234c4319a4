/*
 * Fills a button panel with one action button per configured catalog entry and writes the panel's
 * order back to configuration after a drag.
 */
using Morph.Workflow.ActionCatalog;

internal sealed class ActionCatalogPanel : AddActionButtonsControl
{
    public ActionCatalogPanel()
    {
        AllowInternalDragDrop = true;
    }

    public void LoadActions()
    {
        // Clearing first keeps repeated loads from adding duplicate buttons.
        Clear();

        foreach (NamedStyle item in Morph.Global.Configuration.ActionCatalog.GetItems())
        {
            ActionInfo action = ActionRegistry.GetActionByName(item.Name);
            AddActionButton(action);
        }
    }

    protected override void HandleItemMoved(ActionInfo element, int newIndex)
    {
        // Writes the panel's entire current order, not just the moved element.
        Morph.Global.Configuration.ActionCatalog.GetSettings().SetOrder(ActionMappings);
    }
}
