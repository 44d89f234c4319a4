/*
 * Extends the SDK InnerError with a contact email, which is read from the JSON key contactEmail.
 */
using System.Runtime.Serialization;
using Morph.Server.Sdk.Dto.Errors;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    public sealed class DynamicLicensesTokenObtainInnerErrorDto : InnerError
    {
        [DataMember(Name = "contactEmail")]
        public string ContactEmail { get; set; }
    }
}
