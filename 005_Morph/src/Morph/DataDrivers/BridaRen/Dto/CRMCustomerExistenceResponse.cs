/*
 * Carries a single flag reporting whether the email is registered.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class CRMCustomerExistenceResponse
    {
        public bool IsEmailCRMRegistered { get; set; }
    }
}
