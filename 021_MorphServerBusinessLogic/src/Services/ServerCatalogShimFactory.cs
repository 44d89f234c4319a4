using Microsoft.Extensions.DependencyInjection;
using Morph.FSContracts.Catalog;
using System;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Фабрика-шим для интерфейса ICatalogServiceShim
    /// </summary>
    public class ServerCatalogShimFactory : IServerCatalogShimFactory
    {
        private readonly IServiceProvider _provider;

        /// <summary>
        /// Конструктор из сервис-провайдера
        /// </summary>
        /// <param name="provider"></param>
        public ServerCatalogShimFactory(IServiceProvider provider)
        {
            _provider = provider;
        }


        /// <summary>
        /// Гарантированно возвращает сервис, или бросает исключение
        /// </summary>
        /// <returns></returns>
        public ICatalogServiceShim GetCatalogServiceShim()
        {
            // GetRequiredService throws InvalidOperationException when no ICatalogServiceShim is
            // registered, so callers never receive null; resolution happens on each call, not in
            // the constructor.
            return _provider.GetRequiredService<ICatalogServiceShim>();
        }

       
    }
}
