/*
 * Binds the single-change base to IWebAutomationFeature features, passing one change record
 * unchanged to the base constructor.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class WebAutomationSpaceFeatureStateChanged : SpaceFeatureStateChangedBase<IWebAutomationFeature>
{
    public WebAutomationSpaceFeatureStateChanged(SpaceFeatureStateChangedData<IWebAutomationFeature> data) : base(data)
    { }
}
