/*
 * Maps each catalog item action to a one-element requirement array naming a
 * CatalogItemOperationName value, then exposes three of those arrays again under singular names.
 * The singular fields point at the same array objects, not at copies.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public class CatalogItemOperations
{

  public readonly static IAuthorizationRequirement[] CatalogItemsCreate = [new CatalogItemAuthorizationRequirement(CatalogItemOperationName.CatalogItemCreate)];

  public readonly static IAuthorizationRequirement[] CatalogItemsDelete = [new CatalogItemAuthorizationRequirement(CatalogItemOperationName.CatalogItemDelete)];

  /// <summary>
  /// Edit names CatalogItemUpdate, so the field name and the operation name differ here.
  /// </summary>
  public readonly static IAuthorizationRequirement[] CatalogItemsEdit = [new CatalogItemAuthorizationRequirement(CatalogItemOperationName.CatalogItemUpdate)];

  public readonly static IAuthorizationRequirement[] CatalogItemsExecute = [new CatalogItemAuthorizationRequirement(CatalogItemOperationName.CatalogItemExecute)];

  /// <summary>
  /// The name 024 ComputationsApiController checks a catalog item start by (CatalogItemsExecute).
  /// </summary>
  public readonly static IAuthorizationRequirement[] CatalogItemExecute = CatalogItemsExecute;

  /// <summary>
  /// The names 024 SpaceStatesApiController checks a state's creation and change by (CatalogItemsCreate, CatalogItemsEdit).
  /// </summary>
  public readonly static IAuthorizationRequirement[] CatalogItemCreate = CatalogItemsCreate;
  /// <summary>
  /// Static initializers run top to bottom in this non-partial class, so these aliases must stay
  /// below the fields they read, or they would get null.
  /// </summary>
  public readonly static IAuthorizationRequirement[] CatalogItemUpdate = CatalogItemsEdit;
}
