using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// A space's custom API server: its environment, its endpoints and OData endpoints, the
    /// compilation of its endpoint files and its state as a space feature.
    /// </summary>
    public sealed class ApiServerModule : ISpaceFeatureModule<object>
    {
        public ApiServerModule(
            ApiServerEnvironment environment,
            ApiServerEndpointsCollection endpoints,
            ODataEndpointsCollection odataEndpoints,
            string spaceName,
            MassEndpointCompilationResult massEndpointCompilationResult,
            SpaceFeatureState<object> state)
        {
            this.Environment = environment ?? throw new ArgumentNullException(nameof(environment));
            this.Endpoints = endpoints ?? throw new ArgumentNullException(nameof(endpoints));
            this.ODataEndpoints = odataEndpoints ?? throw new ArgumentNullException(nameof(odataEndpoints));
            this.SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            this.MassEndpointCompilationResult = massEndpointCompilationResult ?? throw new ArgumentNullException(nameof(massEndpointCompilationResult));
            this.State = state ?? throw new ArgumentNullException(nameof(state));
            this.CrossLinks = ApiServerEnvironmentCrossLinks.Empty(spaceName);
        }

        public ApiServerEnvironment Environment { get; }

        public ApiServerEndpointsCollection Endpoints { get; }

        public ODataEndpointsCollection ODataEndpoints { get; }

        public string SpaceName { get; }

        public MassEndpointCompilationResult MassEndpointCompilationResult { get; }

        public SpaceFeatureState<object> State { get; private set; }

        /// <summary>
        /// The spaces whose API environment shares this one's base URL or base folder; the
        /// orchestrator sets them each time it checks the modules against each other.
        /// </summary>
        public ApiServerEnvironmentCrossLinks CrossLinks { get; private set; }

        public void SetCrossLinks(ApiServerEnvironmentCrossLinks crossLinks)
        {
            this.CrossLinks = crossLinks ?? throw new ArgumentNullException(nameof(crossLinks));
        }

        public SpaceFeatureState<object> FeatureState => this.State;

        public Task SetStateAsync(SpaceFeatureState<object> state)
        {
            this.State = state ?? throw new ArgumentNullException(nameof(state));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The module answers requests while it operates, and also while it reloads a new
        /// configuration (the console shows both as operational).
        /// </summary>
        public bool IsRunnable() => this.State.IsSuccessfullyActivated();
    }

    /// <summary>
    /// What reading one endpoint file gave (an F# union): the configuration, an id another file
    /// already has, or the error of reading it.
    /// </summary>
    [Serializable]
    public abstract class ApiEndpointConfigurationDataResult
    {
        internal ApiEndpointConfigurationDataResult()
        {
        }

        public static ApiEndpointConfigurationDataResult NewOK(ApiServerEndpointConfiguration configuration) => new OK(configuration);

        public static ApiEndpointConfigurationDataResult NewDuplicatedId(ApiEndpointId endpointId) => new DuplicatedId(endpointId);

        public static ApiEndpointConfigurationDataResult NewFileAccessError(Exception ex) => new FileAccessError(ex);

        public sealed class OK : ApiEndpointConfigurationDataResult
        {
            internal OK(ApiServerEndpointConfiguration configuration)
            {
                this.configuration = configuration;
            }

            public ApiServerEndpointConfiguration configuration { get; }
        }

        public sealed class DuplicatedId : ApiEndpointConfigurationDataResult
        {
            internal DuplicatedId(ApiEndpointId endpointId)
            {
                this.endpointId = endpointId;
            }

            public ApiEndpointId endpointId { get; }
        }

        public sealed class FileAccessError : ApiEndpointConfigurationDataResult
        {
            internal FileAccessError(Exception ex)
            {
                this.ex = ex;
            }

            public Exception ex { get; }
        }
    }

    /// <summary>
    /// One endpoint file and what reading it gave.
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointConfigurationEnvelope
    {
        public ApiEndpointConfigurationEnvelope(string filePath, ApiEndpointConfigurationDataResult dataResult)
        {
            this.filePath = filePath;
            this.dataResult = dataResult ?? throw new ArgumentNullException(nameof(dataResult));
        }

        public string filePath { get; }

        public ApiEndpointConfigurationDataResult dataResult { get; }
    }

    /// <summary>
    /// The endpoint files of an API environment as read: an error that stopped the whole read, the
    /// errors that concern no single file, and one envelope per file.
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointConfigurationsContent
    {
        public ApiEndpointConfigurationsContent(FSharpOption<Exception> fatalError, Exception[] readErrors,
            ApiEndpointConfigurationEnvelope[] endpointConfigurations)
        {
            this.fatalError = fatalError;
            this.readErrors = readErrors ?? Array.Empty<Exception>();
            this.endpointConfigurations = endpointConfigurations ?? Array.Empty<ApiEndpointConfigurationEnvelope>();
        }

        public FSharpOption<Exception> fatalError { get; }

        public Exception[] readErrors { get; }

        public ApiEndpointConfigurationEnvelope[] endpointConfigurations { get; }
    }
}
