/*
 * Holds one string in Value, with no data-contract attributes on it.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    public class RawStringResponse
    {
        public string Value { get; set; }
    }
}
