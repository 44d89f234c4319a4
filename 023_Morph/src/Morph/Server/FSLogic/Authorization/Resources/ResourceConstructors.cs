using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Authorization.Resources;

// The records' constructors, in the order their callers pass the fields.

public sealed partial class SpaceResource
{
    public SpaceResource(IServerSpace serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

public sealed partial class WebTaskResource
{
    public WebTaskResource(IServerSpace serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

public sealed partial class OrphanWebTaskResource
{
    public OrphanWebTaskResource(IServerSpace serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

public sealed partial class WebSpaceResource
{
    public WebSpaceResource(IServerSpaceLight serverSpace)
    {
        this.serverSpace = serverSpace;
    }
}

public sealed partial class CatalogItemResource
{
    public CatalogItemResource(IServerSpace serverSpace, CatalogEntityKind catalogEntityKind)
    {
        this.serverSpace = serverSpace;
        this.catalogEntityKind = catalogEntityKind;
    }
}

public sealed partial class ComputationItemResource
{
    public ComputationItemResource(IServerSpace serverSpace, IComputation computation)
    {
        this.serverSpace = serverSpace;
        this.computation = computation;
    }
}
