/*
 * Describes one license pack for JSON exchange: its name, license type, expiry date and usage
 * counters. Newtonsoft.Json maps each property to a fixed camelCase key.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Admin.DynamicLicenses
{
#nullable enable
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "InconsistentNaming", Justification = "External JSON API")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "ReSharper", checkId: "ClassNeverInstantiated.Global")]
    [PublicAPI]
    public sealed class LicensePackItemDto
    {
        [JsonProperty("packName")]
        [PublicAPI]
        public string? PackName { get; set; } = null!;
        /// <summary>
        /// The second converter argument turns on camelCase text, so the type is written as a
        /// string such as "viewer" rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter), true)]
        [JsonProperty("licenseType")]
        [PublicAPI]
        public LicenseTypeDto LicenseType { get; set; } = LicenseTypeDto.professional;
        [JsonProperty("expirationDate")]
        [PublicAPI]
        public System.DateTime ExpirationDate { get; set; }
        [JsonProperty("counters")]
        [PublicAPI]
        public LicensePackCountersDto Counters { get; set; } = new LicensePackCountersDto();
    }
#nullable restore

    public enum LicenseTypeDto
    {
        professional,
        viewer,
    }
}
