/*
 * Holds the single email value sent in a customer-existence request.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class CRMCustomerExistenceRequest
    {
        public string Email { get; set; }
    }
}
