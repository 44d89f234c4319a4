/*
 * Describes a Power BI report or dashboard: PowerBiAssetDto carries the connector name, a target
 * type, id and name fields for both a report and a dashboard, an optional workspace, and a list of
 * PowerBiAssetFilterDto filters. Each filter is a name, a value, a flag for multiple values and a
 * separator string.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    public sealed class PowerBiAssetDto
    {
        [DataMember(Name = "connectorName")]
        public string ConnectorName { get; set; }
        [DataMember(Name = "targetType")]
        public string TargetType { get; set; }
        [DataMember(Name = "reportId")]
        public string ReportId { get; set; }
        [DataMember(Name = "reportName")]
        public string ReportName { get; set; }
        [DataMember(Name = "dashboardId")]
        public string DashboardId { get; set; }
        [DataMember(Name = "dashboardName")]
        public string DashboardName { get; set; }
        [DataMember(Name = "useWorkspace")]
        public bool UseWorkspace { get; set; }
        [DataMember(Name = "workspaceId")]
        public string WorkspaceId { get; set; }
        [DataMember(Name = "workspaceName")]
        public string WorkspaceName { get; set; }
        /// <summary>
        /// Filters has no initializer, so it stays null unless set.
        /// </summary>
        [DataMember(Name = "filters")]
        public PowerBiAssetFilterDto[] Filters { get; set; }

        /// <summary>
        /// TargetType is a free string; these two constants equal their own names, and this type
        /// does not check TargetType against them.
        /// </summary>
        public class TargetTypes
        {
            public const string Report = "Report";
            public const string Dashboard = "Dashboard";
        }
    }

    [DataContract]
    public sealed class PowerBiAssetFilterDto
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "value")]
        public string Value { get; set; }
        [DataMember(Name = "multipleValues")]
        public bool MultipleValues { get; set; }
        [DataMember(Name = "separator")]
        public string Separator { get; set; }
    }
}
