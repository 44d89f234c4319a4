/*
 * Returns the outcome of placing a license order: a purchase session id, a payment URL, a message,
 * and a placement result kept as a string rather than an enum.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class LicensePlaceOrderResponseDto
	{
		private string purchaseSessionId;
		private string paymentUrl;
		private string message;
		private string placementResult;

		public LicensePlaceOrderResponseDto()
		{

		}

		public string PurchaseSessionId { get => purchaseSessionId; set => purchaseSessionId = value; }

		public string PaymentUrl { get => paymentUrl; set => paymentUrl = value; }

		public string Message { get => message; set => message = value; }

		public string PlacementResult { get => placementResult; set => placementResult = value; }
	}
}
