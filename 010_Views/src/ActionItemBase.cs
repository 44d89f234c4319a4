/*
 * Abstract dialog panel that holds an action, offers an overridable hook for collecting property
 * changes, and localizes keys against itself.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;

internal abstract class ActionItemBase : DialogPanelBase
{
    protected ActionItemBase()
    {
    }

    public ActionBase Action { get; set; }

    public virtual void GetPropertyChanges(NamedItemCollection changes)
    {
    }

    protected string Localize(string key)
    {
        return Localizer.Localize(this, key);
    }
}
