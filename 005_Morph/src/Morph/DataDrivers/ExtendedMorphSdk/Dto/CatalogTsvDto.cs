using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// The time stamp of a static dataset file; null when the server sends none.
    /// </summary>
    public class CatalogTsvDto
    {
        public DateTime? ModifiedUtc { get; set; }
    }
}
