/*
 * Builds the group names of a notification hub, which serve as subscription keys for both
 * subscribing clients and publishing code, so each side must build the same string for the same
 * scope. Space-scoped names are backslash-separated paths: "space", then "single" with the space
 * id or "all\*" for every space, a resource kind, a selector, and an "events" or
 * "events-causality" suffix. Space ids always pass through SpaceBaseHelper.NormalizeName before
 * being embedded. The methods keep no state, and each throws ArgumentNullException for a null
 * string or UserId argument it checks.
 */
using System;
using System.Numerics;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Hubs
{
	public static class NotificationHubGroups
	{
		public static string ServerLogGroup() { return "serverlog"; }
		/// <summary>
		/// The doubled backslashes are escapes in a regular string, so the result has single
		/// separators, for example "user\" + AsString() + "\events", matching the verbatim paths
		/// used elsewhere.
		/// </summary>
		public static string UserEvents(UserId userId)
		{
			if (userId == null)
				throw new ArgumentNullException("userId");
			return $"user\\{userId.AsString()}\\events";
		}
		/// <summary>
		/// The listener id is not null-checked; it is rendered through ToString, so each listener
		/// gets its own group under the space's boards segment.
		/// </summary>
		public static string SpaceBoardEvents(string spaceId, BoardListenerId listenerId)
		{
			if (spaceId == null)
				throw new ArgumentNullException("spaceId", "Space ID cannot be null");
			return $@"space\single\{SpaceBaseHelper.NormalizeName(spaceId)}\boards\single\sub\{listenerId.ToString()}\events";
		}
		public static string SpaceIssuesEvents(string spaceId)
		{
			if (spaceId == null)
				throw new ArgumentNullException("spaceId", "Space ID cannot be null");
			return $@"space\single\{SpaceBaseHelper.NormalizeName(spaceId)}\issues\all\*\events";
		}
		public static string SingleSpaceAllWebTasksEventsGroup(string spaceid)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			return String.Format(@"space\single\{0}\web-tasks\all\*\events", SpaceBaseHelper.NormalizeName(spaceid));
		}
		public static string SingleSpaceAllCustomApiServerEventsGroup(string spaceid)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			return String.Format(@"space\single\{0}\custom-api-server\all\*\events", SpaceBaseHelper.NormalizeName(spaceid));
		}
		/// <summary>
		/// The Guid is formatted with its default hyphenated form, so publishers and subscribers
		/// must pass the same Guid value rather than a differently formatted string.
		/// </summary>
		public static string SingleSpaceSingleTaskEventsGroup(string spaceid, Guid jobId)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			return String.Format(@"space\single\{0}\tasks\single\{1}\events", SpaceBaseHelper.NormalizeName(spaceid), jobId);
		}
		/// <summary>
		/// String.Format with no arguments returns the format text unchanged; this only works while
		/// the text has no braces, since a brace added here would need escaping or would throw
		/// FormatException.
		/// </summary>
		public static string AllSpacesAllTasksEventsGroup()
		{
			return String.Format(@"space\all\*\tasks\all\*\events");
		}
		public static string SingleSpaceAllTasksEventsGroup(string spaceid)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			return String.Format(@"space\single\{0}\tasks\all\*\events", SpaceBaseHelper.NormalizeName(spaceid));
		}
		/// <summary>
		/// The causality flag selects a distinct group: names ending in "events-causality" and
		/// "events" are separate groups, so a message sent to one is not delivered to members of
		/// the other.
		/// </summary>
		public static string SingleSpaceAllTasksComputationsEventsGroup(string spaceid, bool groupsWithCausality)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			if (groupsWithCausality)
				return String.Format(@"space\single\{0}\task_computations\all\*\events-causality", SpaceBaseHelper.NormalizeName(spaceid));
			else
				return String.Format(@"space\single\{0}\task_computations\all\*\events", SpaceBaseHelper.NormalizeName(spaceid));
		}
		public static string SingleSpaceSingleTaskComputationsEventsGroup(string spaceid, Guid taskId, bool groupsWithCausality)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			if (groupsWithCausality)
				return String.Format(@"space\single\{0}\task_computations\single\{1}\events-causality", SpaceBaseHelper.NormalizeName(spaceid), taskId);
			else
				return String.Format(@"space\single\{0}\task_computations\single\{1}\events", SpaceBaseHelper.NormalizeName(spaceid), taskId);
		}
		public static string AllSpacesAllTasksComputationsEventsGroup(bool groupsWithCausality)
		{
			if (groupsWithCausality)
				return String.Format(@"space\all\*\task_computations\all\*\events-causality");
			else
				return String.Format(@"space\all\*\task_computations\all\*\events");
		}
		public static string SingleSpaceAllTasksComputationsByADUserEventsGroup(string spaceid, UserId userId, bool groupsWithCausality)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			if (userId == null)
				throw new ArgumentNullException("userId");
			if (groupsWithCausality)
				return String.Format(@"space\single\{0}\task_computations\user\{1}\events-causality", SpaceBaseHelper.NormalizeName(spaceid), userId.AsString());
			else
				return String.Format(@"space\single\{0}\task_computations\user\{1}\events", SpaceBaseHelper.NormalizeName(spaceid), userId.AsString());
		}
		/// <summary>
		/// Same shape as the task variant above, but under "catalog_computations", so task and
		/// catalog subscribers for one user never share a group.
		/// </summary>
		public static string SingleSpaceAllCatalogComputationsByUserIdEventsGroup(string spaceid, UserId userId, bool groupsWithCausality)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			if (userId == null)
				throw new ArgumentNullException("userId");
			if (groupsWithCausality)
				return String.Format(@"space\single\{0}\catalog_computations\user\{1}\events-causality", SpaceBaseHelper.NormalizeName(spaceid), userId.AsString());
			else
				return String.Format(@"space\single\{0}\catalog_computations\user\{1}\events", SpaceBaseHelper.NormalizeName(spaceid), userId.AsString());
		}

		/// <summary>
		/// The "all\*" space prefix makes this a single server-wide group rather than a per-space
		/// one.
		/// </summary>
		public static string AllSpacesAllCatalogComputationsEventsGroup(bool groupsWithCausality)
		{
			if (groupsWithCausality)
				return String.Format(@"space\all\*\catalog_computations\all\*\events-causality");
			else
				return String.Format(@"space\all\*\catalog_computations\all\*\events");
		}
		public static string AllSpacesAllCustomApiServerComputationsEventsGroup(bool groupsWithCausality)
		{
			if (groupsWithCausality)
				return String.Format(@"space\all\*\custom-api-server_computations\all\*\events-causality");
			else
				return String.Format(@"space\all\*\custom-api-server_computations\all\*\events");
		}

        /// <summary>
        /// The resource segment "web-tasks_computations" is distinct from the per-space "web-tasks"
        /// segment, so computation events and web task events go to different groups.
        /// </summary>
        public static string AllSpacesAllWebTasksComputationsEventsGroup(bool groupsWithCausality)
		{
            if (groupsWithCausality)
				return String.Format(@"space\all\*\web-tasks_computations\all\*\events-causality");
			else
				return String.Format(@"space\all\*\web-tasks_computations\all\*\events");
		}



		/// <summary>
		/// The "global-bucket\*" selector sits where other methods use "all\*" or "user\{id}",
		/// giving a per-space group separate from the user-scoped catalog groups.
		/// </summary>
		public static string SingleSpaceGlobalBucketCatalogComputationsEventsGroup(string spaceid, bool groupsWithCausality)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			if (groupsWithCausality)
				return String.Format(@"space\single\{0}\catalog_computations\global-bucket\*\events-causality", SpaceBaseHelper.NormalizeName(spaceid));
			else
				return String.Format(@"space\single\{0}\catalog_computations\global-bucket\*\events", SpaceBaseHelper.NormalizeName(spaceid));
		}

		public static string SpaceFilesEvents(string spaceid)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			return String.Format(@"space\single\{0}\files\all\*\events", SpaceBaseHelper.NormalizeName(spaceid));
		}
		public static string SpaceRamUsageEvents(string spaceid)
		{
			if (spaceid == null)
				throw new ArgumentNullException("spaceid");
			// Interpolated and verbatim together, so the braces hold code while the backslashes
			// stay literal.
			return $@"space\single\{SpaceBaseHelper.NormalizeName(spaceid)}\ram\all\*\events";
		}
		/// <summary>
		/// Admin and everyone groups use a dot-separated name after one backslash instead of the
		/// space path form, and take no arguments, so each returns one fixed group.
		/// </summary>
		public static string RunAsAccountsEvents()
		{
			return String.Format(@"admin\runasaccounts.events.all");
		}
		public static string DynamicLicensesEvents()
		{
			return String.Format(@"admin\dynamiclicenses.events.all");
		}
		public static string SpacesAdminEvents()
		{
			return String.Format(@"admin\spaces.adminevents.all");
		}
		public static string AdminDashboardEvents()
		{
			return String.Format(@"admin\admindashboard.events.all");
		}
		public static string UserSessionsAdminEvents()
		{
			return String.Format(@"admin\usersessions.adminevents.all");
		}
		public static string EveryoneComputerRamUsageEvents()
		{
			return String.Format(@"everyone\computer.ramconsumption.all");
		}
	}
}
