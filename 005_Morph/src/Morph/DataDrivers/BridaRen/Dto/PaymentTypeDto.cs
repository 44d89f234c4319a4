namespace Morph.DataDrivers.BridaRen.Dto;

/// <summary>
/// One of: "CreditCard" | "WireTransfer" | "Other".
/// </summary>
public static class PaymentTypeDto
{
    /// <summary>
    /// When Other is chosen, its text is limited by PaymentMethodOtherMaxLength.
    /// </summary>
    public const string CreditCard = "CreditCard";
    public const string WireTransfer = "WireTransfer";
    public const string Other = "Other";
}
