/*
 * Describes a change to one space's configuration. It carries full configuration snapshots from
 * before and after the change, along with the space id, time and source passed to the base event.
 */
using System;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Events;

public class SpaceConfigurationChangedEvent : SpaceEventBase
{
    /// <summary>
    /// Backing field for Old; CurrentConfiguration below backs New.
    /// </summary>
    internal SpaceConfigurationsData old;
    internal SpaceConfigurationsData CurrentConfiguration;

    public SpaceConfigurationChangedEvent(
        SpaceConfigurationsData old,
        SpaceConfigurationsData currentConfiguration,
        DateTime time,
        string spaceId,
        XPublicSpaceConfigurationModule.SpaceEventSource source
    ) : base(
        spaceId: spaceId,
        time: time,
        source: source
    )
    {
        this.old = old;
        CurrentConfiguration = currentConfiguration;
    }

    /// <summary>The configuration before the change.</summary>
    public SpaceConfigurationsData Old => this.old;

    /// <summary>The configuration after the change.</summary>
    public SpaceConfigurationsData New => this.CurrentConfiguration;
}
