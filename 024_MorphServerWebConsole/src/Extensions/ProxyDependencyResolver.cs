/*
 * Adapts an ASP.NET Core service provider into a SignalR dependency resolver. Lookups consult the
 * provider first and fall back to SignalR's global resolver. Every registration goes to the global
 * resolver, including the camel-case JSON serializer registered at construction.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;


namespace Morph.Server.WebConsole.Extensions
{
    public class ProxyDependencyResolver : IDependencyResolver
    {
        private readonly IServiceProvider serviceProvider;
        public ProxyDependencyResolver(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;

            // After this registration, SignalR gets this one serializer instance for
            // JsonSerializer unless the service provider supplies its own.
            ConfigureJsonSerializer();
        }
        public void Dispose() 
        {
        }

        private void ConfigureJsonSerializer()
        {
            var jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new SelectiveCamelCaseResolver(),
                Formatting = Formatting.None
            });
            
            Register(typeof(JsonSerializer), () => jsonSerializer);
        }

        public object GetService(Type serviceType)
        {
            // Both resolvers are queried on every call. The provider's result wins, and the global
            // one is used only when the provider returns null.
            var service = serviceProvider.GetService(serviceType);
            var fallbackService = GlobalHost.DependencyResolver.GetService(serviceType);
            return service ?? fallbackService;
        }

        public IEnumerable<object> GetServices(Type serviceType)
            => serviceProvider.GetServices(serviceType) ?? GlobalHost.DependencyResolver.GetServices(serviceType);

        public void Register(Type serviceType, Func<object> activator)
        {
            GlobalHost.DependencyResolver.Register(serviceType, activator);
        }

        public void Register(Type serviceType, IEnumerable<Func<object>> activators)
        {
            GlobalHost.DependencyResolver.Register(serviceType, activators);
        }
    }
}
