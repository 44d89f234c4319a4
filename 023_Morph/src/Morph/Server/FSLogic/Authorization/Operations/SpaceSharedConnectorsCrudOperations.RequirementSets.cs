/*
 * Gives each shared connector action in a space its own requirement set, a one-element array
 * wrapping a SharedConnectorOperationName value in a SpaceSharedConnectorAuthorizationRequirement.
 * List, create, delete and update come first, then base settings and authorization.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class SpaceSharedConnectorsCrudOperations {
  public readonly static IAuthorizationRequirement[] ListSpaceSharedConnectors = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.ListConnectors)];

  public readonly static IAuthorizationRequirement[] CreateSpaceSharedConnector = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.CreateConnector)];

  public readonly static IAuthorizationRequirement[] DeleteSpaceSharedConnector = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.DeleteConnector)];

  public readonly static IAuthorizationRequirement[] UpdateSpaceSharedConnector = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.UpdateConnector)];

  /// <summary>
  /// Configuring base settings has a name separate from update, so it is checked on its own.
  /// </summary>
  public readonly static IAuthorizationRequirement[] ConfigureBaseSettingsForSpaceSharedConnector = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.ConfigureBaseSettings)];

  /// <summary>
  /// Authorization per space and per user use different names, AuthorizePerSpace and
  /// AuthorizePerUser, and are checked apart.
  /// </summary>
  public readonly static IAuthorizationRequirement[] AuthorizeForSpaceSharedConnector = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.AuthorizePerSpace)];

  public readonly static IAuthorizationRequirement[] AuthorizeForUserSpaceSharedConnector = [ new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.AuthorizePerUser)];

}
