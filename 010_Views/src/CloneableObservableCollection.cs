using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// Clone copies each entry through its own Clone, so editing the copy's entries leaves the
/// original's entries untouched.
/// </summary>
internal sealed class CloneableObservableCollection : ObservableCollection<FileVersionEntry>
{
    public CloneableObservableCollection() { }

    public CloneableObservableCollection(IEnumerable<FileVersionEntry> items)
    {
        foreach (var item in items)
        {
            this.Add(item);
        }
    }

    public CloneableObservableCollection Clone()
    {
        return new CloneableObservableCollection(this.Select(i => i.Clone()));
    }
}
