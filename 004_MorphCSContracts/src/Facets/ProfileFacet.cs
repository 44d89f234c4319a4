using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the profiler facet: which categories of cells (nulls, booleans, errors, text, numbers and their
/// sub-modes) of the field are selected.
/// </summary>
public sealed class ProfileFacet : IFacetBackingField
{
    private ProfilerFacetOptions model;

    public ProfileFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
    }

    public IFacetFieldProxy UsedFields { get; }

    public Field[] UsedFieldArray => new[] { UsedFields.ReferencedField };

    /// <summary>
    /// Builds the core over the field; the saved options are applied only when keepData is set, otherwise
    /// the core keeps the default model (every category off).
    /// </summary>
    internal static ProfileFacet Create(IFacetFieldProxy field, bool keepData, ProfilerSavedState state)
    {
        var facet = new ProfileFacet(field);
        if (keepData && state?.State != null)
        {
            facet.setModel(state.State.Options);
        }
        return facet;
    }

    public ProfilerFacetOptions getModel() => model;

    public void setModel(ProfilerFacetOptions options)
    {
        model = options;
    }

    public FacetSavedStateBase SaveState(bool withData)
    {
        var state = new ProfilerSavedState { FieldName = UsedFields.ReferencedField.Name };
        if (withData)
        {
            state.State = new ProfilerSavedState.SelectionState { Options = model };
        }
        return state;
    }
}
