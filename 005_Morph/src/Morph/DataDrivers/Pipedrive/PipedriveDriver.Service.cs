using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using IntegratorErrorService = Morph.DataDrivers.Common.IntegratorErrorService;
using Morph.DataDrivers.Pipedrive.Model;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Pipedrive
{
    /// <summary>
    /// The pieces of the Pipedrive driver that PipedriveDriver.cs calls: its constructor (one mapping per
    /// entity), the requests of the v1 REST API (a JSON answer with "data" and "additional_data.pagination")
    /// and the projection of the entities into columns.
    /// </summary>
    public partial class PipedriveDriver
    {
        /// <summary>
        /// The v1 API of a company; {0} is the company domain ("api" for calls that name none).
        /// </summary>
        internal static string ApiBaseUri { get; set; } = "https://{0}.pipedrive.com/v1/";

        public PipedriveDriver(Morph.CSContracts.DataConnectors.PipedriveDataConnector connector)
            : base(new Morph.DataDrivers.Common.Throttle.AsyncTokenBucket(), new PipedriveErrorService())
        {
            this.connector = connector;
            foreach (PipedriveEntity entity in Enum.GetValues(typeof(PipedriveEntity)))
            {
                RegisterMapping(entity, new EntityMapping(this, entity));
            }
        }

        private async Task<PipedriveResponseContainer<TEntity>> GetPipedriveMeta<TEntity>(string url, QueryArgs queryArgs, CancellationToken token)
        {
            StringBuilder uri = new StringBuilder(url);
            queryArgs.AppendParameterValuesToQuery(uri, (QueryArg.ApiToken, "api_token"));
            return await Get<PipedriveResponseContainer<TEntity>>(uri.ToString(), token).ConfigureAwait(false);
        }

        private async Task<PipedriveResponseContainer<TEntity>> GetPipedriveValuesWithOffsetStart<TEntity>(MappingUriBuilder mappingUriBuilder, long start, int? pageSize, CancellationToken token)
        {
            QueryArgs queryArgs = new QueryArgs();
            ApplyOAuth2AuthenticationQueryArgs(queryArgs);
            List<(QueryArg, string)> tokens = new List<(QueryArg, string)> { (QueryArg.Start, start.ToString()) };
            if (queryArgs.TryGetValue(QueryArg.ApiToken, out string apiToken))
            {
                tokens.Add((QueryArg.ApiToken, apiToken));
            }
            if (pageSize.HasValue)
            {
                tokens.Add((QueryArg.Limit, pageSize.Value.ToString()));
            }
            return await Get<PipedriveResponseContainer<TEntity>>(mappingUriBuilder.MaterializeUri(tokens.ToArray()), token).ConfigureAwait(false);
        }

        private async Task<IList<TEntity>> GetEntities<TEntity>(MappingUriBuilder mappingUriBuilder, int? pageSize, CancellationToken token)
        {
            List<TEntity> allEntities = new List<TEntity>();
            long start = 0;
            while (true)
            {
                PipedriveResponseContainer<IEnumerable<TEntity>> response = await GetPipedriveValuesWithOffsetStart<IEnumerable<TEntity>>(mappingUriBuilder, start, pageSize, token);
                if (response != null && response.data != null)
                {
                    IList<TEntity> entities = response.data as IList<TEntity> ?? response.data.ToList();
                    // Each page is copied into a new list, which costs O(n²) over many pages but
                    // keeps earlier results intact.
                    allEntities = allEntities.Concat(entities).ToList();
                }
                // The response is dereferenced here without a null check, even though the data
                // check above allows a null response.
                if (PipedriveResponsePagination.IsLastPage(response.additional_data, out long startNext))
                {
                    break;
                }
                start = startNext;
            }
            return allEntities;
        }

        /// <summary>
        /// The error statuses the Pipedrive API documents.
        /// </summary>
        private sealed class PipedriveErrorService : IntegratorErrorService
        {
            public PipedriveErrorService()
            {
                KnownErrorMessages = new Dictionary<int, string>
                {
                    { 400, "Bad Request" }, { 401, "Unauthorized" }, { 402, "Payment Required" }, { 403, "Forbidden" },
                    { 404, "Not found" }, { 410, "Gone" }, { 415, "Unsupported Media Type" }, { 422, "Unprocessable Entity" },
                    { 429, "Too Many Requests" }, { 500, "Internal Server Error" }, { 501, "Not Implemented" }, { 503, "Service Unavailable" },
                };
            }
        }

        /// <summary>
        /// Reads the pages of one entity's list (GetFormattedUri with the start of each page) and gives one
        /// column per property of the entities, in the order they first appear: texts, numbers, a nested
        /// object or array as its JSON text, null as nothing.
        /// </summary>
        private sealed class EntityMapping : MappingBase
        {
            private readonly PipedriveDriver driver;
            private readonly PipedriveEntity entity;

            public EntityMapping(PipedriveDriver driver, PipedriveEntity entity)
            {
                this.driver = driver;
                this.entity = entity;
            }

            public override async Task<Field[]> GetAndProjectAllEntities(QueryArgs queryArgs, int? totalLimit, CustomColumnFilter customColumnFilter, CancellationToken token)
            {
                List<JObject> rows = new List<JObject>();
                long start = 0;
                while (!totalLimit.HasValue || rows.Count < totalLimit.Value)
                {
                    QueryArgs pageArgs = new QueryArgs(queryArgs) { [QueryArg.Start] = start.ToString() };
                    JToken page = await driver.GetJToken(GetFormattedUri(entity, pageArgs), token).ConfigureAwait(false);
                    foreach (JObject item in (page["data"] as JArray ?? new JArray()).OfType<JObject>())
                    {
                        if (totalLimit.HasValue && rows.Count == totalLimit.Value)
                        {
                            break;
                        }
                        rows.Add(item);
                    }
                    JToken pagination = page["additional_data"]?["pagination"];
                    if (pagination?["more_items_in_collection"]?.Value<bool>() != true)
                    {
                        break;
                    }
                    start = pagination["next_start"].Value<long>();
                }

                List<string> names = rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().Where(n => customColumnFilter(n)).ToList();
                return names.Select(name =>
                {
                    ColumnBuilder column = new ColumnBuilder(name);
                    foreach (JObject row in rows)
                    {
                        JToken value = row[name];
                        switch (value?.Type)
                        {
                            case null:
                            case JTokenType.Null:
                                column.AddNothing();
                                break;
                            case JTokenType.Integer:
                            case JTokenType.Float:
                                column.Add(Cell.NewNumber(value.Value<decimal>()));
                                break;
                            case JTokenType.Object:
                            case JTokenType.Array:
                                column.Add(Cell.NewText(value.ToString(Formatting.None)));
                                break;
                            default:
                                column.Add(Cell.NewText(value.ToString()));
                                break;
                        }
                    }
                    return column.ToField();
                }).ToArray();
            }
        }
    }
}
