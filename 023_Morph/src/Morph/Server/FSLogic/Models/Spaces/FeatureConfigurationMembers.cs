namespace Morph.Server.FSLogic.Models.Spaces
{
    // The constructor and the on/off state of each space feature configuration. Each class keeps
    // its own switch field beside the base one; both are set, so a comparison with a previous
    // configuration sees the same value.

    public sealed partial class ApiServerFeatureConfiguration
    {
        public ApiServerFeatureConfiguration(SpaceFeatureToggle value)
        {
            this.@switch = value;
            // The base field is the one ToHumanReadable(prevSettings) reads from the other side.
            ((FeatureConfigurationBase)this).@switch = value;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;
    }

    public sealed partial class ConnectorsFeatureConfiguration
    {
        public ConnectorsFeatureConfiguration(SpaceFeatureToggle @switch)
        {
            this.@switch = @switch;
            // The base field is the one ToHumanReadable(prevSettings) reads from the other side.
            ((FeatureConfigurationBase)this).@switch = @switch;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;
    }

    public sealed partial class DataCatalogFeatureConfiguration
    {
        public DataCatalogFeatureConfiguration(SpaceFeatureToggle @switch)
        {
            this.@switch = @switch;
            // The base field is the one ToHumanReadable(prevSettings) reads from the other side.
            ((FeatureConfigurationBase)this).@switch = @switch;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;
    }

    public sealed partial class TasksFeatureConfiguration
    {
        public TasksFeatureConfiguration(SpaceFeatureToggle @switch)
        {
            this.@switch = @switch;
            // The base field is the one ToHumanReadable(prevSettings) reads from the other side.
            ((FeatureConfigurationBase)this).@switch = @switch;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;
    }

    public sealed partial class WebAutomationFeatureConfiguration
    {
        public WebAutomationFeatureConfiguration(SpaceFeatureToggle @switch)
        {
            this.@switch = @switch;
            // The base field is the one ToHumanReadable(prevSettings) reads from the other side.
            ((FeatureConfigurationBase)this).@switch = @switch;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;
    }

    public sealed partial class WebFilesFeatureConfiguration
    {
        public WebFilesFeatureConfiguration(SpaceFeatureToggle @switch)
        {
            this.@switch = @switch;
            // The base field is the one ToHumanReadable(prevSettings) reads from the other side.
            ((FeatureConfigurationBase)this).@switch = @switch;
        }

        public SpaceFeatureToggle Switch => this.@switch;

        public bool IsEnabled => this.@switch.IsEnabled;
    }
}
