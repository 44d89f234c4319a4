/*
 * Starts a run session for a computation defined by a stored query, not by a project file. The raw
 * query is parsed and upconverted, then placed in a one-table in-memory project. That project is
 * saved through the agent's project services to get a virtual project id, and the run session is
 * started with that id. The request always uses an empty upload context and ignores the one passed
 * in. Parameters, run options and the computation id come from the computation.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Queries;
using Morph.Engine;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.RunSessionStartStrategy
{
    public class VirtualProjectQueryRunSessionStartStrategy : IRunSessionStartStrategy
    {
        public static readonly VirtualProjectQueryRunSessionStartStrategy Instance = new VirtualProjectQueryRunSessionStartStrategy();     

        public async Task<RunSessionStartResponse> ExecuteAsync(IComputingAgent computingAgent, Computation computation, UploadRunSessionContext uploadRunSessionContext)
        {
            if (computation.Query.IsNone())
                throw new Exception("Query not defined for computation");

            var project = ComposeProject(Catalog.CatalogMapping.ParseAndUpconvertQuery(computation.Query.Value.AsRawString()), computation.DisplayName);
            
            var request = new RunSessionStartRequest
            (
                new ProjectReference.VirtualProjectId(await computingAgent.MorphProjectServices.SaveVirtualProject(project)),
                computation.Parameters,
                UploadRunSessionContext.Empty,
                computation.RunSessionOptions,
                computation.ComputationId 
            );
            
            return await computingAgent.RunSessionsClient.Start(request);
        }

        private static Project ComposeProject(Query query, string tableName)
        {
            var project = new Project();

            // The table is named after the computation's display name, or "Table1" when that is
            // null.
            var table = new Table(tableName ?? "Table1");
            // Embedded parameters are switched off on the query, and its parameter list is put on
            // the start module further down instead.
            query.UseEmbeddedParameters = false;
            var actionJSQ = new ImportSqlAction(query);
            table.Actions.Add(actionJSQ);
            // Assumes the new project's start module already has at least one group; the table
            // goes into the first one.
            project.StartModule.Groups[0].Tables.Add(table);
            
            project.StartModule.Parameters = query.Parameters;
            // The single table is also the module's result table, so the query's output is the
            // run's result.
            project.StartModule.ResultTable = table; 
            
            return project;
        }
    }
}
