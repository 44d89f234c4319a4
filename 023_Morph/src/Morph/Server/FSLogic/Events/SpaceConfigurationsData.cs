/*
 * Bundles a space's settings, security, features and access config into one snapshot, the type
 * used for the before and after values of SpaceConfigurationChangedEvent. Each read-only property
 * returns its field as stored.
 */
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Events;

public class SpaceConfigurationsData
{
    /// <summary>
    /// The fields are internal, so code in the same assembly can reassign them after construction.
    /// </summary>
    internal ServerSpaceSetting spaceSetting;
    internal ServerSpaceSecurity spaceSecurity;
    internal ServerSpaceFeatures spaceFeatures;
    internal ServerSpaceAccessConfig accessConfig;

    public SpaceConfigurationsData(
        ServerSpaceSetting spaceSetting,
        ServerSpaceSecurity spaceSecurity,
        ServerSpaceFeatures spaceFeatures,
        ServerSpaceAccessConfig accessConfig
    )
    {
        this.spaceSetting = spaceSetting;
        this.spaceSecurity = spaceSecurity;
        this.spaceFeatures = spaceFeatures;
        this.accessConfig = accessConfig;
    }

    public ServerSpaceSetting SpaceSetting => this.spaceSetting;

    public ServerSpaceSecurity SpaceSecurity => this.spaceSecurity;

    public ServerSpaceFeatures SpaceFeatures => this.spaceFeatures;

    public ServerSpaceAccessConfig AccessConfig => this.accessConfig;
}
