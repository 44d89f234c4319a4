using System;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Ply;

namespace App.Connectors
{
    internal static partial class ComparisonHelpers
    {
        /// <summary>
        /// The removal workflows of the web hook endpoint bindings repository: each marks the rows it
        /// removes for deletion in the repository's data context (the scope's commit writes them) and gives
        /// their count.
        /// </summary>
        internal static class QueryExpressions
        {
            private static int DeleteWhere(WebhookEndpointBindingsRepository repository, Func<IColumnHolder, bool> match)
            {
                repository.@lock.EnterReadLock();
                try
                {
                    var rows = ((ISqlDataContext)repository.context).CreateEntities("main.WebHookEndpointBindings")
                        .AsEnumerable()
                        .Where(row => match(row))
                        .ToArray();
                    foreach (var row in rows)
                    {
                        row.Delete();
                    }
                    return rows.Length;
                }
                finally
                {
                    repository.@lock.ExitReadLock();
                }
            }

            /// <summary>Removes the binding of one endpoint of the tenant.</summary>
            [Serializable]
            internal sealed class DeleteBindingWorkflow : FSharpFunc<Unit, Ply<int>>
            {
                private readonly WebhookEndpointBindingsRepository repository;
                private readonly string tenantId;
                private readonly string endpointId;

                internal DeleteBindingWorkflow(WebhookEndpointBindingsRepository repository, string tenantId, string endpointId)
                {
                    this.repository = repository;
                    this.tenantId = tenantId;
                    this.endpointId = endpointId;
                }

                public override Ply<int> Invoke(Unit unitVar)
                {
                    var tenant = repository.normalize(tenantId);
                    var endpoint = repository.normalize(endpointId);
                    return new Ply<int>(DeleteWhere(repository, row => row.GetColumn<string>("TenantId") == tenant && row.GetColumn<string>("EndpointId") == endpoint));
                }
            }

            /// <summary>Removes the bindings of the tenant whose endpoint is not among the given ones.</summary>
            [Serializable]
            internal sealed class CleanupWorkflow : FSharpFunc<Unit, Ply<int>>
            {
                private readonly WebhookEndpointBindingsRepository repository;
                private readonly string tenantId;
                private readonly string[] exceptEndpointIds;

                internal CleanupWorkflow(WebhookEndpointBindingsRepository repository, string tenantId, string[] exceptEndpointIds)
                {
                    this.repository = repository;
                    this.tenantId = tenantId;
                    this.exceptEndpointIds = exceptEndpointIds;
                }

                public override Ply<int> Invoke(Unit unitVar)
                {
                    var tenant = repository.normalize(tenantId);
                    var kept = exceptEndpointIds.Select(repository.normalize).ToHashSet();
                    return new Ply<int>(DeleteWhere(repository, row => row.GetColumn<string>("TenantId") == tenant && !kept.Contains(row.GetColumn<string>("EndpointId"))));
                }
            }
        }
    }
}
