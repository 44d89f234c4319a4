// The network drives of a computing agent (023 DriveMappingManager on the DriveMappingOps workflows), over a
// mapper standing for the machine's net use and a settings resolver holding the account's drive settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Xunit;

namespace Morph.Tests.Server;

public class DriveMappingManagerTests
{
    sealed class Machine : INetworkDriveMapperProvider, IAgentFileSystemBase
    {
        public readonly Dictionary<string, string> Mapped = new();
        public int MapCalls;

        public Task<FSharpResult<Unit, string>> MapDriveAsync(string drive, string resourceUnc, NetworkDriveAuthentication authentication, CancellationToken cancellationToken)
        {
            MapCalls++;
            if (resourceUnc.Contains("offline")) return Task.FromResult(FSharpResult<Unit, string>.NewError("network path not found"));
            Mapped[drive] = resourceUnc;
            return Task.FromResult(FSharpResult<Unit, string>.NewOk(null));
        }

        public Task<FSharpResult<Unit, string>> UnmapDriveAsync(string drive, CancellationToken cancellationToken)
        {
            Mapped.Remove(drive);
            return Task.FromResult(FSharpResult<Unit, string>.NewOk(null));
        }

        public Task<List<SystemMappedNetworkDrive>> QueryMappedDisksAsync(CancellationToken cancellationToken) =>
            Task.FromResult(Mapped.Select(m => new SystemMappedNetworkDrive(m.Key, m.Value)).ToList());

        public Task<DriveInfoItem[]> GetDrivesAsync(CancellationToken arg) =>
            Task.FromResult(new[] { new DriveInfoItem { Name = "C:\\", IsReady = true } });
    }

    sealed class Settings : IDriveMappingSettingsResolver
    {
        public MappedDriveSettingCollection MappedDriveSettings { get; } = new();
        public string MappedXmlConfigFilePath { get; init; }
        public ISystemCoreSettings SystemCoreSettings => DispatchProxy.Create<ISystemCoreSettings, LogsOnC>();
        public void UpdateSettings() { }
    }

    public class LogsOnC : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.ReturnType == typeof(string) ? "C:\\logs" : null;
    }

    static DriveMappingManager Manager(Machine machine, Settings settings) =>
        new(@"C:\system", settings, machine, new FileSystem(), machine, DispatchProxy.Create<IServerLogger, Nothing>(), "Default");

    static NetworkDrive Drive(DriveMappingManager manager, string letter) => Assert.Single(manager.Items, d => d.Info.Drive == letter);

    [Fact]
    public async Task Mapping_unmapping_and_undoing_keep_the_list_and_the_settings_in_step_and_a_restart_reads_the_memo()
    {
        var machine = new Machine();
        machine.Mapped["X:"] = @"\\other\x";
        var settings = new Settings { MappedXmlConfigFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) };
        settings.MappedDriveSettings.Add(new MappedDriveConfig("Y:", @"\\host\y"));
        try
        {
            var manager = Manager(machine, settings);
            await manager.InitAsync(default);
            Assert.True(Drive(manager, "X:").State.IsMappedExternally);
            Assert.True(Drive(manager, "Y:").State.IsMapped);

            await Assert.ThrowsAsync<DriveAlreadyMappedException>(() => manager.MapDriveAsync(new MapDriveRequest("Y", @"\\host\y2", NetworkDriveAuthentication.Default, null), default));
            await Assert.ThrowsAsync<DriveMapException>(() => manager.MapDriveAsync(new MapDriveRequest("W", @"\\offline\w", NetworkDriveAuthentication.Default, null), default));
            NetworkDrive z = await manager.MapDriveAsync(new MapDriveRequest("z", @"\\host\z", NetworkDriveAuthentication.Default, null), default);
            Assert.Equal(new[] { "Y:", "Z:" }, settings.MappedDriveSettings.Select(c => c.Drive));

            Assert.True((await manager.UnmapDriveAsync(new UnMapDriveRequest(z.Info.Id, "Z"), default)).State.IsRemovalCandidate);
            Assert.Single(settings.MappedDriveSettings);
            Assert.True((await manager.UndoRemovalAsync(new UndoDriveRemovalRequest(z.Info.Id, "Z"), default)).State.IsMapped);
            Assert.Equal(2, settings.MappedDriveSettings.Count);
            await Assert.ThrowsAsync<DriveMapException>(() => manager.UnmapDriveAsync(new UnMapDriveRequest(Drive(manager, "X:").Info.Id, "X"), default));

            await manager.UnmapDriveAsync(new UnMapDriveRequest(z.Info.Id, "Z"), default);
            manager.SaveMemo();
            int mapCalls = machine.MapCalls;

            // The next start unmaps the removal candidate and adopts the drive it left mapped without mapping it again.
            var restarted = Manager(machine, settings);
            await restarted.InitAsync(default);
            Assert.Equal(mapCalls, machine.MapCalls);
            Assert.False(machine.Mapped.ContainsKey("Z:"));
            Assert.True(Drive(restarted, "Y:").State.IsMapped);
            Assert.DoesNotContain(restarted.Items, d => d.Info.Drive == "Z:");
        }
        finally
        {
            File.Delete(settings.MappedXmlConfigFilePath);
        }
    }
}
