/*
 * Maximum lengths for the fields of an order placement, such as names, organization, address
 * parts, notes, purchase order, tax ID and email.
 */
namespace Morph.DataDrivers.BridaRen.Helpers;

public static class PlaceOrderFieldsSizeLimit
{
    public const int PersonFullNameMaxLength = 100;

    public const int OrganizationMaxLength = 200;

    public const int PaymentMethodOtherMaxLength = 100;

    public const int AddressLine1MaxLength = 100;

    public const int AddressLine2MaxLength = 100;

    public const int AddressCityMaxLength = 100;

    public const int AddressZipMaxLength = 20;

    /// <summary>
    /// Notes allow 3000, far above the 100 that most text fields here allow; the zip and tax ID
    /// limits are the tightest, at 20.
    /// </summary>
    public const int NotesMaxLength = 3000;

    /// <summary>
    /// Max length of applicant PO.
    /// </summary>
    public const int PurchaseOrderMaxLength = 50;

    public const int TaxIdMaxLength = 20;

    public const int EmailMaxLength = 100;
}
