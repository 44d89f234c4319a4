using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;

/// <summary>
/// Why an HTTP method may or may not be used.
/// </summary>
public enum HttpMethodUsageRule
{
    MethodAllowed, Disabled, NotLicensed,
    /// <summary>The name the platform service gives a method that the licence does not allow.</summary>
    HiddenMethodNotAllowed = NotLicensed
}

public interface IApiServerPlatformService
{
    Task InitAsync();
    /// <summary>
    /// The permitted HTTP methods, including those disabled or not licensed.
    /// </summary>
    HttpMethodAllowanceCollection GetHttpMethodAllowanceCollection();
    Task StartAsync();
    Task StopAsync();
    bool IsHttpMethodAllowed(string httpMethod);
    
    bool IsRunning { get;  }

    /// <summary>
    /// Upper bound on the number of spaces that may run a custom API server.
    /// </summary>
    int MaxCustomApiServerSpaces { get;  }
}
