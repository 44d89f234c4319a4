namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using Microsoft.FSharp.Core;

/// <summary>
/// Base type for Run As Account settings with common properties but different behaviors depending on type.
/// </summary>
[Serializable]
public abstract class RunAsAccountSettingsBase
{
    // ReSharper disable MemberCanBeProtected.Global
    /// <summary>
    /// Gets a full visible Run As Account name.
    /// </summary>
    public abstract string FullVisibleName { get; }

    /// <summary>
    /// Gets a short visible Run As Account name.
    /// </summary>
    public abstract string ShortVisibleName { get; }

    /// <summary>
    /// Gets a unique identifier of the Run As Account.
    /// </summary>
    public abstract Guid RunAsAccountId { get; }

    /// <summary>
    /// Gets the label.
    /// </summary>
    public abstract FSharpOption<string> Label { get; }

    /// <summary>
    /// Gets a container for properties that define memory limit configuration.
    /// </summary>
    public abstract WorkerMemoryLimitConfiguration MemoryLimit { get; }

    /// <summary>
    /// Gets a container for properties that define troubleshooting configuration.
    /// </summary>
    public abstract WorkerTroubleshootingConfiguration Troubleshooting { get; }
    // ReSharper restore MemberCanBeProtected.Global
}
