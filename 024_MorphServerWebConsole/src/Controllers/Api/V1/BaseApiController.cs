using Microsoft.AspNetCore.Mvc;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The base of the v1 API controllers. The filters, routes and access policies stand on each
    /// controller; the base itself adds nothing to a request.
    /// </summary>
    public abstract class BaseApiController : Controller
    {
    }

    /// <summary>
    /// The base of the API controllers that serve one space feature (tasks, files, pages...).
    /// </summary>
    public abstract class FeatureBaseApiController : BaseApiController
    {
    }
}
