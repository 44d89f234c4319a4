using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents a request to place an order, including necessary provided by user information and payment details.
/// </summary>
public sealed class PlaceOrderRequest
{
    /// <summary>
    /// Email, OrderLine and PaymentType start as null and must be set; the fallback email still
    /// handles a null PaymentType by printing "(null)".
    /// </summary>
    public string Email { get; set; } = null!;
    public FSharpOption<ReceivedOffer> ReceivedOffer { get; set; } = FSharpOption<ReceivedOffer>.None;
    public OrderLine OrderLine{ get; set; } = null!;
    /// <summary>
    /// The option fields default to None rather than null, so calling Match on them is valid until
    /// they are reassigned.
    /// </summary>
    public FSharpOption<string> PurchaseOrder { get; set; } = FSharpOption<string>.None;
    public FSharpOption<CustomerDetails> CustomerDetails { get; set; } = FSharpOption<CustomerDetails>.None;
    public PaymentType PaymentType { get; set; } = null!;
    public FSharpOption<IntentPayload> Intent { get; set; } = FSharpOption<IntentPayload>.None;
}
