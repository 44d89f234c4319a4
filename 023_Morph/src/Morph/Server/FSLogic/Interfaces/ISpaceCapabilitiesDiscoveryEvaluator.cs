/*
 * Declares computing the space permissions that an initiator context has in one server space.
 */
using System.Collections.Generic;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpaceCapabilitiesDiscoveryEvaluator
{
    IEnumerable<SpacePermission> Evaluate(InitiatorContext initiatorContext, IServerSpace serverSpace);
}
