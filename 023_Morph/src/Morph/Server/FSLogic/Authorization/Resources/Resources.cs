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
}

[Serializable]
public sealed class WebSpaceAclItemResource
{
    internal IServerSpaceLight serverSpace;

    internal WebSpaceAclItem aclItem;
}

/// <summary>
/// Carries the authorization service alongside the record, so the check can consult it.
/// </summary>
[Serializable]
public sealed class JournalEntityResource
{
    internal JournalEventFullRecord journalEventRecord;

    internal IAuthorizationService authorizationService;
}
