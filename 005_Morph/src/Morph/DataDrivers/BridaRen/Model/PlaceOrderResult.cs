namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents the types of result of a place order operation performed by BridaRen API.
/// </summary>
public abstract class PlaceOrderResult
{
    protected PlaceOrderResult()
    {
    }

    /// <summary>
    /// Shared by every result variant; it starts as null and is set by whoever creates the result.
    /// </summary>
    public string PurchaseSessionId { get; set; } = null!;

    public sealed class EmailVerificationRequired : PlaceOrderResult
    {
        /// <summary>
        /// Each variant defines its own Message, so it is reached only after a type check.
        /// </summary>
        public string Message { get; set; } = null!;
    }

    public sealed class PlacedAutomaticaly : PlaceOrderResult
    {
        /// <summary>
        /// Only the automatic variant carries a payment URL.
        /// </summary>
        public string PaymentUrl { get; set; } = null!;

        public string Message { get; set; } = null!;
    }

    public sealed class SentForManualProcessing : PlaceOrderResult
    {
        public string Message { get; set; } = null!;
    }
}
