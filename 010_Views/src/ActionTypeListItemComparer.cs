/// <summary>
/// Compares action type list items by calling the items' own Equals and GetHashCode; any null
/// argument, even two nulls, makes Equals return false.
/// </summary>
internal sealed class ActionTypeListItemComparer : System.Collections.Generic.IEqualityComparer<Morph.Workflow.FindActions.ActionTypeListItem> {
  public ActionTypeListItemComparer() {
  }

  public bool Equals(Morph.Workflow.FindActions.ActionTypeListItem first, Morph.Workflow.FindActions.ActionTypeListItem second) {
    return first != null && second != null && first.Equals(second);
  }

  public int GetHashCode(Morph.Workflow.FindActions.ActionTypeListItem item) {
    return item.GetHashCode();
  }
}
