/*
 * Carries the customer number and invoice id returned for a placed order.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class LicensePlaceOrderResponse
    {
        public string CustomerNumber { get; set; }
        public string InvoiceId { get; set; }
    }
}
