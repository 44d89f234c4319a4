/*
 * Defines one requirement set, for listing a space's web connectors, as a single
 * SpaceWebConnectorsAuthorizationRequirement in a static array.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Space authorization requirements related to the connector service
/// </summary>
public class SpaceWebConnectorsOperations
{
    /// <summary>
    /// Static, so callers reach it through the class name without creating an instance.
    /// </summary>
    public static readonly IAuthorizationRequirement[] SpaceWebConnectorsListRequirements =
        new IAuthorizationRequirement[]
            {
                new SpaceWebConnectorsAuthorizationRequirement(SpaceWebConnectorsOperationName.SpaceWebConnectorsList)
            };
}
