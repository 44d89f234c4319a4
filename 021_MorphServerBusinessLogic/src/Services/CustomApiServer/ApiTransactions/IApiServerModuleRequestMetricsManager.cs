/*
 * Declares lookup of API and OData request metrics by space name, removal of a space's data, and
 * shutdown.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IApiServerModuleRequestMetricsManager
{
    ApiServerModuleRequestMetrics GetApiBySpaceName (string spaceName);
    ODataModuleRequestMetrics GetODataBySpaceName (string spaceName);
    void RemoveSpaceData (string spaceName);
    void Shutdown();
}
