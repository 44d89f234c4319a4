/*
 * Binds the single-change base to ISftpServerFeature features, passing one change record unchanged
 * to the base constructor.
 */
using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class SftpServerSpaceFeatureStateChanged : SpaceFeatureStateChangedBase<ISftpServerFeature>
{
    public SftpServerSpaceFeatureStateChanged(SpaceFeatureStateChangedData<ISftpServerFeature> data) : base(data)
    { }
}
