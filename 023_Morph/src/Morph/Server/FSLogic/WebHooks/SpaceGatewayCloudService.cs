/*
 * Resolves a space's web automation feature through the orchestrator and reports the feature's
 * state. If the orchestrator has a module for the space, that module decides. A feature object is
 * handed out only while the module is Operating or Reloading. Otherwise TryGetCloudServices
 * returns None and GetCloudServices throws an exception describing the state. When no module
 * exists, GetFeatureState falls back to the space's configuration.
 */
using System;

using Microsoft.FSharp.Core;

using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

using Morph.Server.FSLogic.WebHooks.Interfaces;

using WebAutomationFeatureState = Morph.Server.FSLogic.Models.SpaceFeatureState<Morph.Server.FSLogic.Interfaces.IWebAutomationFeature>;


namespace Morph.Server.FSLogic.WebHooks
{
  [Serializable]
  public class SpaceGatewayCloudService : ISpaceGatewayCloudService
  {
    /// <summary>
    /// This is the only source of per-space modules; every lookup below asks it again rather than
    /// caching a result.
    /// </summary>
    internal ISpaceWebAutomationServicesOrchestrator orchestrator;

    public SpaceGatewayCloudService(ISpaceWebAutomationServicesOrchestrator orchestrator)
    {
      this.orchestrator = orchestrator;
    }

    // The names ISpaceGatewayCloudService gives the two lookups below.
    public IWebAutomationFeature GetCloudServices(IServerSpace space) => getModuleModel(space);

    public FSharpOption<IWebAutomationFeature> TryGetCloudServices(IServerSpace space) => getModuleModelOption(space);

    public WebAutomationFeatureState GetFeatureState(IServerSpace space)
    {
      FSharpOption<IWebAutomationServicesFeatureModule> moduleOption = orchestrator.GetForSpace(space);

      // A non-null option is Some, so the module's own state takes precedence over configuration.
      if (moduleOption != null)
      {
        return moduleOption.Value.FeatureState;
      }

      FeatureConfigurationBase webAutomation = space.SpaceFeatures.WebAutomation;
      // Without a module, a switched web automation setting is reported as Disabled, and anything
      // else as Initializing.
      if (webAutomation.@switch.IsSwitched)
      {
        return WebAutomationFeatureState.Disabled;
      }
      return WebAutomationFeatureState.Initializing;
    }


    internal FSharpOption<IWebAutomationFeature> getModuleModelOption(IServerSpace space)
    {
      FSharpOption<IWebAutomationServicesFeatureModule> moduleOption = orchestrator.GetForSpace(space);

      if (moduleOption == null)
      {
        return null;
      }

      // Only Operating and Reloading carry a usable feature; every other state gives None.
      switch (moduleOption.Value.FeatureState)
      {
        case WebAutomationFeatureState.Operating operating:
          return FSharpOption<IWebAutomationFeature>.Some(operating.Item);
        case WebAutomationFeatureState.Reloading reloading:
          return FSharpOption<IWebAutomationFeature>.Some(reloading.Item);
        default:
          return null;
      }
    }


    internal IWebAutomationFeature getModuleModel(IServerSpace space)
    {
      FSharpOption<IWebAutomationServicesFeatureModule> moduleOption = orchestrator.GetForSpace(space);

      if (moduleOption == null)
      {
        throw new Exception("Web Automation is disabled or not properly initialized");
      }

      WebAutomationFeatureState featureState = moduleOption.Value.FeatureState;

      switch (featureState)
      {
        case WebAutomationFeatureState.Operating operating:
          return operating.Item;
        case WebAutomationFeatureState.Reloading reloading:
          return reloading.Item;
        // The last reason string becomes the message; for example, reasons ["a", "b"] give "b".
        case WebAutomationFeatureState.NotLicensed notLicensed:
          string[] reason = notLicensed.reason;
          throw new Exception(reason[reason.Length - 1]);
        case WebAutomationFeatureState.ConfigurationError configurationError:
          // Configuration errors and fatal load errors rethrow the exception stored in the state.
          throw configurationError.Item;
        case WebAutomationFeatureState.FatalLoadError fatalLoadError:
          throw fatalLoadError.Item;
        default:
          // The remaining states are told apart only as initializing versus disabled.
          if (featureState.IsInitializing)
          {
            throw new Exception("Web Automation is initializing");
          }
          throw new Exception("Web Automation is disabled");
      }
    }
  }
}
