namespace Morph.DataDrivers.BridaRen.Dto;


/// <summary>
/// Represents a request payload for submitting a new product recommendation.
/// </summary>
public sealed class NewRecommendationRequestDto
{
    /// <summary>
    /// Gets or sets the full name of the person making the recommendation.
    /// </summary>
    public string ReferrerFullName { get; set; }

    /// <summary>
    /// Gets or sets the email address of the person making the recommendation.
    /// </summary>
    public string ReferrerEmail { get; set; }

    /// <summary>
    /// Gets or sets the country of the person making the recommendation.
    /// </summary>
    public string ReferrerCountry { get; set; }

    /// <summary>
    /// Gets or sets the full name of the person being recommended.
    /// </summary>
    public string RecipientFullName { get; set; }

    /// <summary>
    /// Gets or sets the email address of the person being recommended.
    /// </summary>
    public string RecipientEmail { get; set; }

    /// <summary>
    /// Gets or sets the company of the person being recommended.
    /// </summary>
    public string RecipientCompany { get; set; }

    /// <summary>
    /// Gets or sets the month and year of the planned product purchase, in "YYYY-MM" format.
    /// </summary>
    public string RecommendationMonthYear { get; set; }

    /// <summary>
    /// Gets or sets the date of the planned product purchase, in "YYYY-MM-DD" format.
    /// Optional.
    /// </summary>
    public string RecommendationDate { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether an TordaNix demo is required. Optional.
    /// </summary>
    public bool TordaNixDemo { get; set; }

    /// <summary>
    /// Copies every field one to one, with no validation or reformatting, so the date strings must
    /// already be in the formats stated on their properties. A null model throws a
    /// NullReferenceException here, because there is no guard.
    /// </summary>
    public static NewRecommendationRequestDto FromModel(Model.NewRecommendation model)
    {
        // TordaNixDemo is a non-nullable bool, so "not requested" and "not set" both serialize as
        // false.
        return new NewRecommendationRequestDto
        {
            ReferrerFullName = model.ReferrerFullName,
            ReferrerEmail = model.ReferrerEmail,
            ReferrerCountry = model.ReferrerCountry,
            RecipientFullName = model.RecipientFullName,
            RecipientEmail = model.RecipientEmail,
            RecipientCompany = model.RecipientCompany,
            RecommendationMonthYear = model.RecommendationMonthYear,
            RecommendationDate = model.RecommendationDate,
            TordaNixDemo = model.TordaNixDemo,
        };
    }
}
