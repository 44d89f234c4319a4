using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Authorization.Resources;

/// <summary>
/// Resource holders handed to authorization checks; each carries the space it belongs to.
/// </summary>
[Serializable]
public sealed partial class SpaceResource
{
    internal IServerSpace serverSpace;
}
