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
public sealed class SpaceResource
{
    internal IServerSpace serverSpace;
}

[Serializable]
public sealed class SpaceTaskResource
{
    internal ServerJob task;

    internal IServerSpace serverSpace;
}

[Serializable]
public sealed class WebTaskResource
{
    internal IServerSpace serverSpace;
}

[Serializable]
public sealed class OrphanWebTaskResource
{
    internal IServerSpace serverSpace;
}

[Serializable]
public sealed class WebSpaceResource
{
    internal IServerSpaceLight serverSpace;
}

[Serializable]
public sealed class WebSpaceAclItemResource
{
    internal IServerSpaceLight serverSpace;

    internal WebSpaceAclItem aclItem;
}

[Serializable]
public sealed class CatalogItemResource
{
    internal IServerSpace serverSpace;

    internal CatalogEntityKind catalogEntityKind;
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

[Serializable]
public sealed class ComputationItemResource
{
    internal IServerSpace serverSpace;

    internal IComputation computation;
}
