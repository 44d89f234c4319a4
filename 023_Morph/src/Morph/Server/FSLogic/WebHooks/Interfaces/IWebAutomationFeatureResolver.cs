/*
 * Declares lookups of the web automation feature for a space, by gateway web space, server space
 * or space name. The TryResolve overloads return an F# option. Resolve returns the feature
 * directly, and its string overload also returns the matched server space.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.WebHooks.Interfaces
{
    public interface IWebAutomationFeatureResolver
    {
        FSharpOption<IWebAutomationFeature> TryResolve(GatewayWebSpaceFqn gatewayWebSpaceFqn);
        FSharpOption<IWebAutomationFeature> TryResolve(IServerSpace space);
        IWebAutomationFeature Resolve(IServerSpace space);
        Tuple<IWebAutomationFeature, IServerSpace> Resolve(string spaceName);
        FSharpOption<IWebAutomationFeature> TryResolve(string spaceName);
        SpaceFeatureState<IWebAutomationFeature> GetFeatureState(IServerSpace space);
    }
}
