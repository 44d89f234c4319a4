/*
 * Holds three querybook requirement sets, each a one-element array with a
 * QuerybookAuthorizationRequirement naming a QuerybookOperationName value.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class QuerybookOperations {
  #region Operations

  public readonly static IAuthorizationRequirement[] QuerybookOpenAndRunQueries = [new QuerybookAuthorizationRequirement(QuerybookOperationName.OpenQuerybookAndRunQueries)];

  /// <summary>
  /// QuerybookEdit names ModifyQuerybook, while EditAndSaveQuerybook below names
  /// ModifyAndSaveQuerybook; these are separate operations.
  /// </summary>
  public readonly static IAuthorizationRequirement[] QuerybookEdit = [new QuerybookAuthorizationRequirement(QuerybookOperationName.ModifyQuerybook)];

  public readonly static IAuthorizationRequirement[] EditAndSaveQuerybook = [new QuerybookAuthorizationRequirement(QuerybookOperationName.ModifyAndSaveQuerybook)];

  #endregion
}
