namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// Identifies which kind of owner an analysis view is anchored to.
/// </summary>
public enum AnalysisViewOwnerKind
{
    /// <summary>
    /// Asset-anchored.
    /// </summary>
    Asset = 0,

    /// <summary>
    /// Query-anchored.
    /// </summary>
    Query = 1
}
