using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.PostInstall;
using Xunit;

namespace Morph.Tests.Libs;

public sealed class PostInstallMigrationTests : IDisposable
{
    private readonly string configFolder = Path.Combine(Path.GetTempPath(), "morph-postinstall-" + Guid.NewGuid().ToString("N"));
    private string SettingsPath => Path.Combine(configFolder, "settings.xml");

    public PostInstallMigrationTests()
    {
        Directory.CreateDirectory(configFolder);
        new XDocument(new XElement("MorphServerSettings", new XAttribute("Version", 3),
            new XElement("LogsFolder", @"C:\Logs"))).Save(SettingsPath);
    }

    public void Dispose() => Directory.Delete(configFolder, true);

    // Version 4 renames LogsFolder; version 5 adds the Spaces element.
    private sealed class RenameLogsFolderV4Strategy : MigrationStrategyBase
    {
        public override FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot)
        {
            settingsRoot.Element("LogsFolder").Name = "ServerLogsFolder";
            return FSharpResult<XElement, string>.NewOk(settingsRoot);
        }
    }

    private sealed class AddSpacesV5Strategy : MigrationStrategyBase
    {
        public override FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot)
        {
            settingsRoot.Add(new XElement("Spaces"));
            return FSharpResult<XElement, string>.NewOk(settingsRoot);
        }
    }

    private sealed class RefusingV5Strategy : MigrationStrategyBase
    {
        public override FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot)
            => FSharpResult<XElement, string>.NewError("the Spaces folder is missing");
    }

    private sealed class SettingsMigrationFactory : MigrationFactoryBase
    {
        public readonly List<(int Version, string Error)> Errors = new();

        public SettingsMigrationFactory(string configFolder, params MigrationStrategyBase[] strategies)
            : base("MorphServerSettings", configFolder, 5, strategies)
        {
        }

        public override void HandleError(XElement rootXml, Exception ex, int version, int activeVersions)
            => Errors.Add((version, ex.Message));
    }

    [Fact]
    public void Migrates_the_settings_up_to_the_active_version()
    {
        var factory = new SettingsMigrationFactory(configFolder, new AddSpacesV5Strategy(), new RenameLogsFolderV4Strategy());

        factory.Convert(XDocument.Load(SettingsPath)).Save(SettingsPath);

        var settings = XDocument.Load(SettingsPath).Root;
        Assert.Equal("5", settings.Attribute("Version").Value);
        Assert.Equal(@"C:\Logs", settings.Element("ServerLogsFolder").Value);
        Assert.NotNull(settings.Element("Spaces"));
        Assert.Empty(factory.Errors);
    }

    [Fact]
    public void Hands_a_failed_step_to_the_error_handler()
    {
        var factory = new SettingsMigrationFactory(configFolder, new RenameLogsFolderV4Strategy(), new RefusingV5Strategy());

        var settings = factory.Convert(XDocument.Load(SettingsPath)).Root;

        Assert.Equal((4, "Convertion to 5 failed"), Assert.Single(factory.Errors));
        Assert.NotNull(settings.Element("ServerLogsFolder"));
        var stepLog = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(configFolder, "Logs"))));
        Assert.Contains("Error: the Spaces folder is missing", stepLog);
    }

    [Fact]
    public void Reports_a_version_without_a_step()
    {
        var factory = new SettingsMigrationFactory(configFolder, new AddSpacesV5Strategy());

        factory.Convert(XDocument.Load(SettingsPath));

        Assert.Equal((3, "converter into V4 not found"), factory.Errors.First());
    }

    // Version 6: what the split-brain check finds in the legacy system folder moves into the
    // target one; an artifact the target already holds stays in both places.
    [Fact]
    public void Split_brain_migration_moves_the_legacy_artifacts_the_target_lacks()
    {
        var legacy = Path.Combine(configFolder, "legacy");
        var target = Path.Combine(configFolder, "target");
        Directory.CreateDirectory(Path.Combine(legacy, "config"));
        File.WriteAllText(Path.Combine(legacy, "config", "settings.xml"), "legacy settings");
        Directory.CreateDirectory(Path.Combine(legacy, "Spaces", "Default"));
        File.WriteAllText(Path.Combine(legacy, "Spaces", "Default", "space.config.xml"), "space");
        File.WriteAllText(Path.Combine(legacy, "journal.db"), "legacy journal");
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(target, "journal.db"), "target journal");
        var logger = new MigrationLogger(configFolder);
        var artifacts = ListModule.OfArray(new[]
        {
            Tuple.Create(@"config\settings.xml", "Server settings file"),
            Tuple.Create("journal.db", "Server journal"),
            Tuple.Create("Spaces", "Spaces folder"),
        });
        var items = ListModule.Collect(new SplitBrainHelpers.ArtifactCollector(logger, target, artifacts),
            ListModule.OfArray(new[] { Tuple.Create(legacy, "Legacy ProgramData folder") }));

        FunctionClosures.MigrationClosures.MigrateSplitBrain(logger, target, items, legacy, null);

        Assert.Equal(3, items.Length);
        Assert.Equal("legacy settings", File.ReadAllText(Path.Combine(target, "config", "settings.xml")));
        Assert.True(File.Exists(Path.Combine(target, "Spaces", "Default", "space.config.xml")));
        Assert.False(Directory.Exists(Path.Combine(legacy, "Spaces")));
        Assert.Equal("target journal", File.ReadAllText(Path.Combine(target, "journal.db")));
        Assert.Equal("legacy journal", File.ReadAllText(Path.Combine(legacy, "journal.db")));
    }

    // Versions 4 and 5 of the post-install run: a file certificate that can't be imported becomes an
    // empty thumbprint (with a warning), and the directory login leaves the settings.
    [Fact]
    public void Server_migration_turns_a_file_certificate_into_a_thumbprint_and_drops_the_directory_login()
    {
        new XDocument(new XElement("MorphServerSettings", new XAttribute("Version", 3),
            new XElement("SslSettings", new XElement("ForceSSL", true),
                new XElement("Certificate", new XAttribute("Type", "File"),
                    new XElement("FilePath", Path.Combine(configFolder, "missing.pfx")), new XElement("Password", ""))),
            new XElement("ActiveDirectory", new XElement("Server", ""), new XElement("UserLogin", "svc")))).Save(SettingsPath);
        var factory = new ServerMigrationFactory("MorphServerSettings", configFolder, 5,
            new MigrationStrategyBase[] { new MigrateToV4Strategy(), new MigrateToV5Strategy() });

        var settings = factory.Convert(XDocument.Load(SettingsPath)).Root;

        Assert.Equal("5", settings.Attribute("Version").Value);
        var certificate = settings.Element("SslSettings").Element("Certificate");
        Assert.Equal("Thumbprint", certificate.Attribute("Type").Value);
        Assert.Equal("", certificate.Element("Thumbprint").Value);
        Assert.Null(certificate.Element("FilePath"));
        Assert.Null(settings.Element("ActiveDirectory"));
        var logs = Directory.GetFiles(Path.Combine(configFolder, "Logs")).Select(File.ReadAllText);
        Assert.Contains(logs, log => log.Contains("Unable to import certificate from settings.xml into storage"));
    }

    // Version 5: the directory login goes into the server credential vault, where the server's sign-in (its IdP
    // credentials manager) reads it; a second run replaces the same entry.
    [Fact]
    public void Server_migration_moves_the_directory_login_into_the_vault_the_server_reads()
    {
        var keys = Microsoft.AspNetCore.DataProtection.DataProtectionProvider.Create(new DirectoryInfo(Path.Combine(configFolder, "keys")));
        Morph.CSContracts.Encryption.ServerCredentialVault Vault() => new(Path.Combine(configFolder, "servervault"), "<server-credentials-vault-password>") { KeyProtection = keys };
        var login = new ActiveDirectoryLogin<string, string, string>("pw", "dc1", "svc");
        new MigrateToV5Strategy().migrate(login, Vault());
        new MigrateToV5Strategy().migrate(login, Vault());

        var idp = new Morph.Server.BusinessLogic.Services.IdP.IdPCredentialsManager(Vault(),
            new Morph.Server.BusinessLogic.Services.IdP.IdPProvidersFactory(new ServiceCollection().BuildServiceProvider()));
        var ad = Assert.IsType<Morph.Server.BusinessLogic.Model.ActiveDirectoryConnectionSettings>(idp.GetCredentials(Morph.Server.FSLogic.Models.WellKnownIdPId.ADSeamless));
        Assert.Equal(("dc1", "svc", "pw", true), (ad.Server, ad.UserLogin, ad.Password, ad.IsEnabled));
        Assert.Equal(2, idp.GetAllCredentials().Length);
    }
}
