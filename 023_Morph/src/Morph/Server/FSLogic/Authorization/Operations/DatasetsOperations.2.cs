/*
 * Groups the requirement sets for reading and downloading datasets. Each field is a one-element
 * array wrapping a DatasetsOperationName value in a DatasetAuthorizationRequirement, created once
 * with the type.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public class DatasetsOperations
{
  #region Operations

  /// <summary>
  /// Dataset and catalog sources in the analysis view carry separate operation names, so a check
  /// for one does not cover the other.
  /// </summary>
  public readonly static IAuthorizationRequirement[] GetSourceDataset = [new DatasetAuthorizationRequirement(DatasetsOperationName.GetSourceDsetAnalysisView)];

  public readonly static IAuthorizationRequirement[] GetSourceCatalog = [new DatasetAuthorizationRequirement(DatasetsOperationName.GetSourceCatalogAnalysisView)];

  public readonly static IAuthorizationRequirement[] GetChartDataset = [new DatasetAuthorizationRequirement(DatasetsOperationName.GetChartDatasetRequest)];

  public readonly static IAuthorizationRequirement[] GetBoardSectionDataset = [new DatasetAuthorizationRequirement(DatasetsOperationName.GetBoardSectionDataset)];

  public readonly static IAuthorizationRequirement[] DownloadDatasetInAnalysisView = [new DatasetAuthorizationRequirement(DatasetsOperationName.DownloadInAnalysisView)];

  #endregion
}
