using System.Collections.Generic;
using System.Linq;
using Morph.Workflow.FindActions;

/// <summary>
/// Represents a drop down for action type list items.
/// </summary>
internal sealed class ActionTypeListControl : FilterableDropDown<ActionTypeListItem> {

    #region Fields (1)

    /// <summary>
    /// The item comparer.
    /// </summary>
    private readonly ActionTypeListItemComparer _comparer = new ActionTypeListItemComparer();

    #endregion Fields

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionTypeListControl"/> class.
    /// </summary>
    public ActionTypeListControl() {
        SetSearchProperty(ResourceStrings.ResolveString(548613150));
        SetItemHeader(ResourceStrings.ResolveString(548448989));
        SetItemProperty(ResourceStrings.ResolveString(548654243));
        SetGroupHeader(ResourceStrings.ResolveString(548623109));
        // Group header, group property and header text all resolve the same resource id.
        SetGroupProperty(ResourceStrings.ResolveString(548623109));
        SetHeaderText(ResourceStrings.ResolveString(548623109));
        SetIsMultiSelect(true);
    }

    #endregion Constructors

    #region Methods (1)

    // Public Methods (1) 

    /// <summary>
    /// Sets the items.
    /// </summary>
    /// <param name="itemList">The item list.</param>
    /// <param name="item">The selected item.</param>
    public void SetItems(IEnumerable<ActionTypeListItem> itemList, ActionTypeListItem item) {
        // Items are sorted by type name into a new list, so the caller's sequence stays untouched.
        // OrderBy is stable, so equal names keep their input order.
        List<ActionTypeListItem> di = itemList.OrderBy(x => x.TypeName).ToList();
        base.SetItems(di, item, _comparer, false, 0);
    }
   #endregion Methods

}
