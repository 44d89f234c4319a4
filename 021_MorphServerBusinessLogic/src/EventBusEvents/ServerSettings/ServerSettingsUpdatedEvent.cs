/*
 * Event carrying both the previous and the updated server settings, so that handlers can compare
 * the two.
 */
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.ServerSettings;

public class ServerSettingsUpdatedEvent : SystemEventBase
{
    public Model.ServerSettings Old { get; }
    public Model.ServerSettings New { get; }

    public ServerSettingsUpdatedEvent(Model.ServerSettings old, Model.ServerSettings @new)
    {
        Old = old;
        New = @new;
    }
}
