using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// Saving the server settings writes them to the settings file and tells the event bus what changed.
public class SettingsManagerTests
{
    sealed class Catcher : IEventBusHandler
    {
        public Type[] KnownMessageTypes { get; } = { typeof(OutgoingSslSettingsUpdatedEvent), typeof(ServerSpaceListingEnabledChangedEvent) };
        public BlockingCollection<EventBase> Received { get; } = new();
        public void Post(EventBase message) => Received.Add(message);
        public T Next<T>() => Received.TryTake(out var e, TimeSpan.FromSeconds(5)) ? Assert.IsType<T>(e) : throw new TimeoutException();
    }

    [Fact]
    public void Saved_server_settings_are_stored_and_their_changes_raised()
    {
        var root = Directory.CreateTempSubdirectory("morph-settings").FullName;
        var file = Path.Combine(root, "settings.xml");
        new ServerSettings(root).ToXml().Save(file);
        var catcher = new Catcher();
        var bus = new EventBusService(new IEventBusHandler[] { catcher }, DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var fileSystem = new FileSystem();
        var manager = new SettingsManager(fileSystem, file, bus, new SystemFolderProvider(fileSystem, root));
        var before = manager.CurrentSettings.IsSpacesListingEnabled;
        var initiator = new InitiatorContext(null, null, null, null, null, null, null);

        var logs = Path.Combine(root, "OtherLogs");
        manager.Update(initiator, new SaveServerSettingsRequest
        {
            LogsFolder = logs, IsSpacesListingEnabled = !before,
            OutgoingSslSettings = manager.CurrentSettings.OutgoingSsl,
        });

        var read = SettingsManager.ReadSettings(fileSystem, file, root);
        Assert.Equal(logs, read.LogsFolder);
        Assert.Equal(!before, read.IsSpacesListingEnabled);
        Assert.True(Directory.Exists(logs));
        var ssl = catcher.Next<OutgoingSslSettingsUpdatedEvent>();
        Assert.Same(initiator, ssl.InitiatorContext);
        var listing = catcher.Next<ServerSpaceListingEnabledChangedEvent>();
        Assert.Equal((before, !before), (listing.OldValue, listing.NewValue));
    }
}
