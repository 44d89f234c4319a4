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
        CatalogItem = Catalog,
        // The names the computation item rules read (App/Connectors/ComputationItemAuthorizer.cs), by what each rule
        // asks: a server task the see-and-run permission, a catalog item run the catalog reading, a project file run (the
        // engine's ETL) nobody, a web task (of the web hook gateway) the see-and-run permission too, a querybook query
        // the querybooks.
        ClrTask = Task,
        MorphTask = Catalog,
        ETLTask = ProjectFile,
        WebHookTask = WebTask,
        QueryComputation = SqlQuery
    }
}
