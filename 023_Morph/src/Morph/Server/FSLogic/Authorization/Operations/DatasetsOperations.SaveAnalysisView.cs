using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization.Operations;

public partial class DatasetsOperations
{
  /// <summary>
  /// Saving the analysis view of a catalog asset (021 AnalysisViewService), checked on the space.
  /// </summary>
  public readonly static IAuthorizationRequirement[] SaveAnalysisView = [new DatasetAuthorizationRequirement(DatasetsOperationName.SaveAnalysisView)];
}
