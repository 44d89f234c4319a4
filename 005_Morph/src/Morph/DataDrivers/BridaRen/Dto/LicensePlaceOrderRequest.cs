/*
 * Holds the data for placing a license order. The address, the order-line list, the empty
 * signature and the CreditCard payment type are all set by default, so only the email, name,
 * organization and notes start as null.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class LicensePlaceOrderRequest
    {
        public string Email { get; set; }
        public string PersonFullName { get; set; }
        public string Organization { get; set; }
        public CustomerAddress CustomerAddress { get; set; } = new CustomerAddress();
        public List<OrderLine> OrderLines { get; set; } = new List<OrderLine>();
        public string LicenseSignature { get; set; } = string.Empty;
        public PaymentType PaymentType { get; set; } = PaymentType.CreditCard;
        public string Notes { get; set; } 
    }
}
