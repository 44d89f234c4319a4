/*
 * Selects the import or export target: anywhere, a file or a database.
 */
namespace Morph.CSContracts.FindActions
{
    public enum ImportsExportsType
    {
        Anywhere = 0,
        File,
        Database
    };
}
