/*
 * Reads Pipedrive persons, organizations, deals and leads with the connector's settings and
 * flattens them into fields. GetAll and GetFiltered differ only in the column filter they pass to
 * GetFilteredFromCore. GetFilteredFromCore checks its arguments, builds the query arguments (page
 * limit, company domain, API token, deal status and filter id) and hands them to the mapping for
 * the entity type. The API token is put into the query only when the connector is not set up for
 * OAuth2. Filter lookup, connection checking, Retry-After handling, error mapping and OAuth token
 * revocation sit alongside.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Pipedrive.Model;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Pipedrive
{
    /// <summary>
    /// Implements Pipedrive driver for retrieving various entities:
    /// https://developers.pipedrive.com/docs/api/v1/#/Deals/get_deals
    /// https://developers.pipedrive.com/docs/api/v1/#/Persons/get_persons.
    /// Supports OAuth2.0 authentication.
    /// </summary>
    public partial class PipedriveDriver : IntegratorDriverBase
    {
        private readonly Morph.CSContracts.DataConnectors.PipedriveDataConnector connector;

        /// <summary>
        /// Deal status options that map onto an API status value. The AllNonDeleted option is left out
        /// on purpose, so no status argument is sent and the API's default (all not deleted) applies.
        /// </summary>
        private static readonly Dictionary<PipedriveImportDealsOption, DealStatus> dealStatusParameterMap = new Dictionary<PipedriveImportDealsOption, DealStatus>
        {
            [PipedriveImportDealsOption.OpenDeals] = DealStatus.open,
            [PipedriveImportDealsOption.WonDeals] = DealStatus.won,
            [PipedriveImportDealsOption.LostDeals] = DealStatus.lost,
            [PipedriveImportDealsOption.DeletedDeals] = DealStatus.deleted,
        };

        /// <summary>
        /// With OAuth2 no API key is needed, so the check passes; otherwise a null or empty key
        /// throws.
        /// </summary>
        private void ValidateConnectionParameters()
        {
            if (connector.IsOAuth2AuthType)
            {
                return;
            }
            if (string.IsNullOrEmpty(connector.ApiKey))
            {
                throw new Exception(AppStrings.Pipedrive_ValidateConnection_ApiKey_is_blank);
            }
        }

        /// <summary>
        /// Each entity type has its own URI builder made from the company domain. Filters are
        /// fetched through GetEntities with no query arguments, and an unsupported type throws
        /// before any request is made.
        /// </summary>
        public async Task<IList<PipedriveFilter>> GetAvailableFilters(PipedriveEntity entityType, CancellationToken token = default)
        {
            MappingUriBuilder uriBuilder = null;
            switch (entityType)
            {
                case PipedriveEntity.Persons:
                    uriBuilder = new PersonMappingUriBuilder(connector.CompanyDomain);
                    break;

                case PipedriveEntity.Organizations:
                    uriBuilder = new OrganizationMappingUriBuilder(connector.CompanyDomain);
                    break;

                case PipedriveEntity.Deals:
                    uriBuilder = new DealMappingUriBuilder(connector.CompanyDomain);
                    break;

                case PipedriveEntity.Leads:
                    uriBuilder = new LeadMappingUriBuilder(connector.CompanyDomain);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, "Unsupported Pipedrive entity type");
            }

            return await GetEntities<PipedriveFilter>(uriBuilder, null, token);
        }

        /// <summary>
        /// A null or blank name means no filter and returns null without a request. Otherwise the
        /// name is trimmed and compared, ignoring case, with every filter of that entity, so " hot
        /// leads " matches "Hot Leads". The first match wins, and finding no match throws.
        /// </summary>
        public async Task<long?> ResolveFilterByName(PipedriveEntity entity, string filterName, CancellationToken token = default)
        {
            if (string.IsNullOrWhiteSpace(filterName))
            {
                return null;
            }

            IList<PipedriveFilter> filters = await GetAvailableFilters(entity, token).ConfigureAwait(false);
            PipedriveFilter filter = filters.FirstOrDefault(f => string.Equals(f.Name, filterName.Trim(), StringComparison.InvariantCultureIgnoreCase));
            
            if (filter == null)
            {
                throw new Exception($"Filter '{filterName}' not found for entity {entity}.");
            }

            return filter.Id;
        }

        public async Task<List<string>> GetColumnNames(PipedriveEntity entityType, CancellationToken token = default)
        {
            //only re-using a query optimized for schema mapping: which is GetAll() with limit = 1
            Field[] columns = await GetAll(entityType, filterId: null, importDealsOption: null, totalLimit: 1, token);
            // Names follow the order of the fields the mapping projected; no filter or deal status
            // is applied.
            return columns.Select(p => p.Name).ToList();
        }

        /// <summary>
        /// Compares, ignoring case, the domain the credentials report with the configured one. A
        /// null domain from the API also fails the check and throws.
        /// </summary>
        public override async Task CheckConnection(CancellationToken cancellationToken)
        {
            string companyDomain = await GetCompanyDomain(cancellationToken);
            if (!string.Equals(companyDomain, connector.CompanyDomain, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("The credentials belong to the company domain '" + companyDomain + "', not to the configured one.");
            }
        }

        /// <summary>
        /// Returns company_domain of the current user, or null when the response carries no data.
        /// </summary>
        public async Task<string> GetCompanyDomain(CancellationToken token)
        {
            QueryArgs qa = new QueryArgs();
            ApplyOAuth2AuthenticationQueryArgs(qa);

            HttpMappingBuilder mappingBuilder = new UserMappingUriBuilder();
            PipedriveResponseContainer<User> companyId = await GetPipedriveMeta<User>(mappingBuilder.UserMeUrl, qa, token).ConfigureAwait(false);
            return companyId.data?.company_domain;
        }

        /// <summary>
        /// Get deals, persons or organization in flat form.
        /// </summary>
        /// <param name="entityType">Which RowUniverse to read the data from.</param>
        /// <returns></returns>
        public Task<Field[]> GetAll(PipedriveEntity entityType, long? filterId = null, PipedriveImportDealsOption? importDealsOption = null, int? totalLimit = null, CancellationToken token = default)
        {        	
            // The filter accepts every column name, so all projected columns are returned.
            return GetFilteredFromCore(entityType, filterId, importDealsOption, totalLimit, columnName => true, token);
        }

        /// <summary>
        /// Get deals, persons or organization in flat form.
        /// </summary>
        /// <param name="entityType">Which RowUniverse to read the data from.</param>
        /// <param name="filterId">Optional filter id parameter: see https://developers.pipedrive.com/docs/api/v1/#!/Filters/getFilters </param>
        /// <param name="importDealsOption">Optionally filter the deals to retrieve by status</param>
        /// <returns></returns>
        public Task<Field[]> GetFiltered(PipedriveEntity entityType, IEnumerable<string> selectedColumnNames, long? filterId = null, PipedriveImportDealsOption? importDealsOption = null, int? totalLimit = null, CancellationToken token = default)
        {
            // Column selection uses the default string comparer, so matching is exact and
            // case-sensitive. Duplicate names collapse into one, and a null selection throws from
            // the HashSet constructor.
            HashSet<string> columnNameHashSet = new HashSet<string>(selectedColumnNames);
            return GetFilteredFromCore(entityType, filterId, importDealsOption, totalLimit, columnName => columnNameHashSet.Contains(columnName), token);
        }

        /// <summary>
        /// Under OAuth2 nothing is added. Otherwise the API key goes into the ApiToken argument,
        /// which GetFormattedUri writes as api_token.
        /// </summary>
        private void ApplyOAuth2AuthenticationQueryArgs(QueryArgs queryArgs)
        {
            if (connector.IsOAuth2AuthType)
                return;
            queryArgs[QueryArg.ApiToken] = connector.ApiKey;
        }

        private async Task<Field[]> GetFilteredFromCore(PipedriveEntity entityType, long? filterId, PipedriveImportDealsOption? importDealsOption, int? totalLimit, MappingBase.CustomColumnFilter customColumnFilter, CancellationToken token)
        {
            const int maxPageSize = 500;

            // Cancellation is checked before any argument validation or request.
            token.ThrowIfCancellationRequested();
            MappingBase mapping = GetMappingForCode(entityType);
            if (mapping == null)
            {
                throw new ArgumentOutOfRangeException(nameof(entityType), entityType, "Unsupported Pipedrive entity type");
            }
            // A deal status option given for persons, organizations or leads is rejected before
            // any request is made.
            if (importDealsOption.HasValue && entityType != PipedriveEntity.Deals)
            {
                throw new ArgumentException("The deal status option can only be applied to deals.");
            }

            // The page limit is totalLimit when that is below 500, and 500 otherwise. totalLimit 1
            // gives "1", 1200 gives "500", and no totalLimit gives "500". totalLimit itself is
            // also passed on to the mapping.
            QueryArgs queryArgs = new QueryArgs
            {
                [QueryArg.Limit] = (totalLimit.HasValue && totalLimit.Value < maxPageSize ? totalLimit.Value : maxPageSize).ToString(),
                [QueryArg.CompanyDomain] = connector.CompanyDomain,
            };
            ApplyOAuth2AuthenticationQueryArgs(queryArgs);

            if (importDealsOption.HasValue)
            {
                // Any option other than AllNonDeleted that is missing from the map throws.
                if (dealStatusParameterMap.TryGetValue(importDealsOption.Value, out DealStatus dealStatus))
                {
                    queryArgs[QueryArg.Status] = dealStatus.ToString();
                }
                else if (importDealsOption.Value != PipedriveImportDealsOption.AllNonDeleted)
                {
                    throw new ArgumentOutOfRangeException(nameof(importDealsOption), importDealsOption, null);
                }
            }

            if (filterId.HasValue)
            {
                queryArgs[QueryArg.Filter] = filterId.Value.ToString();
            }

            // The mapping gets the finished arguments together with the column filter, and it
            // builds and projects the result.
            return await mapping.GetAndProjectAllEntities(queryArgs, totalLimit, customColumnFilter, token);
        }

        /// <summary>
        /// Gets the formatted uri.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="queryArgs">Request parameter</param>
        /// <returns></returns>
        /// <exception cref="Exception">Require company domain parameter.</exception>
        /// <exception cref="ArgumentOutOfRangeException">entityType - null</exception>
        /// <exception cref="System.Exception">Require company domain parameter.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">entityType - null</exception>
        private static string GetFormattedUri(PipedriveEntity entityType, QueryArgs queryArgs)
        {
            // The domain fills the placeholder of ApiBaseUri through string.Format, and the entity
            // type then appends its path segment. An unsupported type throws before any query
            // parameter is added.
            if (!queryArgs.TryGetValue(QueryArg.CompanyDomain, out string companyDomain))
            {
                throw new Exception($"This data retrieval Request requires parameter {nameof(QueryArg.CompanyDomain)}");
            }
                        
            StringBuilder sbQuery = new StringBuilder(string.Format(ApiBaseUri, companyDomain));
            switch (entityType)
            {
                case PipedriveEntity.Persons:
                    sbQuery.Append(@"persons");
                    break;

                case PipedriveEntity.Organizations:
                    sbQuery.Append(@"organizations");
                    break;

                case PipedriveEntity.Deals:
                    sbQuery.Append(@"deals");
                    break;
                case PipedriveEntity.Leads:
                    sbQuery.Append(@"leads");
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, null);
            }

            // The first argument present opens the query string with "?", and every later one is
            // appended with "&".
            queryArgs.AppendParameterValuesToQuery(sbQuery,
                    (QueryArg.ApiToken, "api_token"),
                    (QueryArg.Filter, "filter_id"), // filter_id - The ID of the filter to use - Optional
                    (QueryArg.Status, "status"),
                    (QueryArg.Start, "start"),
                    (QueryArg.Limit, "limit") // The pagination limit of the request, at most 500 (optional).
                );

            return sbQuery.ToString();
        }
        
        /// <summary>
        /// Only a Retry-After value that parses as an integer number of seconds is handled, and
        /// only the first header value is read. That number is passed to RateThrottle as the call
        /// quota with a 2000 ms period. Other forms, such as an HTTP date, are ignored.
        /// </summary>
        protected override async Task OnHeadersRead(HttpResponseHeaders responseHeaders, CancellationToken token)
        {
            if (responseHeaders.TryGetValues("Retry-After", out var values))
            {
                if (int.TryParse(values.FirstOrDefault() ?? string.Empty, out int retryAfterSeconds))
                {
                    await RateThrottle.RefreshQuotas(callQuota: retryAfterSeconds, quotaPeriodMs: 2000, token).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Status codes that ErrorService recognizes are thrown as its mapped exception; all others
        /// fall through to the base handling.
        /// </summary>
        protected override void HandleNonSuccess(HttpResponseMessage response)
        {
            if (ErrorService.IsKnownErrorCode((int)response.StatusCode))
            {
                throw ErrorService.FromHttpResponseCode((int)response.StatusCode);
            }
            base.HandleNonSuccess(response);
        }

        /// <summary>
        /// Revokes an OAuth access or refresh token with its own HttpClient, outside the driver's
        /// request pipeline. The client id and secret are sent as HTTP Basic credentials, which is
        /// base64 of "id:secret". The token goes in a form-encoded body.
        /// </summary>
        public static async Task RevokeToken(string accessOrRefreshToken, PipedriveDataConnector connector, CancellationToken cancellationToken)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, @"https://oauth.pipedrive.com/oauth/revoke"))
                {
                    request.Content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("token", accessOrRefreshToken)
                    });
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes($"{connector.ClientId}:{connector.ClientSecret}")));
                    using (HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken))
                    {
                        // A non-success status throws HttpRequestException. On success the method
                        // returns without reading the body.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }
    }
}
