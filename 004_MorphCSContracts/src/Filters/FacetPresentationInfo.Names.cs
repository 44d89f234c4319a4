namespace Morph.CSContracts.Filters;

public abstract partial class FacetPresentationInfo
{
  /// <summary>
  /// Create instantiates the presentation info types by name from this assembly and namespace,
  /// where ListFacetPresentationInfo and RegexFacetPresentationInfo stand.
  /// </summary>
  private static readonly string GeneratedAssemblyName = typeof(FacetPresentationInfo).Assembly.GetName().Name;

  private const string GeneratedNamespace = "Morph.CSContracts.Filters";
}
