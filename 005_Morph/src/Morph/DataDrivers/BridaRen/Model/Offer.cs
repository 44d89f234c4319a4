using System.Linq;

namespace Morph.DataDrivers.BridaRen.Model;

public abstract class Offer
{
    protected Offer()
    {
    }

    /// <summary>
    /// Means nothing is offered; Reason may be null.
    /// </summary>
    public sealed class None : Offer
    {
        public string? Reason { get; set; }
    }

    /// <summary>
    /// Represents an offer to purchase products.
    /// </summary>
    /// <remarks>
    /// Until the team is migrating APIs from Option-based NSwag autoclient with Definitely typed DTOs,
    /// we can just represent None and Some values as nulls. This means that the "CollectIntent" value should
    /// be represented as PurchaseOffer with null ProductsSet.
    /// Note that null appears only at DTO-domain type conversion and should be followed with Match by case
    /// of null to map it to either PurchaseOffer or CollectIntentOffer domain type.
    /// </remarks>
    public sealed class PurchaseOffer : Offer
    {
        /// <summary>
        /// Defaults to an empty set, not null; null is what marks a collect-intent case during DTO
        /// mapping.
        /// </summary>
        public ProductsSet? ProductsSet { get; set; } = new();
        public bool RequestCustomerDetails { get; set; }
        public OfferDateKind OfferDateKind { get; set; }

        /// <summary>
        /// Only an absolute date kind counts as a new purchase; every other kind returns false.
        /// </summary>
        public bool IsNewPurchase() => this.OfferDateKind == OfferDateKind.Absolute;
    }

    public sealed class CollectIntentOffer : Offer
    {
        public string? Reason { get; set; }
        public bool RequestCustomerDetails { get; set; }
    }
}
