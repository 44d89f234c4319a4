/*
 * Stores web task entities scoped by web space. It offers lookups by space, id or name, and
 * create, update, delete and sync-status writes driven by request objects.
 */
using Ply;
using Morph.Engine;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IWebTasksRepository
{
    WebTaskEntity[] GetAllByWebSpaceId(WebSpaceId webSpaceId);
    /// <summary>
    /// Lookups by id or name return an F# option, so callers must handle the empty case.
    /// </summary>
    FSharpOption<WebTaskEntity> GetById(WebSpaceId webSpaceId, WebTaskId webTaskId);
    FSharpOption<WebTaskEntity> GetByName(WebSpaceId webSpaceId, string webTaskName);
    WebTaskEntity Create(CreateWebTaskDbRequest request);
    WebTaskEntity Update(UpdateWebTaskDbRequest request);
    /// <summary>
    /// Delete also returns an option, while Create, Update and UpdateSyncStatus return the entity
    /// directly.
    /// </summary>
    FSharpOption<WebTaskEntity> Delete(DropWebTaskDbRequest request);
    WebTaskEntity UpdateSyncStatus(UpdateWebTaskSyncDbRequest request);
}
