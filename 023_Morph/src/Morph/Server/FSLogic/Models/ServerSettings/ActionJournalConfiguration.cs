namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models;

/// <summary>
/// Where the actions journal is kept: the preferred location, and every location configured so far
/// (at most one of each kind), so that the saved ODBC details stay known while the journal runs on
/// the embedded database.
/// </summary>
[Serializable]
public sealed class ActionJournalConfiguration
{
    /// <summary>
    /// Must stay the same for encrypting and decrypting, or passwords that are already stored can
    /// no longer be decrypted.
    /// </summary>
    private const string JournalPwdSalt = "JOURNAL-PASSWORD-SALT-PLACEHOLDER";

    private readonly JournalDbConfiguration preferredConfiguration;
    private readonly JournalDbConfiguration[] availableConfigurations;

    /// <summary>The embedded database, nothing else configured.</summary>
    public ActionJournalConfiguration() : this(JournalDbConfiguration.Internal, new[] { JournalDbConfiguration.Internal })
    {
    }

    private ActionJournalConfiguration(JournalDbConfiguration preferredConfiguration, JournalDbConfiguration[] availableConfigurations)
    {
        this.preferredConfiguration = preferredConfiguration;
        this.availableConfigurations = availableConfigurations;
    }

    public JournalDbConfiguration PreferredConfiguration => preferredConfiguration;

    public IReadOnlyList<JournalDbConfiguration> AvailableConfigurations => availableConfigurations;

    /// <summary>
    /// The given location becomes the preferred one and replaces the configured location of its
    /// kind; the location of the other kind is kept.
    /// </summary>
    public ActionJournalConfiguration CreateNewWithLocation(JournalDbConfiguration location)
    {
        if (location == null) throw new ArgumentNullException(nameof(location));

        var available = new[] { location }
            .Concat(availableConfigurations.Where(c => c.Tag != location.Tag))
            .OrderBy(c => c.Tag)
            .ToArray();
        return new ActionJournalConfiguration(location, available);
    }

    /// <summary>
    /// Reads what <see cref="ToXml"/> writes; without an External section only the embedded
    /// database is configured, and a Preferred value other than External means the embedded one.
    /// </summary>
    public static ActionJournalConfiguration NewFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        FSharpOption<string> optional(XElement parent, string name)
        {
            var value = (string)parent.Element(name);
            return string.IsNullOrEmpty(value) ? null : FSharpOption<string>.Some(value);
        }

        var available = new List<JournalDbConfiguration> { JournalDbConfiguration.Internal };
        var externalNode = element.Element("External");
        if (externalNode != null)
        {
            var password = optional(externalNode, "Password");
            var odbc = new JournalDbOdbcSettings(
                (string)externalNode.Element("DataSourceName") ?? string.Empty,
                Enum.Parse<JournalExternalDbType>((string)externalNode.Element("DbType")),
                optional(externalNode, "UserName"),
                password == null ? null : FSharpOption<string>.Some(StringProtector.Decrypt(password.Value, JournalPwdSalt)));
            available.Add(JournalDbConfiguration.NewExternal(odbc));
        }

        var preferred = string.Equals((string)element.Element("Preferred"), "External") && available.Count > 1
            ? available[1]
            : available[0];
        return new ActionJournalConfiguration(preferred, available.ToArray());
    }

    public XElement ToXml(string name)
    {
        var element = new XElement(name, new XElement("Preferred", preferredConfiguration.IsExternal ? "External" : "Internal"));
        if (availableConfigurations.FirstOrDefault(c => c.IsExternal) is JournalDbConfiguration.External external)
        {
            var odbc = external.Item;
            var externalNode = new XElement("External",
                new XElement("DataSourceName", odbc.DataSourceName),
                new XElement("DbType", odbc.DbType.ToString()));
            if (odbc.UserName != null) externalNode.Add(new XElement("UserName", odbc.UserName.Value));
            // A blank password is not stored, and reads back as None.
            if (odbc.Password != null && !string.IsNullOrEmpty(odbc.Password.Value))
                externalNode.Add(new XElement("Password", StringProtector.Encrypt(odbc.Password.Value, JournalPwdSalt)));
            element.Add(externalNode);
        }
        return element;
    }
}
