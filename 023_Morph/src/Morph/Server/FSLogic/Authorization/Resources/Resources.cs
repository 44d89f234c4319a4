/*
 * Serializable wrappers that pair the subject of an authorization check with its context. That
 * context is a space, a task within a space, web tasks, a catalog entity kind, a journal event
 * with the authorization service, or a computation. Every constructor here just assigns its
 * arguments to internal fields without null checks. The evaluator reads these internal fields, not
 * public properties.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Authorization.Resources;

[Serializable]
public sealed partial class SpaceResource
{
    internal IServerSpace serverSpace;

    public SpaceResource(IServerSpace serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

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

[Serializable]
public sealed class WebTaskResource
{
    internal IServerSpace serverSpace;

    public WebTaskResource(IServerSpace serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

[Serializable]
public sealed class OrphanWebTaskResource
{
    internal IServerSpace serverSpace;

    public OrphanWebTaskResource(IServerSpace serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

/// <summary>
/// Unlike the other wrappers, this one holds an IServerSpaceLight, which exposes only Name and
/// NameNormalized. Checks on it can see only those two values.
/// </summary>
[Serializable]
public sealed class WebSpaceResource
{
    internal IServerSpaceLight serverSpace;

    public WebSpaceResource(IServerSpaceLight serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

/// <summary>
/// No constructor is declared, so both fields start at their default values. They stay that way
/// until code with internal access assigns them.
/// </summary>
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

    public CatalogItemResource(IServerSpace serverSpace, CatalogEntityKind catalogEntityKind)
    {
        this.serverSpace = serverSpace;
        this.catalogEntityKind = catalogEntityKind;
    }
}

/// <summary>
/// Carries the authorization service itself rather than a space. A check on a journal event can
/// therefore call back into that service.
/// </summary>
[Serializable]
public sealed class JournalEntityResource
{
    internal JournalEventFullRecord journalEventRecord;

    internal IAuthorizationService authorizationService;

    public JournalEntityResource(JournalEventFullRecord journalEventRecord, IAuthorizationService authorizationService)
    {
        this.journalEventRecord = journalEventRecord;
        this.authorizationService = authorizationService;
    }
}

[Serializable]
public sealed class ComputationItemResource
{
    internal IServerSpace serverSpace;

    internal IComputation computation;

    public ComputationItemResource(IServerSpace serverSpace, IComputation computation)
    {
        this.serverSpace = serverSpace;
        this.computation = computation;
    }
}
