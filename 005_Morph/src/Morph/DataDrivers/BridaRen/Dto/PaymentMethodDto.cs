namespace Morph.DataDrivers.BridaRen.Dto;

/// <summary>
/// How the buyer pays. AdditionalInfo1 only carries meaning together with Type.
/// </summary>
public sealed class PaymentMethodDto
{
    /// <summary>
    /// "bank_transfer" value only is currently
    /// supported.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// If PaymentMethod.Type == "bank_transfer",
    /// then this value must have a reference
    /// number retrieved from online banking
    /// (otherwise empty string).
    /// </summary>
    public string AdditionalInfo1 { get; set; }
}
