/// <summary>
/// The buttons a dialog shows (DialogOptions): OK alone, or OK and Cancel.
/// </summary>
internal enum ButtonKind
{
    Ok,
    OkCancel
}
