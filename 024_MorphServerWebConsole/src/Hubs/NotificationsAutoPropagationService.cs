/*
 * Pushes dynamic licence dashboard changes to SignalR clients. It subscribes to the licences
 * service's Changed event when it is constructed. On each change it converts the new dashboard to
 * its DTO and calls dynamicLicensesDashboardChanged on the connections in the dynamic licences
 * events group.
 */
using Microsoft.AspNet.SignalR;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using Morph.Server.WebConsole.DtoBuilders.V1;

namespace Morph.Server.WebConsole.Hubs
{
    public class NotificationsAutoPropagationService : IConsumer
    {
        private readonly IDynamicLicensesService _dynamicLicensesService;

        public NotificationsAutoPropagationService(IDynamicLicensesService dynamicLicensesService)
        {
            _dynamicLicensesService = dynamicLicensesService;
            // The subscription is made in the constructor, so notifications only flow once this
            // service has been created.
            _dynamicLicensesService.Changed += DynamicLicensesService_Changed;
        }

        private IHubContext<IClientMethodsContract> Context
        {
            get
            {
                // The hub context is looked up from GlobalHost on every access rather than stored.
                return GlobalHost.ConnectionManager.GetHubContext<NotificationsHub, IClientMethodsContract>();
            }
        }

        private void DynamicLicensesService_Changed(object sender, DashboardChangedEventArgs e)
        {
            var dynamicLicensesDashboard = DynamicLicensesDashboardDtoBuilder.ToDto(e.Dashboard);
            Context.Clients.Group(NotificationHubGroups.DynamicLicensesEvents()).dynamicLicensesDashboardChanged(dynamicLicensesDashboard);
        }
    }
}
