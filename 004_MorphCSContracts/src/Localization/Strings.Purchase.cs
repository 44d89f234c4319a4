namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // The resource keys the licence purchase wizard (010 Morph.Purchase) localizes by name (LocalizeText(nameof(...))):
        // the two runs around the support address on the review step, the text of its Next button, the labels of the
        // review rows, and the text before the contact link once an order is sent for manual processing. Each is its
        // own key.
        public const string Purchase_AddressInfoBefore = nameof(Purchase_AddressInfoBefore);
        public const string Purchase_AddressInfoAfter = nameof(Purchase_AddressInfoAfter);
        public const string Purchase_NextButtonText = nameof(Purchase_NextButtonText);
        public const string Purchase_ReviewSubmitOrderHeader = nameof(Purchase_ReviewSubmitOrderHeader);
        public const string Purchase_ReviewSubmitOfferFromVendor = nameof(Purchase_ReviewSubmitOfferFromVendor);
        public const string Purchase_ReviewSubmitPlacedFor = nameof(Purchase_ReviewSubmitPlacedFor);
        public const string Purchase_ReviewSubmitPlacedForVoluntierValue = nameof(Purchase_ReviewSubmitPlacedForVoluntierValue);
        public const string Purchase_ReviewSubmitPlacedForVoluntierDescription = nameof(Purchase_ReviewSubmitPlacedForVoluntierDescription);
        public const string Purchase_ReviewSubmitEmail = nameof(Purchase_ReviewSubmitEmail);
        public const string Purchase_ReviewSubmitFullName = nameof(Purchase_ReviewSubmitFullName);
        public const string Purchase_ReviewSubmitOrganization = nameof(Purchase_ReviewSubmitOrganization);
        public const string Purchase_ReviewSubmitCountry = nameof(Purchase_ReviewSubmitCountry);
        public const string Purchase_ReviewSubmitAddress1 = nameof(Purchase_ReviewSubmitAddress1);
        public const string Purchase_ReviewSubmitCity = nameof(Purchase_ReviewSubmitCity);
        public const string Purchase_ReviewSubmitZipCode = nameof(Purchase_ReviewSubmitZipCode);
        public const string Purchase_ReviewSubmitTaxId = nameof(Purchase_ReviewSubmitTaxId);
        public const string Purchase_ReviewSubmitPaymentType = nameof(Purchase_ReviewSubmitPaymentType);
        public const string Purchase_ReviewSubmitVendorNote = nameof(Purchase_ReviewSubmitVendorNote);
        public const string SentForManualProcessing_AfterDescription = nameof(SentForManualProcessing_AfterDescription);
        // The title of the terms and conditions the review step's terms link opens.
        public const string Common_TermsConditions = nameof(Common_TermsConditions);

        // The review row label of the purchase order number (read as it is, not by name).
        public const string Purchase_ReviewSubmitPurchaseOrder = "Purchase order";

        // The names of the wizard's required fields, which the required-field checks put in their messages.
        public const string RequiredEmail = "Email";
        public const string RequiredPersonFullName = "Person full name";
        public const string RequiredCountry = "Country";
        public const string RequiredAddressLine1 = "Address line 1";
        public const string RequiredCity = "City";

        // The prompt of the email verification step, which asks the user to confirm that the email arrived
        // ({0}: the address it was sent to).
        public const string EmailVerificationPrompt = "Email verification: confirm that the email sent to {0} arrived.";

        // The support address the review step links to (the address 005 FallBackEmailBuilder writes its emails to).
        public const string Common_SupportEmail = "support@tordanix.com";
    }
}
