/*
 * Registers the data-catalog services and a catalog event hub, added as an IEventBusHandler, as
 * singletons, so one instance of each serves the whole container; returns the same collection for
 * chaining.
 */
using Microsoft.Extensions.DependencyInjection;

using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.DataCatalog
{
	public static class DataCatalogIocConfiguration
	{
		public static IServiceCollection AddDataCatalog(this IServiceCollection services)
		{
			services.AddSingleton<ICatalogPlatformService, CatalogPlatformService>();
			services.AddSingleton<ISpaceCatalogServicesOrchestrator, SpaceCatalogServicesOrchestrator>();
			services.AddSingleton<Morph.Server.FSLogic.Interfaces.IEventBusHandler, Morph.Server.BusinessLogic.EventBusHandlers.CatalogConfigurationsEventHub>();
			return services;
		}
	}
}
