namespace Morph.CSContracts.Catalog.Commands;

/// <summary>
///     Defines a command that is general to the list or folder.
/// </summary>
public class CatalogItemGeneralCommand : CatalogItemCommandBase
{
    public CatalogItemGeneralCommand()
    {
    }

    public override string TypeName => "General";

    /// <summary>
    ///     Clones the current instance to produce a new instance.
    /// </summary>
    public override CatalogItemCommandBase Clone()
    {
        // This type adds no state of its own, so the base copy covers everything.
        return Clone<CatalogItemGeneralCommand>();
    }
}
