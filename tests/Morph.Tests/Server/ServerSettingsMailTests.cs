using System;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models.Mail;
using Xunit;

namespace Morph.Tests.Server;

// The server settings file keeps the mail provider configs, the active one and the common settings.
public class ServerSettingsMailTests
{
    [Fact]
    public void Mail_settings_survive_a_save_and_read_of_the_settings_file()
    {
        var settings = new ServerSettings("/srv/morph");
        settings.EmailSendingSettings.SetActiveConfig(
            new SmtpEmailProviderConfig(new EmailServerCredentials("robot", "CORP", "s3cret"), SendersEmail.NewOther("noreply@example.org"),
                new EmailEndpoint("smtp.example.org", EmailEndpointEncryption.Secure, 587)),
            FSharpOption<EmailSendingCommon>.Some(new EmailSendingCommon { DefaultRecipients = new[] { "ops@example.org" }, SubjectPrefix = "[Morph]" }));
        var connectorId = Guid.NewGuid();
        settings.EmailSendingSettings.SetActiveConfig(
            new ImportedConnectorProviderConfig(FSharpOption<Guid>.Some(connectorId), FSharpOption<DateTime>.Some(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc))),
            FSharpOption<EmailSendingCommon>.None);

        var xml = settings.ToXml();
        Assert.DoesNotContain("s3cret", xml.ToString());
        var read = ServerSettings.ReadFromXml(xml, "/srv/morph").EmailSendingSettings;

        var active = Assert.IsType<ImportedConnectorProviderConfig>(read.ActiveProviderConfig);
        Assert.Equal(connectorId, active.ConnectorId.Value);
        Assert.Equal(DateTimeKind.Utc, active.ImportedAt.Value.Kind);
        Assert.True(read.TryGetSetting<SmtpEmailProviderConfig>(out var smtp));
        Assert.Equal("s3cret", smtp.Credentials.Password);
        Assert.Equal("noreply@example.org", Assert.IsType<SendersEmail.Other>(smtp.SendersEmail).email);
        Assert.Equal(new[] { "ops@example.org" }, read.Common.DefaultRecipients);
        Assert.Equal("[Morph]", read.Common.SubjectPrefix);
    }
}
