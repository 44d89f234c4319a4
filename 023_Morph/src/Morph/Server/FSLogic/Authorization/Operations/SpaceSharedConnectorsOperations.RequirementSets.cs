/*
 * Holds one requirement set: a one-element array with a
 * SpaceSharedConnectorAuthorizationRequirement naming
 * SharedConnectorOperationName.CopyToClipboardConnector, the same requirement type the CRUD
 * connector sets use.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class SpaceSharedConnectorsOperations {

  public readonly static IAuthorizationRequirement[] UseCopyConnectorFromClipboard = [new SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName.CopyToClipboardConnector)];

}
