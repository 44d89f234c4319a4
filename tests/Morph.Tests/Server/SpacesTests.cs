using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RepositoryProviders;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Spaces;
using Xunit;

namespace Morph.Tests.Server;

// The spaces of the server as the spaces manager keeps them in the spaces root folder (one folder and
// config file each), and the shared connectors of a space in its repository file.
public class SpacesTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("morph-spaces-").FullName;
    private readonly FileSystem fileSystem = new();
    private readonly SettingsManager settings;
    private readonly EventBusService bus;
    private readonly SpaceSharedConnectorsService connectors = new();
    private readonly InitiatorContext initiator = new(null, null, null, null, null, null, null);

    public SpacesTests()
    {
        var file = Path.Combine(root, "settings.xml");
        new ServerSettings(root).ToXml().Save(file);
        bus = new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        settings = new SettingsManager(fileSystem, file, bus, new SystemFolderProvider(fileSystem, root));
    }

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        Directory.Delete(root, true);
    }

    private async Task<SpacesManager> LoadedManager()
    {
        var cryptor = new Cryptor(settings.CurrentSettings);
        var manager = new SpacesManager(new SystemFolderProvider(fileSystem, root), new EventBusPipe<SpacesManager>(bus), connectors,
            new NoLicenseServerFeaturesService(), DispatchProxy.Create<IInitiatorContextFactory, Nothing>(), new SpaceStorageConfigurationFactory(settings, fileSystem),
            new ServerSpacesCollectionFactory(cryptor, new ServerSpaceAccessConfigReader(DispatchProxy.Create<IServerLogger, Nothing>(), cryptor)));
        await manager.LoadSpacesAsync(settings.CurrentSettings);
        return manager;
    }

    [Fact]
    public async Task A_space_is_created_listed_and_its_settings_changed()
    {
        var manager = await LoadedManager();
        var created = await manager.AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Sales", PublicFolder = "/data/sales", UploadsFolder = "/data/sales/in",
            SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("", RepositoryEncryptionConfig.None),
        }, initiator);
        await manager.UpdateSpaceAsync(new SpaceSaveGeneralRequest("sales", "/data/sales2", "/data/sales2/in", new[] { "ops@example.org" },
            NotificationsSuppression.RepetitiveErrorsSuppression, true, true));

        Assert.True(File.Exists(created.SpaceSettings.RepositoryFile));
        var reloaded = await LoadedManager();
        Assert.Equal(new[] { "Default", "Sales" }, reloaded.Spaces.Select(x => x.Name));
        var sales = reloaded.GetSpace("SALES")!;
        Assert.Equal(("/data/sales2", "/data/sales2/in"), (sales.SpaceSettings.PublicFolder, sales.SpaceSettings.UploadsFolder));
        Assert.Equal(created.SpaceSettings.RepositoryFile, sales.SpaceSettings.RepositoryFile);
        Assert.Equal(new[] { "ops@example.org" }, sales.EmailRecipients);
        Assert.True(sales.NotificationsSuppression.IsRepetitiveErrorsSuppression);
        Assert.True(sales.SpaceSecurity.AllowUnsignedProjects && sales.SpaceSecurity.DisableProgramsExecution);
        Assert.True(sales.SpaceFeatures.Tasks.Switch.IsEnabled);
        Assert.False(sales.SpaceFeatures.DataCatalog.Switch.IsEnabled);
        await Assert.ThrowsAnyAsync<Exception>(() => manager.AddSpaceAsync(new SpaceCreateRequest { SpaceName = "sales" }, initiator));
    }

    // A space made on the repository of another (the create dialog's "Empty" source): the spaces dashboard and the space
    // view show each the other space that shares its repository file, after a restart too.
    [Fact]
    public async Task Spaces_sharing_a_repository_name_each_other()
    {
        await (await LoadedManager()).AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Shared", SpaceRepositoryFileSource = new SpaceRepositoryFileSource.FromSpace("default", RepositoryEncryptionConfig.None),
        }, initiator);

        var reloaded = await LoadedManager();
        Assert.Equal(new[] { "Shared" }, reloaded.GetDefaultSpace().CrossLinks.ByRepositoryPath);
        Assert.Equal(new[] { "Default" }, reloaded.GetSpace("Shared")!.CrossLinks.ByRepositoryPath);
    }

    private static SharedConnectorCreateRequest NewConnector(Guid id, FSharpOption<string> writePasswordHash)
    {
        var connector = (TableauDataConnector)DataConnectorBase.Create(typeof(TableauDataConnector), id);
        connector.Name = "Sales db";
        connector.Host = "tableau.example.org";
        return new SharedConnectorCreateRequest(new DataConnectorBaseSerializer().ToSerializedConnector(connector), "tester", writePasswordHash, id);
    }

    [Fact]
    public async Task A_shared_connector_is_saved_and_listed()
    {
        var space = (await LoadedManager()).GetDefaultSpace();
        var id = Guid.NewGuid();

        var created = connectors.CreateConnector(space, NewConnector(id, FSharpOption<string>.None), initiator);

        Assert.True(created.IsOk, created.IsOk ? "" : created.ErrorValue.ToString());
        var list = connectors.GetList(space).ResultValue;
        var item = Assert.Single(list.Items);
        Assert.Equal((id, "Sales db"), (item.Id, item.ConnectorData.Name));
        Assert.False(list.IsWritePasswordRequired);
        Assert.True(connectors.CreateConnector(space, NewConnector(id, FSharpOption<string>.None), initiator).IsError);
    }

    [Fact]
    public async Task A_repository_with_a_write_password_refuses_changes_without_it()
    {
        var manager = await LoadedManager();
        var space = await manager.AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Locked", SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("w-secret", RepositoryEncryptionConfig.None),
        }, initiator);

        var refused = connectors.CreateConnector(space, NewConnector(Guid.NewGuid(), FSharpOption<string>.None), initiator);
        var saved = connectors.CreateConnector(space, NewConnector(Guid.NewGuid(), FSharpOption<string>.Some(StringUtil.GetPasswordHash("w-secret"))), initiator);

        Assert.IsType<WrongWritePasswordException>(refused.ErrorValue);
        Assert.True(saved.IsOk);
        Assert.True(connectors.GetList(space).ResultValue.IsWritePasswordRequired);
        var stale = new SharedConnectorUpdateRequest(saved.ResultValue.ConnectorData, "tester", saved.ResultValue.LastUpdated.AddSeconds(-1),
            FSharpOption<string>.Some(StringUtil.GetPasswordHash("w-secret")), saved.ResultValue.Id);
        Assert.IsType<ResyncRequiredException>(connectors.UpdateConnector(space, stale, initiator).ErrorValue);
    }

    [Fact]
    public async Task The_web_console_changes_the_write_password_of_a_repository()
    {
        var manager = await LoadedManager();
        var space = await manager.AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Locked", SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("w-old", RepositoryEncryptionConfig.None),
        }, initiator);

        var wrong = connectors.ChangeWritePassword(space, new SharedConnectorChangeWritePasswordRequest(FSharpOption<string>.Some("nope"), FSharpOption<string>.Some("w-new")), initiator);
        var changed = connectors.ChangeWritePassword(space, new SharedConnectorChangeWritePasswordRequest(FSharpOption<string>.Some("w-old"), FSharpOption<string>.Some("w-new")), initiator);

        Assert.IsType<WrongWritePasswordException>(wrong.ErrorValue);
        Assert.True(changed.IsOk, changed.IsOk ? "" : changed.ErrorValue.ToString());
        Assert.True(connectors.CreateConnector(space, NewConnector(Guid.NewGuid(), FSharpOption<string>.Some(StringUtil.GetPasswordHash("w-new"))), initiator).IsOk);
    }

    // The machine as a computing agent sees it: drives C: and D:, share Z: mapped, share Y: failed to map.
    private sealed class Drives : IDriveMappingManager
    {
        private static NetworkDrive Share(string drive, Func<MappedDriveConfig, NetworkDriveState> state) =>
            new(new NetworkDriveInfo(drive, @"\\srv\" + drive[0], Guid.NewGuid()), state(new MappedDriveConfig(drive, @"\\srv\" + drive[0])), DriveReachability.Unknown);

        public ReadOnlyCollection<NetworkDrive> Items { get; } = new(new[]
        {
            Share("Z:", NetworkDriveState.NewMapped), Share("Y:", c => NetworkDriveState.NewMapFailed(new MappingError("denied"), c)),
        });

        public Task<LocalDriveInfo[]> GetLocalDrivesAsync(CancellationToken cancellationToken) =>
            Task.FromResult(new[] { new LocalDriveInfo("D:", @"D:\", ""), new LocalDriveInfo("C:", @"C:\", "") });

        public Task<string[]> GetAvailableDrivesForMappingAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<NetworkDrive> MapDriveAsync(MapDriveRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<NetworkDrive> UnmapDriveAsync(UnMapDriveRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<NetworkDrive> UndoRemovalAsync(UndoDriveRemovalRequest request, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task RefreshDrivesAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task PackAllRemovalCandidatesAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    [Fact]
    public async Task Saved_locations_limit_a_space_to_them_and_only_those_that_can_be_reached_are_active()
    {
        var manager = await LoadedManager();
        var space = manager.GetDefaultSpace();
        ISpaceLocationsService locations = new SpaceLocationsService(space, new Drives());
        var all = await locations.GetSpaceLocationItemsAsync();

        await manager.UpdateSpaceAsync(new SpaceSaveLocationsRequest
        {
            SpaceName = space.Name,
            Locations = all.Where(x => x.Id != "LocalDrive:D:").Select(x => x.Location.LocationBase).ToList(),
        });
        var items = await locations.GetSpaceLocationItemsAsync();
        var active = await locations.GetSpaceActiveLocationsAsync();

        // A space open to all locations uses every one; the list runs public folder, local drives, network drives.
        Assert.Equal(new[] { "PublicFolder", "LocalDrive:C:", "LocalDrive:D:", "MappedDrive:Y:", "MappedDrive:Z:" }, all.Select(x => x.Id));
        Assert.All(all, x => Assert.True(x.IsEnabled));
        Assert.Equal(LocationsRestrictions.SavedList, space.Locations.LocationsRestrictions);
        Assert.Equal(new[] { ("PublicFolder", true), ("LocalDrive:C:", true), ("LocalDrive:D:", false), ("MappedDrive:Y:", true), ("MappedDrive:Z:", true) },
            items.Select(x => (x.Id, x.IsEnabled)));
        Assert.True(items.Single(x => x.Id == "MappedDrive:Y:").Availability.IsMissing);
        // The unused drive and the share that failed to map are not active.
        Assert.Equal(new[] { "PublicFolder", "LocalDrive:C:", "MappedDrive:Z:" }, active.Select(x => x.Location.LocationBase.Id));
    }

    [Fact]
    public async Task Access_changes_keep_a_set_password_and_add_none_without_one()
    {
        var manager = await LoadedManager();
        var other = await manager.AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Other", SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("", RepositoryEncryptionConfig.None),
        }, initiator);
        Task<IServerSpace> Save(string space, bool anonymous, bool pwd, string? password) => manager.UpdateSpaceAsync(new SpaceSaveAccessConfigRequest
        {
            SpaceName = space, AllowAnonymousAccess = anonymous, AllowPwdProtectedAccess = pwd, PwdProtectedPassword = password,
        });

        await Save("Default", true, true, "s3cret");
        await Save("Default", false, false, null);
        await Save(other.Name, false, true, null);

        var access = (await LoadedManager()).GetDefaultSpace().SpaceAccessConfig;
        Assert.Equal((false, false, true), (access.AllowAnonymousAccess, access.AllowPwdProtectedAccess, access.IsPwdProtectedPasswordSet));
        Assert.Empty(manager.GetSpace("Other")!.SpaceAccessConfig.Configured);
    }

    [Fact]
    public async Task An_sftp_server_enabled_without_a_root_folder_serves_the_public_folder()
    {
        var manager = await LoadedManager();
        var space = manager.GetDefaultSpace();
        var features = space.SpaceFeatures.Clone();
        features.SetSftpServer(new SftpServerFeatureConfiguration(SpaceFeatureToggle.Enabled, FSharpOption<string>.None));

        var saved = await manager.UpdateSpaceAsync(new SpaceSaveConfigurationRequest(space.Name, FSharpOption<RunAsAccountRef>.None,
            FSharpOption<string>.Some("ops"), features));

        Assert.Equal(space.SpaceSettings.PublicFolder, saved.SpaceFeatures.SftpServer.RootFolder.Value);
        Assert.Equal("ops", saved.Description.Value);
    }
}
