/*
 * Chooses between ordered and unordered lists in generated documentation.
 */
namespace Morph.CSContracts.Documentation
{
    public enum ListType
    {
        Ordered,
        Unordered
    }
}
