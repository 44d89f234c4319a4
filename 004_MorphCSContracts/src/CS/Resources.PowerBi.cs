namespace Morph.CSContracts.CS
{
    /// <summary>
    /// Error texts of the Power BI pickers (the desktop's PowerBiLoader): each text is the one its name
    /// spells. A "Get..." text is followed by the failure's own message; the two halves of a "...1"/"...2"
    /// pair take the lower-cased asset kind between them.
    /// </summary>
    public static partial class Resources
    {
        public static string ErrorMsg_NotAuthorized => "The connector is not authorized.";
        public static string ErrorMsg_GetWorkspaces => "Failed to get workspaces: ";
        public static string ErrorMsg_NoWorkspacesFound => "No workspaces found.";
        public static string ErrorMsg_GetDashboards => "Failed to get dashboards: ";
        public static string ErrorMsg_NoDashboardsFound => "No dashboards found.";
        public static string ErrorMsg_GetDatasets1 => "Failed to get ";
        public static string ErrorMsg_GetDatasets2 => "s: ";
        public static string ErrorMsg_NoDatasetInWorkspacesFound1 => "No ";
        public static string ErrorMsg_NoDatasetInWorkspacesFound2 => "s found in the workspace.";
        public static string ErrorMsg_GetSemanticModelTables => "Failed to get semantic model tables: ";
        public static string ErrorMsg_NoTablesInSemanticModelFound => "No tables found in the semantic model.";
        public static string ErrorMsg_GetDataflows => "Failed to get dataflows: ";
        public static string ErrorMsg_NoDataflowsInWorkspace => "No dataflows in the workspace.";
        public static string ErrorMsg_GetReports => "Failed to get reports: ";
        public static string ErrorMsg_GetReportPages => "Failed to get report pages: ";
        public static string ErrorMsg_NoReportPages => "No report pages found.";
    }
}
