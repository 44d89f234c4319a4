using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Authorization.Resources;

[Serializable]
public sealed class SpaceTaskResource
{
    internal ServerJob task;

    internal IServerSpace serverSpace;

    public SpaceTaskResource(IServerSpace serverSpace, ServerJob task)
    {
        this.serverSpace = serverSpace;
        this.task = task;
    }
}
