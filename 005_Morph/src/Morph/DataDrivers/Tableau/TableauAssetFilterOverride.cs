/*
 * Pairs a name with an array of string values, with settable properties.
 */
namespace Morph.DataDrivers.Tableau;

public class TableauAssetFilterOverride
{
    public string Name { get; set; }

    public string[] Values { get; set; }
}
