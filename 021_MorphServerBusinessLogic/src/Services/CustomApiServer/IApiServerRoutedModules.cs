/*
 * Declares a Try-pattern lookup of a runnable API server module by web API URL.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public interface IApiServerRoutedModules
    {
        bool TryFindRunnableModule(string webApiUrl, out ApiServerModule apiServerModule);
    }
}
