using System;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    /// <summary>
    /// The export of the licence assignments as the administration pages ask for it: the search query of the page
    /// (the report service lists every licensed user whatever it holds).
    /// </summary>
    [Serializable]
    public sealed class ExportAssignmentsRequest
    {
        public ExportAssignmentsRequest(string query)
        {
            this.Query = query;
        }

        public string Query { get; }
    }
}
