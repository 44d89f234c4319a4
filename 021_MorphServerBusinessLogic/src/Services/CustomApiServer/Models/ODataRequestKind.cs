/*
 * Names three kinds of OData request: entity data, metadata and service document.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Models;

public enum ODataRequestKind
{
    EntityData, Metadata, ServiceDocument
}
