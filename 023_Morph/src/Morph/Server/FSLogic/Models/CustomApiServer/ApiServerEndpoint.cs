using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// An endpoint configuration compiled for serving: its handlers per HTTP method, the project's
    /// full path (None when the project cannot be mapped) and the route of the endpoint path.
    /// </summary>
    [Serializable]
    public sealed class ApiEndpointCompiledModel
    {
        public ApiEndpointCompiledModel(
            ApiServerEndpointConfiguration configuration,
            ApiHttpMethodHandler[] apiMethodHandlers,
            FSharpOption<string> fullProjectPath,
            CustomRoute customEndpointRoute)
        {
            this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.ApiMethodHandlers = apiMethodHandlers ?? throw new ArgumentNullException(nameof(apiMethodHandlers));
            this.FullProjectPath = fullProjectPath;
            this.CustomEndpointRoute = customEndpointRoute ?? throw new ArgumentNullException(nameof(customEndpointRoute));
            this.KnownHttpMethods = apiMethodHandlers.Select(x => x.HttpMethodBinding.HttpMethod).Distinct().ToArray();
            this.KnownNormalizedUniqHttpMethodAndRoute = apiMethodHandlers.Select(x => x.NormalizedUniqHttpMethodAndRoute).Distinct().ToArray();
        }

        public ApiServerEndpointConfiguration Configuration { get; }

        public ApiHttpMethodHandler[] ApiMethodHandlers { get; }

        public FSharpOption<string> FullProjectPath { get; }

        /// <summary>
        /// The project path compared without regard to case or slash direction, so two endpoints of
        /// one project are found whatever way their paths were written.
        /// </summary>
        public FSharpOption<string> FullProjectPathNormalized =>
            this.FullProjectPath == null
                ? FSharpOption<string>.None
                : FSharpOption<string>.Some(this.FullProjectPath.Value.Replace('\\', '/').TrimEnd('/').ToLowerInvariant());

        public CustomRoute CustomEndpointRoute { get; }

        public string[] KnownHttpMethods { get; }

        public string[] KnownNormalizedUniqHttpMethodAndRoute { get; }
    }

    /// <summary>
    /// Why an endpoint could not be compiled (an F# union of three cases, each with the exception).
    /// </summary>
    [Serializable]
    public abstract class EndpointCompilationError
    {
        internal EndpointCompilationError(Exception ex)
        {
            this.ex = ex;
        }

        public Exception ex { get; }

        public Exception GetException() => this.ex;

        public static EndpointCompilationError NewWrongCustomUrl(Exception ex) => new WrongCustomUrl(ex);

        public static EndpointCompilationError NewWrongApiHttpMethodHandler(Exception ex) => new WrongApiHttpMethodHandler(ex);

        public static EndpointCompilationError NewWrongProjectPathLocation(Exception ex) => new WrongProjectPathLocation(ex);

        public sealed class WrongCustomUrl : EndpointCompilationError
        {
            internal WrongCustomUrl(Exception ex) : base(ex)
            {
            }
        }

        public sealed class WrongApiHttpMethodHandler : EndpointCompilationError
        {
            internal WrongApiHttpMethodHandler(Exception ex) : base(ex)
            {
            }
        }

        public sealed class WrongProjectPathLocation : EndpointCompilationError
        {
            internal WrongProjectPathLocation(Exception ex) : base(ex)
            {
            }
        }
    }

    /// <summary>
    /// The outcome of compiling one endpoint configuration: Ok of the model, or Error with the
    /// errors and the configuration.
    /// </summary>
    [Serializable]
    public abstract class EndpointCompilationResult
    {
        internal EndpointCompilationResult()
        {
        }

        public static EndpointCompilationResult NewOk(ApiEndpointCompiledModel model) => new Ok(model);

        public static EndpointCompilationResult NewError(EndpointCompilationError[] err, ApiServerEndpointConfiguration configuration) =>
            new Error(err, configuration);

        public bool IsOk => this is Ok;

        public bool IsError => this is Error;

        public ApiEndpointId EndpointId => this switch
        {
            Ok ok => ok.model.Configuration.Definition.EndpointId,
            Error error => error.configuration.Definition.EndpointId,
            _ => throw new NotSupportedException()
        };

        public sealed class Ok : EndpointCompilationResult
        {
            internal Ok(ApiEndpointCompiledModel model)
            {
                this.model = model ?? throw new ArgumentNullException(nameof(model));
            }

            public ApiEndpointCompiledModel model { get; }
        }

        public sealed class Error : EndpointCompilationResult
        {
            internal Error(EndpointCompilationError[] err, ApiServerEndpointConfiguration configuration)
            {
                this.err = err ?? throw new ArgumentNullException(nameof(err));
                this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            }

            public EndpointCompilationError[] err { get; }

            public ApiServerEndpointConfiguration configuration { get; }
        }
    }

    /// <summary>
    /// The compilation of every endpoint file of an API environment, and the errors that concern no
    /// single endpoint.
    /// </summary>
    [Serializable]
    public sealed class MassEndpointCompilationResult
    {
        public MassEndpointCompilationResult(EndpointCompilationResult[] processed, Exception[] errors)
        {
            this.processed = processed ?? throw new ArgumentNullException(nameof(processed));
            this.errors = errors ?? throw new ArgumentNullException(nameof(errors));
        }

        public EndpointCompilationResult[] processed { get; }

        public Exception[] errors { get; }

        /// <summary>
        /// The result with this endpoint's compilation in place of its earlier one, or added last.
        /// </summary>
        public MassEndpointCompilationResult AddOrReplace(EndpointCompilationResult compiled)
        {
            if (compiled == null) throw new ArgumentNullException(nameof(compiled));
            var list = this.processed.ToList();
            var index = list.FindIndex(x => x.EndpointId.Equals(compiled.EndpointId));
            if (index >= 0)
            {
                list[index] = compiled;
            }
            else
            {
                list.Add(compiled);
            }

            return new MassEndpointCompilationResult(list.ToArray(), this.errors);
        }

        public MassEndpointCompilationResult Remove(ApiEndpointId endpointId) =>
            new MassEndpointCompilationResult(this.processed.Where(x => !x.EndpointId.Equals(endpointId)).ToArray(), this.errors);
    }

    /// <summary>
    /// Why an endpoint does not serve (an F# union): its URL path and method clash with other
    /// endpoints, a generic error, or its compilation failed.
    /// </summary>
    [Serializable]
    public abstract class CustomApiEndpointStateError
    {
        internal CustomApiEndpointStateError()
        {
        }

        public static CustomApiEndpointStateError NewConflictingURLPath(string message, ApiServerEndpointDefinition[] endpointDefinitions) =>
            new ConflictingURLPath(message, endpointDefinitions);

        public static CustomApiEndpointStateError NewGenericError(string message) => new GenericError(message);

        public static CustomApiEndpointStateError NewCompilationError(EndpointCompilationError[] error) => new CompilationError(error);

        public sealed class ConflictingURLPath : CustomApiEndpointStateError
        {
            internal ConflictingURLPath(string message, ApiServerEndpointDefinition[] endpointDefinitions)
            {
                this.message = message;
                this.endpointDefinitions = endpointDefinitions;
            }

            public string message { get; }

            public ApiServerEndpointDefinition[] endpointDefinitions { get; }
        }

        public sealed class GenericError : CustomApiEndpointStateError
        {
            internal GenericError(string message)
            {
                this.message = message;
            }

            public string message { get; }
        }

        public sealed class CompilationError : CustomApiEndpointStateError
        {
            internal CompilationError(EndpointCompilationError[] error)
            {
                this.error = error;
            }

            public EndpointCompilationError[] error { get; }
        }
    }

    /// <summary>
    /// The state of an endpoint in its module (an F# union): Configured (it serves), Disabled (its
    /// switch is off) or Error.
    /// </summary>
    [Serializable]
    public abstract class CustomApiEndpointState
    {
        internal CustomApiEndpointState()
        {
        }

        public static CustomApiEndpointState NewConfigured(ApiEndpointCompiledModel compiledModel) => new Configured(compiledModel);

        public static CustomApiEndpointState NewDisabled(ApiEndpointCompiledModel compiledModel) => new Disabled(compiledModel);

        public static CustomApiEndpointState NewError(CustomApiEndpointStateError error) => new Error(error);

        public bool IsConfigured => this is Configured;

        public bool IsDisabled => this is Disabled;

        public bool IsError => this is Error;

        /// <summary>The compiled model of a configured or disabled endpoint; None for an endpoint in error.</summary>
        public Microsoft.FSharp.Core.FSharpOption<ApiEndpointCompiledModel> EndpointModelOption() => this switch
        {
            Configured configured => Microsoft.FSharp.Core.FSharpOption<ApiEndpointCompiledModel>.Some(configured.compiledModel),
            Disabled disabled => Microsoft.FSharp.Core.FSharpOption<ApiEndpointCompiledModel>.Some(disabled.compiledModel),
            _ => Microsoft.FSharp.Core.FSharpOption<ApiEndpointCompiledModel>.None,
        };

        public sealed class Configured : CustomApiEndpointState
        {
            internal Configured(ApiEndpointCompiledModel compiledModel)
            {
                this.compiledModel = compiledModel ?? throw new ArgumentNullException(nameof(compiledModel));
            }

            public ApiEndpointCompiledModel compiledModel { get; }
        }

        public sealed class Disabled : CustomApiEndpointState
        {
            internal Disabled(ApiEndpointCompiledModel compiledModel)
            {
                this.compiledModel = compiledModel ?? throw new ArgumentNullException(nameof(compiledModel));
            }

            public ApiEndpointCompiledModel compiledModel { get; }
        }

        /// <summary>
        /// Holds the Error case's field; a C# class cannot hold a member named as itself.
        /// </summary>
        public abstract class ErrorCase : CustomApiEndpointState
        {
            private protected ErrorCase(CustomApiEndpointStateError error)
            {
                this.Error = error ?? throw new ArgumentNullException(nameof(error));
            }

            public CustomApiEndpointStateError Error { get; }
        }

        public sealed class Error : ErrorCase
        {
            internal Error(CustomApiEndpointStateError error) : base(error)
            {
            }
        }
    }

    /// <summary>
    /// An endpoint of an API server module: its configuration, the endpoints it shares a project or
    /// a URL path with, its state and the parse of its URL path.
    /// </summary>
    [Serializable]
    public sealed class ApiServerEndpoint : ServerEndpoint<ApiEndpointId, ApiServerEndpointDefinition, ApiServerEndpointConfiguration>
    {
        public ApiServerEndpoint(
            ApiServerEndpointConfiguration configuration,
            ApiEndpointCrossLinks crossLinks,
            CustomApiEndpointState endpointState,
            CustomRouteParseResult customRouteParseResult)
        {
            this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.CrossLinks = crossLinks ?? throw new ArgumentNullException(nameof(crossLinks));
            this.EndpointState = endpointState ?? throw new ArgumentNullException(nameof(endpointState));
            this.CustomRouteParseResult = customRouteParseResult ?? throw new ArgumentNullException(nameof(customRouteParseResult));
        }

        public override ApiServerEndpointConfiguration Configuration { get; }

        public ApiEndpointCrossLinks CrossLinks { get; }

        public CustomApiEndpointState EndpointState { get; }

        public CustomRouteParseResult CustomRouteParseResult { get; }

        public override ApiEndpointId EndpointId => this.Configuration.Definition.EndpointId;

        public override ApiServerEndpointDefinition Definition => this.Configuration.Definition;

        public override bool IsEnabled => this.Configuration.Switch.IsEnabled;
    }

    /// <summary>
    /// The endpoints of a module, in the order of their files.
    /// </summary>
    [Serializable]
    public sealed class ApiServerEndpointsCollection
    {
        public ApiServerEndpointsCollection(ApiServerEndpoint[] items)
        {
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public ApiServerEndpoint[] Items { get; }

        public FSharpOption<ApiServerEndpoint> TryGetEndpointOption(ApiEndpointId endpointId)
        {
            var found = this.Items.FirstOrDefault(x => x.EndpointId.Equals(endpointId));
            return found == null ? FSharpOption<ApiServerEndpoint>.None : FSharpOption<ApiServerEndpoint>.Some(found);
        }
    }

    /// <summary>
    /// An endpoint whose route matched a request URL, with the parameters the route captured.
    /// </summary>
    public sealed class ApiServerEndpointMatch
    {
        public ApiServerEndpointMatch(ApiServerEndpoint apiServerEndpoint, CustomRouteMatchedParameters matchedParameters,
            ApiEndpointCompiledModel endpointModel)
        {
            this.ApiServerEndpoint = apiServerEndpoint ?? throw new ArgumentNullException(nameof(apiServerEndpoint));
            this.MatchedParameters = matchedParameters ?? throw new ArgumentNullException(nameof(matchedParameters));
            this.EndpointModel = endpointModel ?? throw new ArgumentNullException(nameof(endpointModel));
        }

        public ApiServerEndpoint ApiServerEndpoint { get; }

        public CustomRouteMatchedParameters MatchedParameters { get; }

        public ApiEndpointCompiledModel EndpointModel { get; }
    }

    /// <summary>
    /// The one handler a request is routed to, the route parameters, and the project to run.
    /// </summary>
    public sealed class ApiServerRoutedEndpoint
    {
        public ApiServerRoutedEndpoint(ApiHttpMethodHandler apiHttpMethodHandler, CustomRouteMatchedParameters matchedParameters,
            string fullProjectPath, ApiServerEndpointDefinition endpointDefinition)
        {
            this.ApiHttpMethodHandler = apiHttpMethodHandler ?? throw new ArgumentNullException(nameof(apiHttpMethodHandler));
            this.MatchedParameters = matchedParameters ?? throw new ArgumentNullException(nameof(matchedParameters));
            this.FullProjectPath = fullProjectPath ?? throw new ArgumentNullException(nameof(fullProjectPath));
            this.EndpointDefinition = endpointDefinition;
        }

        public ApiHttpMethodHandler ApiHttpMethodHandler { get; }

        public CustomRouteMatchedParameters MatchedParameters { get; }

        public string FullProjectPath { get; }

        public FSharpOption<ApiServerEndpointDefinition> EndpointDefinition { get; }
    }
}
