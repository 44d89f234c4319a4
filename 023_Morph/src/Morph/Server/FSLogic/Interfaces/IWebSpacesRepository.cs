using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Repository for web spaces
    /// </summary>
    public interface IWebSpacesRepository
{
  /// <summary>
  /// Returns all web spaces for the tenant
  /// </summary>
  WebSpaceEntity[] GetAllByTenant(string tenantId);

  /// <summary>
  /// Returns single web space by space name
  /// </summary>
  FSharpOption<WebSpaceEntity> GetBySpaceName(string tenantId, string spaceName);

  /// <summary>
  /// Returns single web space by external id
  /// </summary>
  FSharpOption<WebSpaceEntity> GetByExternalId(string tenantId, string externalId);

  /// <summary>
  /// Returns single web space by web space id
  /// </summary>
  FSharpOption<WebSpaceEntity> GetById(string tenantId, WebSpaceId webSpaceId);

  /// <summary>
  /// Creates a new web space
  /// </summary>
  WebSpaceEntity Create(CreateWebSpaceDbRequest request);

  /// <summary>
  /// Updates web space
  /// </summary>
  WebSpaceEntity Update(UpdateWebSpaceDbRequest request);

  /// <summary>
  /// Deletes web space. Web tasks must not be attached to the space.
  /// </summary>
  void Delete(DeleteWebSpaceDbRequest request);
}
}
