using System;
using Morph.DataDrivers.PowerBi;

namespace Morph.Server.BusinessLogic.Boards.PowerBi;

/// <summary>
/// <see cref="BoardSection"/> subtype for a board section backed by a Power BI report.
/// </summary>
public class PowerBiSection : BoardSection, ICanBeIncomplete, IHasConfigurationError
{
    /// <summary>Catalog item ID of the assigned report.</summary>
    public Guid? CatalogItemId { get; set; }

    /// <summary>
    /// Catalog entry's URL with its placeholders substituted.
    /// </summary>
    public string? EvaluatedUrl { get; set; }

    /// <summary>Power BI dashboard ID.</summary>
    public Guid? DashboardId { get; set; }

    /// <summary>
    /// Last-minted embed token for this section. Expiry lives in
    /// <see cref="EmbedTokenExpiresAtUtc"/>.
    /// </summary>
    public string? EmbedToken { get; set; }

    /// <summary>Expiry of <see cref="EmbedToken"/>.</summary>
    public System.DateTimeOffset? EmbedTokenExpiresAtUtc { get; set; }

    /// <summary>
    /// Most-recent server-side embedding failure cached on this section.
    /// </summary>
    public PowerBiEmbeddingFailure? PowerBiFailure { get; set; }

    /// <summary>
    /// Seconds the upstream Power BI service asked us to wait before retrying.
    /// </summary>
    public int? PowerBiRetryAfterSeconds { get; set; }

    /// <summary>
    /// Disk path of the deployed asset the section points at, if any.
    /// </summary>
    public string? AssetPath { get; set; }

    /// <summary>
    /// Reports whether this section has no report assigned yet.
    /// </summary>
    /// <remarks>
    /// A section is incomplete iff <see cref="CatalogItemId"/> is null or
    /// <see cref="Guid.Empty"/>.
    /// </remarks>
    public bool IsIncomplete => CatalogItemId == Guid.Empty || CatalogItemId is null;

    /// <summary>
    /// See <see cref="IHasConfigurationError.ConfigurationError"/>. Operator-facing text on why the
    /// section is misconfigured.
    /// </summary>
    public string? ConfigurationError { get; set; }
}
