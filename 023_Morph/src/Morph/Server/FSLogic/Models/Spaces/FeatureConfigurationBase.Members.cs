namespace Morph.Server.FSLogic.Models.Spaces;

public abstract partial class FeatureConfigurationBase
{
    /// <summary>Whether the feature is switched on for the space.</summary>
    public SpaceFeatureToggle Switch => this.@switch;
}
