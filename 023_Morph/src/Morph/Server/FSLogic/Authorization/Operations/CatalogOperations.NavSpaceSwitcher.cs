/*
 * Requirement sets for the nav space switcher, each a one-element array wrapping a
 * CatalogOperationName in a CatalogAuthorizationRequirement, so these are checked as catalog
 * operations rather than catalog item operations.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class CatalogOperations {
  public readonly static IAuthorizationRequirement[] RetrieveCatalogEnvForNavSpaceSwitcher = [new CatalogAuthorizationRequirement(CatalogOperationName.RetrieveEnvironment)];

  public readonly static IAuthorizationRequirement[] RetrieveCatalogItemsListForNavSpaceSwitcher = [new CatalogAuthorizationRequirement(CatalogOperationName.CatalogItemsList)];

  public readonly static IAuthorizationRequirement[] CatalogItemsRunComputedForNavSpaceSwitcher = [new CatalogAuthorizationRequirement(CatalogOperationName.CatalogItemsRunComputed)];
}
