namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// In-app purchase user recommendation form filled by the referrer and sent to EMB API.
/// All strings are optional (null-able), but UI should ensure they are non-null when API is called.
/// </summary>
public sealed class NewRecommendation
{
    /// <summary>
    /// Every field may be null here; the caller fills them before the API call.
    /// </summary>
    public string? ReferrerFullName { get; set; }
    public string? ReferrerEmail { get; set; }
    public string? ReferrerCountry { get; set; }
    public string? RecipientFullName { get; set; }
    public string? RecipientEmail { get; set; }
    public string? RecipientCompany { get; set; }
    public string? RecommendationMonthYear { get; set; }
    public string? RecommendationDate { get; set; }
    /// <summary>
    /// Not nullable, so it defaults to false when left unset.
    /// </summary>
    public bool TordaNixDemo { get; set; }
}
