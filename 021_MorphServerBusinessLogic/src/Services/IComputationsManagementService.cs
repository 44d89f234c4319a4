/*
 * Starts every kind of computation the server runs in a space (stored tasks, web tasks, SQL
 * queries, custom API endpoints, and data catalog commands or items) and cancels or dismisses them
 * by id. Each start method takes the initiator context and the target space and asynchronously
 * returns a Computation, so callers handle one result type whatever the source. The
 * cancel-or-dismiss call returns no value and addresses the computation only by space and id.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ValueObjects;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using System.Threading;
using Morph.Server.BusinessLogic.Model;
using System.Collections.Generic;
using Morph.Scheduler;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IComputationsManagementService
    {
        /// <summary>
        /// Besides the job, takes the altered parameter values, a validator applied to the result,
        /// and the upload context and causality identifiers that travel with the run.
        /// </summary>
        Task<Computation> StartTaskAsync(InitiatorContext initiatorContext,
                                                       IServerSpace serverSpace,
                                                       ServerJob job,
                                                       List<JobParameter> jobAlteredParameters,
                                                       IResultValidator resultValidator,
                                                       UploadContextId uploadContextId,
                                                       CausalityId causalityId);

       Task<Computation> StartWebTaskAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, WebTaskStartOptions startOptions);

       /// <summary>
       /// This is the only start method that takes a CancellationToken; maxRows is nullable, so the
       /// row limit may be left unset.
       /// </summary>
       Task<Computation> StartSqlQueryAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, string querybookName,
                                            string queryName, string connectorName, string sqlText, int? maxRows,
                                            CancellationToken cancellationToken);

       Task<Computation> StartCustomApiEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace,
                                                     CustomApiEndpointStartOptions startOptions);

       /// <summary>
       /// The two catalog methods take different cases of CatalogStartOptions, RunCommand here and
       /// StartItem below, so each accepts only its own case at compile time.
       /// </summary>
       Task<Computation> StartDataCatalogCommandAsync(InitiatorContext initiatorContext, IServerSpace serverSpace,
                                                      CatalogStartOptions.RunCommand catalogStartOptions);

       Task<Computation> StartDataCatalogItemAsync(InitiatorContext initiatorContext, IServerSpace serverSpace,
                                                   CatalogStartOptions.StartItem catalogStartOptions);

       Task CancelOrDismissComputationAsync(InitiatorContext initiatorContext,
                                            IServerSpace serverSpace,
                                            string computationId);
    }
}
