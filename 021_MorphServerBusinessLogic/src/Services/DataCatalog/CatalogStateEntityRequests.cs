/*
 * Request shapes for creating, updating and patching catalog state entities. Create places the
 * item under an optional parent, Update names its target by Id, and Patch carries the entity
 * object itself. Each also carries the acting user name and initiator context as public fields.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services.DataCatalog;

public class CreateStateEntityRequest
{
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public string KeyName { get; set; }
    /// <summary>
    /// Defaults to an empty array, so a create request built without rules holds no rules rather
    /// than null.
    /// </summary>
    public CatalogStateRule[] Rules { get; set; } = Array.Empty<CatalogStateRule>();
    public Guid? ParentId { get; set; }
    public string UserName;
    public InitiatorContext InitiatorContext;
}

public class UpdateStateEntityRequest
{
    public Guid Id { get; set; }
    public string KeyName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public CatalogStateRule[] Rules { get; set; }
    public string UserName;
    public InitiatorContext InitiatorContext;
}

public class PatchStateEntityRequest
{
    public CatalogEntity Entity { get; set; }
    public string KeyName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public CatalogStateRule[] Rules { get; set; }
    public string UserName;
    public InitiatorContext InitiatorContext;
}
