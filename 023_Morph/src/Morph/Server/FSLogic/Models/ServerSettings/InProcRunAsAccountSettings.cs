namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// The default worker, run inside the server process under the server's own account (RunAsAccountRef.Default).
/// </summary>
[Serializable]
public sealed class InProcRunAsAccountSettings : RunAsAccountSettingsBase
{
    // made up: the visible name of the default worker
    public override string FullVisibleName => "Default";

    public override string ShortVisibleName => "Default";

    public override Guid RunAsAccountId => Guid.Empty;

    public override FSharpOption<string> Label => FSharpOption<string>.None;

    public override WorkerMemoryLimitConfiguration MemoryLimit { get; } = new WorkerMemoryLimitConfiguration(Array.Empty<WorkerMemoryLimitRule>());

    public override WorkerTroubleshootingConfiguration Troubleshooting { get; } = new WorkerTroubleshootingConfiguration(FSharpOption<int>.None);
}
