using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
  public interface IWebAutomationConfigurationRetriever
  {
    WebAutomationEnvironment RetrieveEnvironment(IServerSpace space, CancellationToken cancellationToken);

    /// <summary>
    /// Lookup failure for the space name comes back in the Error case rather than as an exception.
    /// </summary>
    Task<FSharpResult<WebSpaceLink, Exception>> RetrieveWebSpaceLinkAsync(string spaceName,
      CancellationToken cancellationToken);
  }
}
