using System;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Events;

/// <summary>
/// The settings before and after a change, as SettingsManager raises them.
/// </summary>
public class SettingUpdatedEventArgs : EventArgs
{
    public ServerSettings Old { get; }

    public ServerSettings New { get; }

    public SettingUpdatedEventArgs(ServerSettings old, ServerSettings @new)
    {
        Old = old;
        New = @new;
    }
}
