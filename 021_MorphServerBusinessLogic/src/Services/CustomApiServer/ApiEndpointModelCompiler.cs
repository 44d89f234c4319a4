/*
 * Turns one endpoint configuration into either a compiled model or a result that carries every
 * problem found, and throws only on null arguments. It checks the URL template with the route
 * parser and builds one handler per configured HTTP method. It then reports HTTP methods declared
 * more than once and checks that the optional project path is relative, mapping it through the
 * file system of the computing agent resolved for the server space. Errors from all stages go into
 * one list, and the compiled model is built only when that list ends up empty.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.BusinessLogic.Helper;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public class ApiEndpointModelCompiler : IApiEndpointModelCompiler
{
    private readonly IApiServerHttpMethodHandlerCompiler _apiServerHttpMethodHandlerCompiler;
    private readonly ICustomApiRouteParser _routeParser;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;

    public ApiEndpointModelCompiler(
        IApiServerHttpMethodHandlerCompiler apiServerHttpMethodHandlerCompiler, 
        ICustomApiRouteParser routeParser,
        IComputingAgentResolvingService computingAgentResolvingService
        )
    {
        _apiServerHttpMethodHandlerCompiler = apiServerHttpMethodHandlerCompiler;
        _routeParser = routeParser;
        _computingAgentResolvingService = computingAgentResolvingService;
    }

    /// <summary>
    /// Wraps the collected errors together with the configuration they belong to.
    /// </summary>
    private EndpointCompilationResult Error(EndpointCompilationError[] err, ApiServerEndpointConfiguration configuration)
    {
        if (err == null) throw new ArgumentNullException(nameof(err));
        if (configuration == null) throw new ArgumentNullException(nameof(configuration));
        return EndpointCompilationResult.NewError(err, configuration);
    }

    /// <summary>
    /// The configuration is checked for null but is not passed into the Ok result; only the model
    /// is.
    /// </summary>
    private EndpointCompilationResult Ok(ApiEndpointCompiledModel model, ApiServerEndpointConfiguration configuration)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));
        if (configuration == null) throw new ArgumentNullException(nameof(configuration));
        return EndpointCompilationResult.NewOk(model);
    }

    public async Task<EndpointCompilationResult> CompileEndpointModelAsync(
        IServerSpace serverSpace,
        ApiServerEnvironment apiServerEnvironment,
        ApiServerEndpointConfiguration endpointConfiguration)
    {
        if (serverSpace == null) throw new ArgumentNullException(nameof(serverSpace));
        if (apiServerEnvironment == null) throw new ArgumentNullException(nameof(apiServerEnvironment));
        if (endpointConfiguration == null) throw new ArgumentNullException(nameof(endpointConfiguration));
        
        var errors = new List<EndpointCompilationError>();

        // Parse and validate the endpoint path
        var urlParsedResult = _routeParser.Parse(endpointConfiguration.Definition.UrlPath);

        // A bad URL is recorded rather than returned, so the later checks still run and can add
        // their own errors.
        if (urlParsedResult is CustomRouteParseResult.Error err)
        {
            errors.Add(EndpointCompilationError.NewWrongCustomUrl(err.ex));
        }


        // Compile all the handlers with HTTP methods specified
        var handlers = new List<ApiHttpMethodHandler>();

        foreach (var actionMethodBindingConfig in endpointConfiguration.Handler.Methods)
        {
            try
            {
                // obtain the pre-built handler
                var apiHttpMethodHandler = _apiServerHttpMethodHandlerCompiler.BuildHandler(endpointConfiguration,
                    actionMethodBindingConfig);

                handlers.Add(apiHttpMethodHandler);
            }
            catch (Exception ex)
            {
                // When the URL failed to parse, handler build failures are dropped, so the URL
                // error is the only handler-stage report. In every case a failed handler is left
                // out of the list.
                if (urlParsedResult.IsOk)
                {
                    // Let the url checks come first in the report list
                    errors.Add(EndpointCompilationError.NewWrongApiHttpMethodHandler(ex));
                }
            }
        }

        // detect Duplicated HTTP declarations
        {
            // This runs on the raw configuration, so it fires even when building failed. For
            // example, three entries with GET and POST, GET give one group, reported once as
            // "Duplicated HTTP methods: GET".
            var duplicatedDeclarations = endpointConfiguration.Handler.Methods.GroupBy(x => x.HttpMethod).Where(g => g.Count() > 1).ToArray();
            if (duplicatedDeclarations.Length > 0)
            {
                string message =
                    $"Duplicated HTTP methods: {string.Join(", ", duplicatedDeclarations.Select(x=>x.Key))}";
                
                errors.Add(EndpointCompilationError.NewWrongApiHttpMethodHandler(new Exception(message)));
            }
        }
        


        // Stays None when no project path is configured, when the path is rejected or when mapping
        // it fails.
        Microsoft.FSharp.Core.FSharpOption<string> projectPath = Microsoft.FSharp.Core.FSharpOption<string>.None;

        // verify the project path
        if (endpointConfiguration.Handler.ProjectPath.IsSome())
        {
            try
            {
                // test path is not relative
                if(PathUtilityHelper.IsPathFullyQualified(endpointConfiguration.Handler.ProjectPath.Value))
                {
                    errors.Add(
                        EndpointCompilationError.NewWrongProjectPathLocation(
                            new Exception("The project location is an absolute path, but it is expected to be relative."))
                        );
                }
                else
                {
                    // The relative path is resolved against the environment base path; any
                    // exception from resolving or mapping is caught below and reported as an
                    // unmappable path.
                    var mapped = await _computingAgentResolvingService
                        .ResolveAgent(serverSpace)
                        .FileSystem
                        .MapPathAsync(apiServerEnvironment.Settings.EnvironmentBasePath,
                            endpointConfiguration.Handler.ProjectPath.Value)
                        .ConfigureAwait(false);

                    // A null or empty mapping result leaves the option as None instead of
                    // Some("").
                    projectPath = OptionExt.SomeIfNotNullOrEmptyString(mapped);
                }
            }
            catch (Exception e)
            {
                errors.Add(
                    EndpointCompilationError.NewWrongProjectPathLocation(
                        new Exception("Unable to map project path", e))
                );
            }
        } 
        
        // Any error from any stage discards the handlers and the mapped path that were built.
        if (errors.Any())
        {
            return Error(errors.ToArray(), endpointConfiguration);
        }
        else
        {
            // With no errors recorded, the parse did not produce an Error case. The route is taken
            // from the Ok case, or is null if the result is neither case.
            var result = new ApiEndpointCompiledModel(
                endpointConfiguration,
                handlers.ToArray(), 
                projectPath,
                (urlParsedResult as CustomRouteParseResult.Ok)?.route 
            );

            return Ok(result, endpointConfiguration);
        }
    }
}
