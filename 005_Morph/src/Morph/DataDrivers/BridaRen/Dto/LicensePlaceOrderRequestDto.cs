/*
 * Gathers the data for placing a license order: email, purchase session id, order lines, purchase
 * order text, customer details, payment method and intent payload. Only OrderLines is initialized,
 * to an empty list, so lines can be added right away. The nested DTOs stay null until assigned.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class LicensePlaceOrderRequestDto
	{
		private string email;
		private string purchaseSessionId;
		/// <summary>
		/// Assigning null through OrderLines removes the empty-list guarantee.
		/// </summary>
		private List<OrderLine> orderLines = new List<OrderLine>();
		private string purchaseOrder;
		private CustomerDetailsDto customerDetails;
		private PaymentMethodDto paymentMethod;
		private IntentPayloadDto intentPayload;

		public LicensePlaceOrderRequestDto()
		{

		}

		public string Email { get => email; set => email = value; }

		public string PurchaseSessionId { get => purchaseSessionId; set => purchaseSessionId = value; }

		public List<OrderLine> OrderLines { get => orderLines; set => orderLines = value; }

		public string PurchaseOrder { get => purchaseOrder; set => purchaseOrder = value; }

		public CustomerDetailsDto CustomerDetails { get => customerDetails; set => customerDetails = value; }

		public PaymentMethodDto PaymentMethod { get => paymentMethod; set => paymentMethod = value; }

		public IntentPayloadDto IntentPayload { get => intentPayload; set => intentPayload = value; }
	}
}
