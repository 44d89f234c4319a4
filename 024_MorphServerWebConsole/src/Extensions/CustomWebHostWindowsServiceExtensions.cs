/*
 * Runs the web host as a Windows service by wrapping it in CustomWebHostService and passing it to
 * ServiceBase.Run, which blocks until the service stops.
 */
using Microsoft.AspNetCore.Hosting;
using Morph.Server.WebConsole.Hosting;
using System.ServiceProcess;


namespace Morph.Server.WebConsole.Extensions
{
    public static class CustomWebHostWindowsServiceExtensions
    {
        public static void RunAsCustomService(this IWebHost host)
        {
            var webHostService = new CustomWebHostService(host);
            ServiceBase.Run(webHostService);
        }
    }
}
