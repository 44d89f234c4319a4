/// <summary>
/// An EXTERNSHEET reference under the names its readers use: the supporting book (Major) and the
/// first (Minor) and last (Build) sheet index it spans.
/// </summary>
internal partial struct ResourceEntry
{
    public readonly ushort fzf => Major;

    public readonly ushort fzg => Minor;

    public readonly ushort fzh => Build;
}
