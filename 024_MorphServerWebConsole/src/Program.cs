using System;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole;

/// <summary>
/// The start of the server web console: the system folder (<c>--sysfolder=...</c>), its settings.xml,
/// and the web host on the loopback address at the port of the settings (<c>--port=...</c> overrides it).
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        CreateApp(args).Run();
    }

    public static WebApplication CreateApp(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        var fileSystem = new FileSystem();
        var systemFolderProvider = new SystemFolderProvider(fileSystem, builder.Configuration["sysfolder"]);
        new DevModeBootstrapper(fileSystem, systemFolderProvider.Root, AppContext.BaseDirectory).EnsureSystemFolderReady();
        var settings = ServerSettings.ReadFromXml(
            XDocument.Load(Path.Combine(systemFolderProvider.Root, "config", "settings.xml")), systemFolderProvider.Root);

        var port = builder.Configuration.GetValue("port", settings.Port);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));

        builder.Services.AddSingleton<IFileSystem>(fileSystem);
        builder.Services.AddSingleton<ISystemFolderProvider>(systemFolderProvider);
        builder.Services.AddSingleton<IServerSettings>(settings);
        builder.Services.AddControllersWithViews(options => options.Filters.Add<ModelStateValidationFilter>());

        var app = builder.Build();

        app.UseStatusCodePagesWithReExecute("/StatusCode/Error/{0}");
        app.UseRequestRewriteMiddleware();
        app.UseSignlRCors();
        app.UseRouting();
        app.MapControllerRoute("statusPage", "status/page", new { controller = "StatusPage", action = "Index" });
        app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        return app;
    }
}
