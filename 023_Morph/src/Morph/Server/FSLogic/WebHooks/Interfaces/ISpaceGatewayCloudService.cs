using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
  public interface ISpaceGatewayCloudService
  {
    IWebAutomationFeature GetCloudServices(IServerSpace space);

    /// <summary>
    /// Unlike GetCloudServices, this form wraps the feature in an option, which is null from C#
    /// when empty.
    /// </summary>
    FSharpOption<IWebAutomationFeature> TryGetCloudServices(IServerSpace space);

    SpaceFeatureState<IWebAutomationFeature> GetFeatureState(IServerSpace space);
  }
}
