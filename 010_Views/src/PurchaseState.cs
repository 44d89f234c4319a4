/// <summary>
/// Holds everything a purchase form gathers in one mutable object: the buyer's names and contact
/// details, billing address, card fields, terms and opt-in flags, the chosen product, and the
/// offer, order request and order result. Strings start empty and object references start null,
/// except the payment type, which starts as the credit-card case. GetProduct picks the product
/// either by SKU or by quantity, depending on the license flag. The two offer helpers read the
/// received offer, which must be set before they are called.
/// </summary>
internal sealed class PurchaseState
{
    private string _FirstName = string.Empty;
    /// <summary>
    /// When true, GetProduct ignores _ProductSku and builds the product from _DesktopProQuantity
    /// instead.
    /// </summary>
    private bool _UsesDesktopProLicense;
    private int _DesktopProQuantity;
    /// <summary>
    /// Kept apart from _DesktopProQuantity; nothing in this class converts one into the other.
    /// </summary>
    private string _LicensesCountText = string.Empty;
    private string _Notes = string.Empty;
    private string _LastName = string.Empty;
    private string _ProductSku = string.Empty;
    private Morph.DataDrivers.BridaRen.Model.OfferProductListItem? _SelectedProduct;
    /// <summary>
    /// Starts as the credit-card case, so a fresh state already has a non-null payment type before
    /// any caller sets one.
    /// </summary>
    private Morph.DataDrivers.BridaRen.Model.PaymentType _PaymentType = new Morph.DataDrivers.BridaRen.Model.PaymentType.CreditCard();
    private bool _IsOptedIn;
    private string _CardNumber = string.Empty;
    private string _CardHolder = string.Empty;
    private string _ExpiryDate = string.Empty;
    private string _SecurityCode = string.Empty;
    private string _PersonFullName = string.Empty;
    private string _Organization = string.Empty;
    private string _TaxId = string.Empty;
    private string _AddressLine1 = string.Empty;
    private string _AddressLine2 = string.Empty;
    private string _City = string.Empty;
    private Morph.CSContracts.ReferenceBooks.Countries.Country? _Country;
    private Morph.CSContracts.ReferenceBooks.Countries.State? _State;
    private string _StateCaption = string.Empty;
    private string _PostalCode = string.Empty;
    private string _PhoneNumber = string.Empty;
    private string _EmailAddress = string.Empty;
    private bool _IsTermsAccepted;
    /// <summary>
    /// Both offer helpers dereference this with the null-forgiving operator, so calling either
    /// while it is null throws a NullReferenceException.
    /// </summary>
    private Morph.DataDrivers.BridaRen.Model.ReceivedOffer? _ReceivedOffer;
    private Morph.DataDrivers.BridaRen.Model.PlaceOrderRequest? _OrderRequest;
    private Morph.DataDrivers.BridaRen.Model.PlaceOrderResult? _OrderResult;

    public PurchaseState()
    {
    }

    public string GetFirstName() => _FirstName;
    public void SetFirstName(string val) => _FirstName = val;
    public bool GetUsesDesktopProLicense() => _UsesDesktopProLicense;
    public void SetUsesDesktopProLicense(bool val) => _UsesDesktopProLicense = val;
    public int GetDesktopProQuantity() => _DesktopProQuantity;
    public void SetDesktopProQuantity(int val) => _DesktopProQuantity = val;
    public string GetLicensesCountText() => _LicensesCountText;
    public void SetLicensesCountText(string val) => _LicensesCountText = val;
    public string GetNotes() => _Notes;
    public void SetNotes(string val) => _Notes = val;
    public string GetLastName() => _LastName;
    public void SetLastName(string val) => _LastName = val;
    public string GetProductSku() => _ProductSku;
    public void SetProductSku(string val) => _ProductSku = val;
    public Morph.DataDrivers.BridaRen.Model.OfferProductListItem? GetSelectedProduct() => _SelectedProduct;
    public void SetSelectedProduct(Morph.DataDrivers.BridaRen.Model.OfferProductListItem? val) => _SelectedProduct = val;
    public Morph.DataDrivers.BridaRen.Model.PaymentType GetPaymentType() => _PaymentType;
    public void SetPaymentType(Morph.DataDrivers.BridaRen.Model.PaymentType val) => _PaymentType = val;
    public bool GetIsOptedIn() => _IsOptedIn;
    public void SetIsOptedIn(bool val) => _IsOptedIn = val;
    public string GetCardNumber() => _CardNumber;
    public void SetCardNumber(string val) => _CardNumber = val;
    public string GetCardHolder() => _CardHolder;
    public void SetCardHolder(string val) => _CardHolder = val;
    public string GetExpiryDate() => _ExpiryDate;
    public void SetExpiryDate(string val) => _ExpiryDate = val;
    public string GetSecurityCode() => _SecurityCode;
    public void SetSecurityCode(string val) => _SecurityCode = val;
    public string GetPersonFullName() => _PersonFullName;
    public void SetPersonFullName(string val) => _PersonFullName = val;
    public string GetOrganization() => _Organization;
    public void SetOrganization(string val) => _Organization = val;
    public string GetTaxId() => _TaxId;
    public void SetTaxId(string val) => _TaxId = val;
    public string GetAddressLine1() => _AddressLine1;
    public void SetAddressLine1(string val) => _AddressLine1 = val;
    public string GetAddressLine2() => _AddressLine2;
    public void SetAddressLine2(string val) => _AddressLine2 = val;
    public string GetCity() => _City;
    public void SetCity(string val) => _City = val;
    public Morph.CSContracts.ReferenceBooks.Countries.Country? GetCountry() => _Country;
    public void SetCountry(Morph.CSContracts.ReferenceBooks.Countries.Country? val) => _Country = val;
    public Morph.CSContracts.ReferenceBooks.Countries.State? GetState() => _State;
    public void SetState(Morph.CSContracts.ReferenceBooks.Countries.State? val) => _State = val;
    public string GetStateCaption() => _StateCaption;
    public void SetStateCaption(string val) => _StateCaption = val;
    public string GetPostalCode() => _PostalCode;
    public void SetPostalCode(string val) => _PostalCode = val;
    public string GetPhoneNumber() => _PhoneNumber;
    public void SetPhoneNumber(string val) => _PhoneNumber = val;
    public string GetEmailAddress() => _EmailAddress;
    public void SetEmailAddress(string val) => _EmailAddress = val;
    public bool GetIsTermsAccepted() => _IsTermsAccepted;
    public void SetIsTermsAccepted(bool val) => _IsTermsAccepted = val;
    public Morph.DataDrivers.BridaRen.Model.ReceivedOffer? GetReceivedOffer() => _ReceivedOffer;
    public void SetReceivedOffer(Morph.DataDrivers.BridaRen.Model.ReceivedOffer? val) => _ReceivedOffer = val;
    public Morph.DataDrivers.BridaRen.Model.PlaceOrderRequest? GetOrderRequest() => _OrderRequest;
    public void SetOrderRequest(Morph.DataDrivers.BridaRen.Model.PlaceOrderRequest? val) => _OrderRequest = val;
    public Morph.DataDrivers.BridaRen.Model.PlaceOrderResult? GetOrderResult() => _OrderResult;
    public void SetOrderResult(Morph.DataDrivers.BridaRen.Model.PlaceOrderResult? val) => _OrderResult = val;

    /// <summary>
    /// The license flag decides the source. With the flag off, the product is looked up by the
    /// stored SKU and the quantity is ignored. With the flag on, the SKU is ignored and the stored
    /// quantity is passed to the factory's desktop-pro method.
    /// </summary>
    public Morph.DataDrivers.BridaRen.Model.Product GetProduct()
    {
        if (!GetUsesDesktopProLicense())
            return Morph.DataDrivers.BridaRen.Model.ProductFactory.GetByProductSKU(GetProductSku());

        return Morph.DataDrivers.BridaRen.Model.ProductFactory.GetEasyMorphDesktopPro(GetDesktopProQuantity());
    }

    /// <summary>
    /// Only a purchase offer carries a product list here; any other offer kind gives null, so
    /// callers must handle null as well as an empty list.
    /// </summary>
    public System.Collections.Generic.List<Morph.DataDrivers.BridaRen.Model.OfferProductListItem>? GetOfferProducts()
    {
        if (GetReceivedOffer()!.Offer is Morph.DataDrivers.BridaRen.Model.Offer.PurchaseOffer purchaseOffer)
            return purchaseOffer.ProductsSet.Products;

        return null;
    }

    /// <summary>
    /// True only when the offer is a purchase offer and that offer reports a new purchase; any
    /// other offer kind gives false rather than throwing.
    /// </summary>
    public bool IsNewPurchaseOffer()
    {
        if (GetReceivedOffer()!.Offer is Morph.DataDrivers.BridaRen.Model.Offer.PurchaseOffer purchaseOffer)
            return purchaseOffer.IsNewPurchase();

        return false;
    }
}
