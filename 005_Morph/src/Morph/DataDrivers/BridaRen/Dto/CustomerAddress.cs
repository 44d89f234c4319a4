/*
 * Holds an address as three strings: ISO three-letter region code, state name and address line.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class CustomerAddress
    {
        public string ThreeLetterISORegionName { get; set; }
        public string StateName { get; set; }
        public string AddressLine { get; set; }
    }
}
