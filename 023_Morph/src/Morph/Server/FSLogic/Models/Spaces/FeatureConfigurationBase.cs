namespace Morph.Server.FSLogic.Models.Spaces;

using System;
using Scheduler;

/// <summary>
/// Abstract class that represents configuration of a space feature.
/// </summary>
[Serializable]
public abstract partial class FeatureConfigurationBase
{
    // ReSharper disable InconsistentNaming
    internal SpaceFeatureToggle @switch;
    // ReSharper restore InconsistentNaming

    /// <summary>
    /// Returns a space feature configuration in human readable format.
    /// </summary>
    /// <returns>A space feature configuration in human readable format.</returns>
    public abstract HumanReadableDescription ToHumanReadable();

    /// <summary>
    /// Returns a space feature configuration in human readable format. Changes compared to a given configuration are marked.
    /// </summary>
    /// <param name="prevSettings">Previous settings of the space feature with which this space feature configuration will be compared.</param>
    /// <returns>A space feature configuration in human readable format. Changes compared to a given configuration are marked.</returns>
    public abstract HumanReadableDescription ToHumanReadable(FeatureConfigurationBase prevSettings);
}
