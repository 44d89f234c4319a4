using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Power BI report type
    ///</summary>
    public enum PowerBiReportType
    {
        ///<summary>
        /// Paginated report
        ///</summary>
        [Description("Paginated report")]
        PaginatedReport,

        ///<summary>
        /// PowerBi report
        ///</summary>
        [Description("PowerBi report")]
        PowerBiReport
    }
}
