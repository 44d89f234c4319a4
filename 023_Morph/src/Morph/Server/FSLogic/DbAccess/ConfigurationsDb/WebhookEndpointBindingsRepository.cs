/*
 * Stores and reads webhook endpoint bindings in the main.WebHookEndpointBindings table through an
 * FSharp.Data.Sql data context, one row per tenant and endpoint pair. Every public method except
 * the two async ones holds the shared lock for its whole body. Tenant and endpoint ids pass
 * through normalize before they are compared or stored, so lookups ignore case and surrounding
 * spaces. Rows become WebHookEndpointBindingEntity values through mapWebHookEndpointMappingEntity,
 * which turns the stored action text back into the OnPushReceivedAction case that
 * AddOrUpdateBinding wrote. Both fields must be assigned before any method is called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using FSharp.Data.Sql.Common;
using Ply;

using App.Connectors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    using ComparisonHelpers = App.Connectors.ComparisonHelpers;

    [Serializable]
    public partial class WebhookEndpointBindingsRepository : IWebhookEndpointBindingsRepository
    {
        /// <summary>
        /// Shared lock guarding access to context; each synchronous public method enters it and
        /// exits it in a finally block.
        /// </summary>
        internal ISyncReadWriteLock @lock;

        /// <summary>
        /// Kept as object and cast to ISqlDataContext at each use; it must be set before any query
        /// runs.
        /// </summary>
        internal object context;


        /// <summary>
        /// Returns null (F# None) when no row matches and also when any exception is raised. That
        /// includes more than one matching row, a TaskId that is not a GUID and an unknown action
        /// string.
        /// </summary>
        public FSharpOption<WebHookEndpointBindingEntity> GetByEndpointId(string tenantId, string endpointId)
        {
            @lock.EnterReadLock();
            try
            {
                try
                {
                    var entity = tryFindByEndpointId(normalize(tenantId), normalize(endpointId));
                    if (entity == null)
                    {
                        return null;
                    }
                    return FSharpOption<WebHookEndpointBindingEntity>.Some(mapWebHookEndpointMappingEntity(entity.Value));
                }
                catch (Exception)
                {
                    return null;
                }
            }
            finally
            {
                @lock.ExitReadLock();
            }
        }

        public WebHookEndpointBindingEntity[] GetAllByTenant(string tenantId)
        {
            @lock.EnterReadLock();
            try
            {
                var normalizedTenantId = normalize(tenantId);
                // Rows are ordered by the random GUID id column, so the order is stable but does
                // not follow insertion order.
                var entities = ((ISqlDataContext)context).CreateEntities("main.WebHookEndpointBindings")
                    .Where(item => ((IColumnHolder)item).GetColumn<string>("TenantId") == normalizedTenantId)
                    .OrderBy(item => ((IColumnHolder)item).GetColumn<string>("id"));
                return ArrayModule.OfSeq<WebHookEndpointBindingEntity>(SeqModule.Map<SqlEntity, WebHookEndpointBindingEntity>(FSharpFunc<SqlEntity, WebHookEndpointBindingEntity>.FromConverter(mapWebHookEndpointMappingEntity), entities));
            }
            finally
            {
                @lock.ExitReadLock();
            }
        }

        public Task<int> DeleteBindingAsync(string tenantId, string endpointId)
        {
            // Builds a workflow object from this repository and the raw ids and runs it as a Task
            // through Ply's runAsTask; the lock is not entered here.
            return TplPrimitives.runAsTask<int>(new ComparisonHelpers.QueryExpressions.DeleteBindingWorkflow(this, tenantId, endpointId));
        }

        public Task<int> CleanupAsync(string tenantId, string[] exceptEndpointIds)
        {
            // Same pattern as DeleteBindingAsync, passing the endpoint ids to keep alongside the
            // tenant id.
            return TplPrimitives.runAsTask<int>(new ComparisonHelpers.QueryExpressions.CleanupWorkflow(this, tenantId, exceptEndpointIds));
        }

        public WebHookEndpointBindingEntity AddOrUpdateBinding(string tenantId, AddOrUpdateWebHookBindingRequest requestData)
        {
            @lock.EnterReadLock();
            try
            {
                BoundTask boundTask;
                string type;
                // The union case fixes the string stored in OnPushReceivedAction;
                // mapWebHookEndpointMappingEntity matches these exact strings when reading back.
                // Any other case throws before the table is touched.
                switch (requestData.onPushReceivedAction.Tag)
                {
                    case OnPushReceivedAction.Tags.TriggerTask:
                        var triggerTask = ((OnPushReceivedAction.TriggerTask)requestData.onPushReceivedAction);
                        boundTask = triggerTask._boundTask;
                        type = "TriggerTask";
                        break;
                    case OnPushReceivedAction.Tags.DisabledBoundTask:
                        var disabledBinding = ((OnPushReceivedAction.DisabledBoundTask)requestData.onPushReceivedAction);
                        boundTask = disabledBinding._boundTask;
                        type = "DisabledBoundTask";
                        break;
                    default:
                        throw new Exception("AddOrUpdateBinding called with Nothing");
                }

                // tryFindByEndpointId normalizes both ids itself, so raw values can be passed
                // here.
                var existingBinding = tryFindByEndpointId(tenantId, requestData.endpointId);

                SqlEntity entity;
                // An existing row keeps its id, TenantId and EndpointId; only the fields set after
                // this branch change.
                if (existingBinding != null)
                {
                    entity = existingBinding.Value;
                }
                else
                {
                    // A new entity is marked Created and registered with the data context before
                    // its key columns are filled. It gets a fresh GUID id and the normalized
                    // tenant and endpoint ids.
                    var dataContext = ((IWithDataContext)((ISqlDataContext)context).CreateEntities("main.WebHookEndpointBindings")).DataContext;
                    entity = dataContext.CreateEntity("main.WebHookEndpointBindings");
                    entity._State = EntityState.Created;
                    dataContext.SubmitChangedEntity(entity);
                    entity.SetColumn("id", Guid.NewGuid().ToString());
                    entity.SetColumn("TenantId", normalize(tenantId));
                    entity.SetColumn("EndpointId", normalize(requestData.endpointId));
                }
                // Applies to both branches; the timestamp, task fields and action type below are
                // overwritten on every call.
                entity.OnConflict = OnConflict.Update;
                entity.SetColumn("LastUpdated", DateTime.UtcNow);
                entity.SetColumn("SpaceName", boundTask.spaceName);
                entity.SetColumn("TaskId", boundTask.taskId.ToString());
                entity.SetColumn("TaskName", boundTask.taskName);
                entity.SetColumn("OnPushReceivedAction", type);
                // The result is mapped from the in-memory entity, so it reflects the values just
                // set.
                return mapWebHookEndpointMappingEntity(entity);
            }
            finally
            {
                @lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Null and empty strings are returned unchanged. Anything else is trimmed and lower-cased
        /// with invariant culture, e.g. "  Tenant-A " becomes "tenant-a".
        /// </summary>
        internal string normalize(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return s.Trim().ToLowerInvariant();
        }

        internal WebHookEndpointBindingEntity mapWebHookEndpointMappingEntity(SqlEntity sqldbEntity)
        {
            var columns = (IColumnHolder)sqldbEntity;
            // TaskId is stored as GUID text and Guid.Parse throws if the column holds anything
            // else.
            var boundTask = new BoundTask(columns.GetColumn<string>("SpaceName"), Guid.Parse(columns.GetColumn<string>("TaskId")), columns.GetColumn<string>("TaskName"));
            var lastUpdated = columns.GetColumn<DateTime>("LastUpdated");
            // ToUniversalTime treats a value of Kind Unspecified as local time, so the result
            // depends on how the provider returns the column.
            var normalizedLastUpdated = lastUpdated.ToUniversalTime();
            var tenantId = columns.GetColumn<string>("TenantId");
            var endpointId = columns.GetColumn<string>("EndpointId");
            var type = columns.GetColumn<string>("OnPushReceivedAction");
            OnPushReceivedAction onPushReceivedAction;
            switch (type)
            {
                case "TriggerTask":
                    onPushReceivedAction = OnPushReceivedAction.NewTriggerTask(boundTask);
                    break;
                case "DisabledBoundTask":
                    onPushReceivedAction = OnPushReceivedAction.NewDisabledBoundTask(boundTask);
                    break;
                default:
                    // Any stored action text other than the two cases written by
                    // AddOrUpdateBinding ends the mapping with an exception.
                    throw new Exception("not supported OnPushReceivedAction: " + type);
            }

            return new WebHookEndpointBindingEntity(normalizedLastUpdated, tenantId, endpointId, onPushReceivedAction);
        }

        internal FSharpOption<SqlEntity> tryFindByEndpointId(string tenantId, string endpointId)
        {
            var normalizedTenantId = normalize(tenantId);
            var normalizedEndpointId = normalize(endpointId);
            // SingleOrDefault throws if more than one row matches the normalized pair. It returns
            // null when none match, which becomes None (also null) below.
            var entity = ((ISqlDataContext)context).CreateEntities("main.WebHookEndpointBindings")
                .Where(item => ((IColumnHolder)item).GetColumn<string>("TenantId") == normalizedTenantId
                            && ((IColumnHolder)item).GetColumn<string>("EndpointId") == normalizedEndpointId)
                .SingleOrDefault();
            return entity == null ? null : FSharpOption<SqlEntity>.Some(entity);
        }
    }
}
