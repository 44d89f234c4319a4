/*
 * Exposes one admin-only GET endpoint for the deployment's dashboard: it asks the dashboard
 * service for a model, passing the current request's initiator context and the cancellation token,
 * then converts that model into a DTO for the response.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.AdminDashboard;
using Morph.Server.Dto.V1.Admin.AdminDashboard;
using Morph.Server.WebConsole.DtoBuilders.V1.AdminDashboard;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    [Route("api/v1/admin/dashboard")]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class AdminDashboardApiController : BaseApiController
    {
        private readonly ICurrentInitiatorContext _currentInitiatorContext;
        private readonly IAdminDashboardService _adminDashboardService;

        /// <param name="currentInitiatorContext">WC-specific initiator context.</param>
        /// <param name="adminDashboardService">Aggregator of <see cref="AdminDashboardDto"/>.</param>
        public AdminDashboardApiController(ICurrentInitiatorContext currentInitiatorContext, IAdminDashboardService adminDashboardService)
        {
            _currentInitiatorContext = currentInitiatorContext;
            _adminDashboardService = adminDashboardService;
        }

        /// <summary>
        /// Gets the <see cref="AdminDashboardDto"/> of the deployment.
        /// </summary>
        /// <param name="cancellationToken">An <see cref="CancellationToken"/> to cancel the operation.</param>
        /// <returns>A <see cref="AdminDashboardDto"/>.</returns>
        [HttpGet]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> Get(CancellationToken cancellationToken)
        {
            // The initiator context comes from the injected per-request service; the class-level
            // service filter runs before this action.
            var model = await _adminDashboardService.GetAdminDashboardAsync(_currentInitiatorContext.InitiatorContext, cancellationToken);
            // Mapping stays in the builder, so the response carries only the DTO and never the
            // service model.
            var dto = AdminDashboardDtoBuilder.ToDto(model);
            return Ok(dto);
        }
    }
}
