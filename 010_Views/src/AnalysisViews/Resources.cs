namespace AnalysisViews;

/// <summary>
/// The hidden strings the AnalysisViews pages read as Resources.GetString(id): each is the marker made from its id
/// alone ("_" + id); no text is decoded.
/// </summary>
internal static class Resources
{
    internal static string GetString(int id) => "_" + id;
}
