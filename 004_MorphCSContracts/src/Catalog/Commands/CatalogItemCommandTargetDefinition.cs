/*
 * Says where a catalog command points: a target kind, an optional item id or path, and a module
 * name, with a plain copy method.
 */
namespace Morph.CSContracts.Catalog.Commands;

public class CatalogItemCommandTargetDefinition
{
    private CatalogItemCommandTargetType _targetType;
    private Guid? _itemId;
    private string? _itemPath = string.Empty;
    private string _moduleName = string.Empty;

    public CatalogItemCommandTargetType TargetType
    {
        get => _targetType;
        set => _targetType = value;
    }

    public Guid? ItemId
    {
        get => _itemId;
        set => _itemId = value;
    }

    public string? ItemPath
    {
        get => _itemPath;
        set => _itemPath = value;
    }

    public string ModuleName
    {
        get => _moduleName;
        set => _moduleName = value;
    }

    /// <summary>
    ///     Clones the current instance to produce a new instance.
    /// </summary>
    public CatalogItemCommandTargetDefinition Clone()
    {
        // MemberwiseClone makes a shallow copy. Every field is an enum, a nullable Guid or a
        // string, so the copy shares nothing that can change.
        return (CatalogItemCommandTargetDefinition)MemberwiseClone();
    }
}
