using System.Collections.Generic;
using App.Connectors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Authorization.DiscoveryEvaluator
{
  /// <summary>
  /// The space permissions an initiator is shown on a space (the space status): the publicly visible permissions
  /// that the rules of SpacePermissionRules grant from the space's feature switches, the initiator's effective
  /// permissions in that space (none where it has no access to it) and the server's licence features.
  /// </summary>
  public sealed class SpaceCapabilitiesDiscoveryEvaluator : ISpaceCapabilitiesDiscoveryEvaluator
  {
    /// <summary>The publicly visible permissions, in their order; set by SpacePermissionRules.</summary>
    internal static SpacePermission[] allPublicVisible;

    internal readonly IServerFeaturesService features;

    public SpaceCapabilitiesDiscoveryEvaluator(IServerFeaturesService features)
    {
      this.features = features;
    }

    public IEnumerable<SpacePermission> Evaluate(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      var permissions = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);
      var spacePermissions = permissions != null ? permissions.Value : new SpaceEffectivePermissions(serverSpace.NameNormalized, new SpaceRolePermission[0]);
      return new SpacePermissionRules.PublicVisiblePermissionEnumerator(this, serverSpace, spacePermissions);
    }
  }
}
