internal sealed class ValidatedEntry : PersistedStringSet {
    public ValidatedEntry(object owner, string key) : base(owner, key) {
    }
    protected override bool IsItemAllowed(string item) {
        return PathRecentItems.IsValidPath(item);
    }
}
