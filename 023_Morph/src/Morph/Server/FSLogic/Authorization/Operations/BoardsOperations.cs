/*
 * Holds one requirement set per board action, each an array with a single
 * BoardAuthorizationRequirement naming the matching BoardsOperationName value, built once when the
 * type is first used.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class BoardsOperations
{

  /// <summary>
  /// List, create, delete and edit each name their own operation, and no two of these arrays share
  /// an element.
  /// </summary>
  public readonly static IAuthorizationRequirement[] BoardsListRequirements = [new BoardAuthorizationRequirement(BoardsOperationName.BoardsList)];

  public readonly static IAuthorizationRequirement[] BoardsCreateRequirements = [new BoardAuthorizationRequirement(BoardsOperationName.BoardsCreate)];

  public readonly static IAuthorizationRequirement[] BoardsDeleteRequirements = [new BoardAuthorizationRequirement(BoardsOperationName.BoardsDelete)];

  public readonly static IAuthorizationRequirement[] BoardsEditRequirements = [new BoardAuthorizationRequirement(BoardsOperationName.BoardsEdit)];
}
