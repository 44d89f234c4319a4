using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Kinds of computations performed on the server
    /// </summary>
    [Serializable]
    public enum ComputationType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ComputationType), zero, names no kind.
        /// </summary>
        Task = 1,
        Catalog = 2,
        ProjectFile = 3,
        CustomApiEndpoint = 4,
        WebTask = 5,
        SqlQuery = 6,
        TaskRun = Task, // the names 024 ComputationsApiController reads
        CatalogItem = Catalog
    }
}
