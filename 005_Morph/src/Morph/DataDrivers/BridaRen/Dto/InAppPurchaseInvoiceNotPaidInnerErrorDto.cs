/*
 * Extends InnerErrorDto with a PaymentUrl string, the only subclass here with its own field.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class InAppPurchaseInvoiceNotPaidInnerErrorDto : InnerErrorDto
	{
		private string paymentUrl;

		public InAppPurchaseInvoiceNotPaidInnerErrorDto()
		{

		}

		public string PaymentUrl { get => paymentUrl; set => paymentUrl = value; }
	}
}
