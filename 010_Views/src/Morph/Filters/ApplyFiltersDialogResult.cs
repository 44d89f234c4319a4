namespace Morph.Filters;

/// <summary>
/// The answer of the apply filters dialog: apply all changed filters or only the current one, or
/// revert the current one. A dialog closed without a button keeps the default, Cancel, which the
/// filters panel treats as a revert; it reads the current-only answer as CurrentOnly.
/// </summary>
internal enum ApplyFiltersDialogResult
{
    Cancel,
    All,
    Current,
    Revert = Cancel,
    CurrentOnly = Current
}
