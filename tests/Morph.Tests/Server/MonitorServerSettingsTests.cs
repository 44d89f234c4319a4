using System;
using System.IO;
using System.IO.Abstractions;
using System.Xml.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The server monitor edits the port in the server's settings.xml under the system folder: it reads the
// file through the server's settings class, sets the port and writes the file back (Monitor MainWindow
// with SettingsControl.ApplySettings); the server then reads the new port and keeps the rest.
public class MonitorServerSettingsTests
{
    [Fact]
    public void Port_set_by_the_monitor_is_read_back_from_the_settings_file()
    {
        var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var path = new SystemPathResolver(new FileSystem(), AppContext.BaseDirectory, root).GetSettingsXmlPath();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        try
        {
            new ServerSettings(root) { LogsFolder = Path.Combine(root, "logs"), Port = 6330 }.ToXml().Save(path);

            var settings = ServerSettings.ReadFromXml(XDocument.Load(path), root);
            settings.Port = 6331;
            settings.ToXml().Save(path);

            var read = ServerSettings.ReadFromXml(XDocument.Load(path), root);
            Assert.Equal(6331, read.Port);
            Assert.Equal(Path.Combine(root, "logs", "Server log"), read.ServerLogsFolder);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
