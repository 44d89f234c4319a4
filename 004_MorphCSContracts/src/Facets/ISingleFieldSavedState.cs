/*
 * Saved state tied to one field, identified by its name.
 */
namespace Morph.CSContracts.Facets
{
    public interface ISingleFieldSavedState
    {
        string FieldName { get; set; }
    }
}
