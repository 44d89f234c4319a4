using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Base of a facet core over one field proxy.
/// </summary>
public abstract class FacetCore : IFacetBackingField
{
    protected FacetCore(IFacetFieldProxy field)
    {
        UsedFields = field;
    }

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    public abstract FacetSavedStateBase SaveState(bool withData);
}
