/// <summary>
/// Pairs a display name with an untyped list, keeping the list reference as given; the
/// single-argument constructor leaves the name as an empty string.
/// </summary>
internal sealed class NamedItemList {
  private System.Collections.IList items;

  private string name = string.Empty;

  public NamedItemList(string listName, System.Collections.IList list) {
    Name = listName;
    SetItems(list);
  }
  public NamedItemList(System.Collections.IList list) {
    SetItems(list);
  }

  public string Name {
    get {
      return name;
    }
    set {
      name = value;
    }
  }

  public System.Collections.IList Items() {
    return items;
  }
  public void SetItems(System.Collections.IList list) {
    items = list;
  }
}
