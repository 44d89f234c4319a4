/*
 * Name and value pair for one paginated-report parameter, both held as plain strings.
 */
namespace Morph.DataDrivers.PowerBi.Requests;

public class PowerBiPaginatedParameterValue
{
    public string Name { get; set; }

    public string Value { get; set; }
}
