namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;

/// <summary>
/// A Windows account a worker runs as: the account name (DOMAIN\user or user) and its password.
/// </summary>
[Serializable]
public sealed class WindowsAccountCredentials
{
    public WindowsAccountCredentials(string userAccount, string password)
    {
        UserAccount = userAccount;
        Password = password;
    }

    public string UserAccount { get; }

    public string Password { get; }

    /// <summary>
    /// The password as the process start of a worker under this account takes it.
    /// </summary>
    public System.Security.SecureString SecurePassword
    {
        get
        {
            var securePassword = new System.Security.SecureString();
            foreach (var ch in Password ?? "")
                securePassword.AppendChar(ch);
            securePassword.MakeReadOnly();
            return securePassword;
        }
    }
}

/// <summary>
/// The identity a worker process is started with (an F# union of one case so far).
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class RunAsAccountCredentials
{
    private RunAsAccountCredentials()
    {
    }

    public static RunAsAccountCredentials NewWindowsAccountCredentials(Morph.Server.FSLogic.Models.ServerSettings.WindowsAccountCredentials c) => new WindowsAccountCredentials(c);

    [Serializable]
    public sealed class WindowsAccountCredentials : RunAsAccountCredentials
    {
        internal readonly Morph.Server.FSLogic.Models.ServerSettings.WindowsAccountCredentials c;

        internal WindowsAccountCredentials(Morph.Server.FSLogic.Models.ServerSettings.WindowsAccountCredentials c)
        {
            this.c = c ?? throw new ArgumentNullException(nameof(c));
        }

        public Morph.Server.FSLogic.Models.ServerSettings.WindowsAccountCredentials Item => c;
    }
}

/// <summary>
/// A worker that runs in a process of its own under the given account, with its label, memory
/// limits, troubleshooting settings and the network drives it maps.
/// </summary>
[Serializable]
public sealed class ExternalRunAsAccountSettings : RunAsAccountSettingsBase
{
    /// <summary>
    /// Must stay the same for encrypting and decrypting, or passwords that are already stored can
    /// no longer be decrypted.
    /// </summary>
    private const string RunAsPwdSalt = "RUNAS-PASSWORD-SALT-PLACEHOLDER";

    private readonly Guid runAsAccountId;
    private RunAsAccountCredentials credentials;
    private FSharpOption<string> label;
    private WorkerMemoryLimitConfiguration memoryLimit;
    private WorkerTroubleshootingConfiguration troubleshooting;

    /// <summary>A new worker: a new id, no memory limits, no automatic recycling, no drives.</summary>
    public ExternalRunAsAccountSettings(RunAsAccountCredentials credentials, FSharpOption<string> label)
        : this(Guid.NewGuid(), credentials, label, new WorkerMemoryLimitConfiguration(Array.Empty<WorkerMemoryLimitRule>()),
            new WorkerTroubleshootingConfiguration(null), new MappedDriveSettingCollection())
    {
    }

    private ExternalRunAsAccountSettings(Guid runAsAccountId, RunAsAccountCredentials credentials, FSharpOption<string> label,
        WorkerMemoryLimitConfiguration memoryLimit, WorkerTroubleshootingConfiguration troubleshooting, MappedDriveSettingCollection mappedDrives)
    {
        this.runAsAccountId = runAsAccountId;
        this.credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        this.label = label;
        this.memoryLimit = memoryLimit;
        this.troubleshooting = troubleshooting;
        MappedDrives = mappedDrives;
    }

    private string AccountName => credentials is RunAsAccountCredentials.WindowsAccountCredentials w ? w.Item.UserAccount : string.Empty;

    /// <summary>The label and the account ("Reports (DOMAIN\user)"), or the account alone.</summary>
    public override string FullVisibleName => label != null ? $"{label.Value} ({AccountName})" : AccountName;

    /// <summary>The label, or the account when there is none.</summary>
    public override string ShortVisibleName => label != null ? label.Value : AccountName;

    public override Guid RunAsAccountId => runAsAccountId;

    public override FSharpOption<string> Label => label;

    public override WorkerMemoryLimitConfiguration MemoryLimit => memoryLimit;

    public override WorkerTroubleshootingConfiguration Troubleshooting => troubleshooting;

    public RunAsAccountCredentials Credentials => credentials;

    public MappedDriveSettingCollection MappedDrives { get; }

    public void ChangeCredentials(RunAsAccountCredentials newCredentials) =>
        credentials = newCredentials ?? throw new ArgumentNullException(nameof(newCredentials));

    public void ChangeLabel(FSharpOption<string> newLabel) => label = newLabel;

    public void ChangeMemoryLimit(WorkerMemoryLimitConfiguration configuration) =>
        memoryLimit = configuration ?? throw new ArgumentNullException(nameof(configuration));

    public void ChangeTroubleshooting(WorkerTroubleshootingConfiguration configuration) =>
        troubleshooting = configuration ?? throw new ArgumentNullException(nameof(configuration));

    /// <summary>A copy that later changes of this one do not reach.</summary>
    public ExternalRunAsAccountSettings Clone() => FromXml(ToXml());

    internal XElement ToXml()
    {
        var windows = (RunAsAccountCredentials.WindowsAccountCredentials)credentials;
        var password = string.IsNullOrEmpty(windows.Item.Password) ? string.Empty : StringProtector.Encrypt(windows.Item.Password, RunAsPwdSalt);
        var element = new XElement("RunAsAccount",
            new XAttribute("Id", runAsAccountId.ToString()),
            new XElement("WindowsAccount", windows.Item.UserAccount),
            new XElement("Password", password));
        if (label != null) element.Add(new XElement("Label", label.Value));
        element.Add(new XElement("MemoryLimit", memoryLimit.Rules.Select(rule => new XElement("Rule",
            new XAttribute("Id", rule.RuleId),
            new XAttribute("Enabled", rule.Enabled),
            new XAttribute("ThresholdGB", rule.Threshold.ToGigaBytes().ToString(CultureInfo.InvariantCulture))))));
        var troubleshootingNode = new XElement("Troubleshooting");
        if (troubleshooting.AutoRecycleIntervalHours != null)
            troubleshootingNode.Add(new XElement("AutoRecycleIntervalHours", troubleshooting.AutoRecycleIntervalHours.Value));
        element.Add(troubleshootingNode);
        element.Add(MappedDrives.ToXml("DriveMappings"));
        return element;
    }

    /// <summary>
    /// Reads what <see cref="ToXml"/> writes; a rule of an unknown id throws.
    /// </summary>
    internal static ExternalRunAsAccountSettings FromXml(XElement element)
    {
        var password = (string)element.Element("Password");
        var credentials = RunAsAccountCredentials.NewWindowsAccountCredentials(new WindowsAccountCredentials(
            (string)element.Element("WindowsAccount") ?? string.Empty,
            string.IsNullOrEmpty(password) ? string.Empty : StringProtector.Decrypt(password, RunAsPwdSalt)));
        var labelValue = (string)element.Element("Label");

        var rules = new List<WorkerMemoryLimitRule>();
        foreach (var ruleNode in element.Element("MemoryLimit")?.Elements("Rule") ?? Enumerable.Empty<XElement>())
        {
            var enabled = (bool)ruleNode.Attribute("Enabled");
            var threshold = MemorySize.NewGigaBytes(ulong.Parse((string)ruleNode.Attribute("ThresholdGB"), CultureInfo.InvariantCulture));
            rules.Add((string)ruleNode.Attribute("Id") switch
            {
                "FailRunningComputations" => new FailRunningComputationsRule(enabled, threshold),
                "RejectNewComputations" => new RejectNewComputationsRule(enabled, threshold),
                var id => throw new NotSupportedException($"Unsupported worker memory rule '{id}'."),
            });
        }

        var recycleNode = element.Element("Troubleshooting")?.Element("AutoRecycleIntervalHours");
        var mappedDrives = new MappedDriveSettingCollection();
        var drivesNode = element.Element("DriveMappings");
        if (drivesNode != null) mappedDrives.FillFromXml(drivesNode);

        return new ExternalRunAsAccountSettings(
            Guid.Parse((string)element.Attribute("Id")),
            credentials,
            string.IsNullOrEmpty(labelValue) ? null : FSharpOption<string>.Some(labelValue),
            new WorkerMemoryLimitConfiguration(rules.ToArray()),
            new WorkerTroubleshootingConfiguration(recycleNode == null ? null : FSharpOption<int>.Some((int)recycleNode)),
            mappedDrives);
    }
}

/// <summary>
/// The workers that run under accounts of their own, kept in the settings in the order they were
/// added.
/// </summary>
[Serializable]
public sealed class ExternalRunAsAccountSettingsCollection
{
    private readonly List<ExternalRunAsAccountSettings> items = new List<ExternalRunAsAccountSettings>();

    public IReadOnlyList<ExternalRunAsAccountSettings> Items => items;

    public void Add(ExternalRunAsAccountSettings settings) =>
        items.Add(settings ?? throw new ArgumentNullException(nameof(settings)));

    public bool Remove(ExternalRunAsAccountSettings settings) => items.Remove(settings);

    /// <summary>
    /// Adds the workers that <see cref="ToXml"/> wrote to the ones already held.
    /// </summary>
    public void FillFromXml(XElement element)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));

        foreach (var accountNode in element.Elements("RunAsAccount"))
        {
            items.Add(ExternalRunAsAccountSettings.FromXml(accountNode));
        }
    }

    public XElement ToXml(string name) => new XElement(name, items.Select(item => item.ToXml()));
}
