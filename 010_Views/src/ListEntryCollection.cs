/// <summary>
/// A collection of ColumnSpec entries with a helper that builds and adds one.
/// </summary>
internal sealed class ListEntryCollection : global::System.Collections.ObjectModel.Collection<global::ColumnSpec> {
	public void AddEntry(string name, string caption, int width) {
		Add(new global::ColumnSpec(name, caption, width));
	}
}
