using System.ServiceProcess;
using Microsoft.AspNetCore.Hosting;

namespace Morph.Server.WebConsole.Hosting
{
    /// <summary>
    /// The web console run as a Windows service (CustomWebHostWindowsServiceExtensions.RunAsCustomService): the service
    /// control manager's start starts the web host, its stop stops the host and lets it go.
    /// </summary>
    public class CustomWebHostService : ServiceBase
    {
        private readonly IWebHost _host;

        public CustomWebHostService(IWebHost host)
        {
            _host = host;
        }

        protected override void OnStart(string[] args)
        {
            _host.Start();
        }

        protected override void OnStop()
        {
            _host.StopAsync().GetAwaiter().GetResult();
            _host.Dispose();
        }
    }
}
