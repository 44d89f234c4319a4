namespace Morph.CSContracts.Catalog.Commands;

/// <summary>
///     Defines a command that is associated with a row.
/// </summary>
public class CatalogItemRowCommand : CatalogItemCommandBase
{
    public CatalogItemRowCommand()
    {
    }

    public override string TypeName => "Row";

    /// <summary>
    ///     Clones the current instance to produce a new instance.
    /// </summary>
    public override CatalogItemCommandBase Clone()
    {
        // This type adds no state of its own, so the base copy covers everything.
        return Clone<CatalogItemRowCommand>();
    }
}
