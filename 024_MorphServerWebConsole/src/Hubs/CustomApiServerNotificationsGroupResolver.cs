/*
 * Gives the hub groups that hear create, update and delete events for custom API server modules.
 * The module overload rejects null and forwards its space name, so both overloads yield the same
 * one-element list.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;
using System;
using System.Collections.Generic;

namespace Morph.Server.WebConsole.Hubs
{
  public class CustomApiServerNotificationsGroupResolver
  {
    public List<string> ResolveForCrudEvents(ApiServerModule apiServerModule)
    {
      if (apiServerModule is null)
      {
        throw new ArgumentNullException(nameof(apiServerModule));
      }

      return ResolveForCrudEvents(apiServerModule.SpaceName);
    }

    public List<string> ResolveForCrudEvents(string spaceName)
    {
      var result = new List<string>()
      {
        NotificationHubGroups.SingleSpaceAllCustomApiServerEventsGroup(spaceName),
      };

      return result;
    }
  }
}
