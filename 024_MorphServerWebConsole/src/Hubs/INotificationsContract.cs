/*
 * Notifications about server changes: job collection changes, new job log lines, status and
 * status-text updates keyed by job id, new server log lines, and refreshed dashboards for run-as
 * accounts, computing agents, dynamic licenses and spaces.
 */
using System;
using System.Collections.Generic;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;
using Morph.Server.Dto.V1.Admin.RunAsAccounts;
using Morph.Server.Dto.V1.Admin.Spaces;

namespace Morph.Server.WebConsole.Hubs
{
    public interface INotificationsContract
    {
		/// <summary>
		/// The action names the kind of change, while newItems and oldItems carry the affected
		/// items as strings.
		/// </summary>
		void jobsCollectionChanged(string action, IEnumerable<string> newItems, IEnumerable<string> oldItems);
		void jobLogChanged(Guid jobId, string[] newRecords);
		void jobStatusChanged(Guid jobId, string jobStatus);
		void jobStatusTextChanged(Guid jobId, string jobStatusText);
		void serverLogChanged(string[] newRecords);
        void runAsAccountsDashboardChanged(DashboardRunAsAccountsDto updated);
        void computingAgentChanged(DashboardComputingAgentItemDto updated);

        void dynamicLicensesDashboardChanged(DynamicLicensesDashboardDto updated);

        void spacesDashboardChanged(SpacesDashboardDto updated);
    }
}
