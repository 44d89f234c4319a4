namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    public partial class ApiServerEnvironment
    {
        public ApiServerEnvironment(ApiServerEnvironmentSettings settings, EndpointsLocationPath endpointsLocationPath)
        {
            this.settings = settings;
            this.endpointsLocationPath = endpointsLocationPath;
        }

        public ApiServerEnvironmentSettings Settings => settings;

        public EndpointsLocationPath EndpointsLocationPath => endpointsLocationPath;
    }
}
