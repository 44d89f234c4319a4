/// <summary>
/// An EXTERNSHEET reference under the names its readers use: the supporting book (Major) and the
/// first (Minor) and last (Build) sheet index it spans.
/// </summary>
internal partial struct ResourceEntry
{
    public readonly ushort SupportingBookIndex => Major;

    public readonly ushort FirstSheetIndex => Minor;

    public readonly ushort LastSheetIndex => Build;
}
