/*
 * Holds the API server's license-derived settings and a running flag. InitAsync must run before
 * the settings mean anything: until then the allowance collection is empty and the space limit is
 * zero. If building fails, the error is logged and the earlier values remain.
 * BuildAllowanceCollection maps two license facts to per-method rules. StartAsync and StopAsync
 * only flip the flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;

public class ApiServerPlatformService : IApiServerPlatformService
{
    private readonly IServerFeaturesService _serverFeaturesService;
    private readonly IEventBusPipe<ApiServerPlatformService> _eventBusPipe;

    public ApiServerPlatformService(
        IServerFeaturesService serverFeaturesService,
        IEventBusPipe<ApiServerPlatformService> eventBusPipe)
    {
        _serverFeaturesService = serverFeaturesService;
        _eventBusPipe = eventBusPipe;
    }

    /// <summary>
    /// Starts empty, so method checks before InitAsync consult an empty collection.
    /// </summary>
    private HttpMethodAllowanceCollection _allowanceCollection = new(new List<HttpMethodAllowance>());

    private bool _isRunning;
    private int _maxCustomApiServerSpaces;

    public int MaxCustomApiServerSpaces => _maxCustomApiServerSpaces;
    public bool IsRunning => _isRunning;

    public Task InitAsync()
    {
        BuildData();
        return Task.CompletedTask;
    }

    protected void BuildData()
    {
        try
        {
            var maxApiServerCount = _serverFeaturesService.LicensedApiServersCount;
            var httpMethodAllowance =
                BuildAllowanceCollection(isApiServerLicensed: maxApiServerCount != 0, _serverFeaturesService.IsFeatureLicensed(ServerFeature.ApiServerHttpMethods));

            // Both fields are assigned only after both license calls have returned, so an
            // exception leaves both unchanged.
            _allowanceCollection = httpMethodAllowance;
            _maxCustomApiServerSpaces = maxApiServerCount;
        }
        catch (System.Exception ex)
        {
            _eventBusPipe.LogException(ex, "APIServer license features BuildData failed");
        }
    }

    public HttpMethodAllowanceCollection GetHttpMethodAllowanceCollection()
    {
        return _allowanceCollection;
    }

    public Task StartAsync()
    {
        _isRunning = true;
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        _isRunning = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if the provided HTTP method allowed to be served by the global API server settings.
    /// It performs only a quick preliminary check before processing the request.
    /// </summary>
    public bool IsHttpMethodAllowed(string httpMethod)
    {
        return _allowanceCollection.IsHttpMethodAllowed(httpMethod);
    }

    public HttpMethodAllowanceCollection BuildAllowanceCollection(bool isApiServerLicensed, bool isAnyApiServerHttpMethod)
    {
        // A nonzero API server count enables GET, HEAD, POST and OPTIONS, and the separate feature
        // enables PUT, PATCH and DELETE. For example, a count of 3 without the feature hides PUT,
        // PATCH and DELETE. A count of 0 with the feature leaves only those three allowed.
        var getHttpMethodUsageRule = isApiServerLicensed ? HttpMethodUsageRule.MethodAllowed : HttpMethodUsageRule.HiddenMethodNotAllowed;
        var allOtherHttpMethodUsageRule = isAnyApiServerHttpMethod ? HttpMethodUsageRule.MethodAllowed : HttpMethodUsageRule.HiddenMethodNotAllowed;
        var optionsHttpMethodUsageRule = isApiServerLicensed ? HttpMethodUsageRule.MethodAllowed : HttpMethodUsageRule.HiddenMethodNotAllowed;

        return new HttpMethodAllowanceCollection(new List<HttpMethodAllowance>
        {
            new("GET", getHttpMethodUsageRule, false),
            new("HEAD", getHttpMethodUsageRule, false),
            new("POST", getHttpMethodUsageRule, false),
            new("PUT", allOtherHttpMethodUsageRule, false),
            new("PATCH", allOtherHttpMethodUsageRule, false),
            new("DELETE", allOtherHttpMethodUsageRule, false),
            new("OPTIONS", optionsHttpMethodUsageRule, true),
        });
    }
}
