using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Responsible for handling task bound requests
    /// </summary>
    public interface IWebHookTaskBoundService
{
  /// <summary>
  /// Returns task bound endpoints for the specified tenant in the form of <see cref="T:System.Collections.Generic.IDictionary`2"/>
  /// </summary>
  IDictionary<string, WebHookEndpointBindingEntity> GetAllAsEndpointIdDict(string tenantId);

  /// <summary>
  /// Returns task bound endpoints for the specified tenant id and endpoint id
  /// </summary>
  FSharpOption<WebHookEndpointBindingEntity> GetSingleEndpointId(string tenantId, string endpointId);

  /// <summary>
  /// Change task bound
  /// </summary>
  /// <returns>if not found the endpoint returns None</returns>
  Task<FSharpOption<WebHookEndpointBindingEntity>> ChangeTaskBoundAsync(string tenantId, string endpointId, OnPushReceivedAction onPushReceivedAction);
}
}
