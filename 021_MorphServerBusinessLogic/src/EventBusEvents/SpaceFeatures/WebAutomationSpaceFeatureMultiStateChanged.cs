/*
 * Binds the multi-change base to IWebAutomationFeature features, passing the array of change data
 * unchanged to the base constructor.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class WebAutomationSpaceFeatureMultiStateChanged : SpaceFeatureMultiStateChangedBase<IWebAutomationFeature>
{
    public WebAutomationSpaceFeatureMultiStateChanged(SpaceFeatureStateChangedData<IWebAutomationFeature>[] data) : base(data)
    { }
}
