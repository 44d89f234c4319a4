/*
 * Binds the multi-change base to ISftpServerFeature features, passing the array of change data
 * unchanged to the base constructor.
 */
using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

public class SftpServerSpaceFeatureMultiStateChanged : SpaceFeatureMultiStateChangedBase<ISftpServerFeature>
{
    public SftpServerSpaceFeatureMultiStateChanged(SpaceFeatureStateChangedData<ISftpServerFeature>[] data) : base(data)
    { }
}
