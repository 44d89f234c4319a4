/*
 * Holds the backslash used as the catalog path separator; instances carry no state.
 */
namespace Morph.CSContracts.Catalog
{
    public class Schema
    {
        public const string PathSeparator = "\\";

        public Schema()
        {
        }
    }
}
