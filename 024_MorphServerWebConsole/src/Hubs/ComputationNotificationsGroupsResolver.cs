/*
 * Maps a computation to the names of the notification hub groups that its events go to.
 * ResolveComputationNotificationGroups is the only public entry point. It switches on the
 * computation's source type and hands off to one private builder per kind, and each builder
 * returns a new list. Every name comes from NotificationHubGroups, and the groupsWithCausality
 * flag is passed unchanged to each of those calls. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;

namespace Morph.Server.WebConsole.Hubs
{
  public class ComputationNotificationsGroupsResolver
  {
    /// <summary>
    /// Builds three groups in this order: all tasks in the space, this one task in the space, and
    /// all tasks in all spaces. A fourth, per-user group in the space is added only when the
    /// initiator is a RealUserIdentity, so other identity kinds get just the three.
    /// </summary>
    private List<string> BuildTaskComputationNotificationGroups(string spaceName,
                                                                Guid taskId,
                                                                InitiatorContext initiatorContext,
                                                                bool groupsWithCausality)
    {
      if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

      var result = new List<string>()
                   {
                     NotificationHubGroups.SingleSpaceAllTasksComputationsEventsGroup(spaceName, groupsWithCausality),
                     NotificationHubGroups.SingleSpaceSingleTaskComputationsEventsGroup(spaceName, taskId, groupsWithCausality),
                     NotificationHubGroups.AllSpacesAllTasksComputationsEventsGroup(groupsWithCausality)
                   };
      if (initiatorContext.UserIdentity is RealUserIdentity realUserIdentity)
        result.Add(NotificationHubGroups.SingleSpaceAllTasksComputationsByADUserEventsGroup(spaceName, realUserIdentity.UserId, groupsWithCausality));
      return result;
    }

    /// <summary>
    /// Builds two groups for catalog-style runs: all catalog computations across spaces, and those
    /// in this space for the initiating user. The user id is read from
    /// initiatorContext.UserIdentity whatever the identity kind is.
    /// </summary>
    private List<string> BuildCatalogComputationNotificationGroups(string spaceName, Guid catalogId, InitiatorContext initiatorContext, bool groupsWithCausality)
    {
      if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

      return new List<string>()
                   {
                     NotificationHubGroups.AllSpacesAllCatalogComputationsEventsGroup(groupsWithCausality),
                     NotificationHubGroups.SingleSpaceAllCatalogComputationsByUserIdEventsGroup(spaceName, initiatorContext.UserIdentity.UserId, groupsWithCausality)
                   };
    }

    public List<string> ResolveComputationNotificationGroups(Computation computation, bool groupsWithCausality)
    {
      // Pattern matching on the source type picks the builder, and SQL queries reuse the catalog
      // groups with Guid.Empty as the id. A source type that matches no case falls through to an
      // empty list, so no group is notified and nothing is thrown.
      switch (computation.RunSessionSourceType)
      {
        case RunSessionSourceType.RegularTask regularTask: return BuildTaskComputationNotificationGroups(computation.SpaceName, regularTask.id, computation.InitiatorContext, groupsWithCausality);
        case RunSessionSourceType.Catalog catalog: return BuildCatalogComputationNotificationGroups(computation.SpaceName, catalog.id, computation.InitiatorContext, groupsWithCausality);
        case RunSessionSourceType.SqlQuery _: return BuildCatalogComputationNotificationGroups(computation.SpaceName, Guid.Empty, computation.InitiatorContext, groupsWithCausality);
        case RunSessionSourceType.APIEndpoint apiEndpoint: return BuildCustomApiEndpointComputationNotificationGroups(computation.SpaceName, apiEndpoint.endpointDefinition.EndpointId, computation.InitiatorContext, groupsWithCausality);
      }
      return new List<string>();
    }

    /// <summary>
    /// Custom API endpoint runs are announced only to the single all-spaces custom API server
    /// group.
    /// </summary>
    private List<string> BuildCustomApiEndpointComputationNotificationGroups(string spaceName,
                                                                             ApiEndpointId endpointId,
                                                                             InitiatorContext initiatorContext,
                                                                             bool groupsWithCausality)
    {
      if (initiatorContext == null) throw new ArgumentNullException(nameof(initiatorContext));

      return new List<string>()
                   {
                     NotificationHubGroups.AllSpacesAllCustomApiServerComputationsEventsGroup(groupsWithCausality),
                   };
    }
  }
}
