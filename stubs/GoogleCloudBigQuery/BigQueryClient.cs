// Stand-in for the Google.Cloud.BigQuery.V2 package (not served by NuGet): a plain BigQuery client
// that calls the BigQuery v2 REST API (https://bigquery.googleapis.com/bigquery/v2/) with a token of
// the served Google.Apis.Auth credential. Only the members the metadata reader calls: list projects,
// datasets and tables (following page tokens) and get one table.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Bigquery.v2.Data;
using Newtonsoft.Json.Linq;

namespace Google.Cloud.BigQuery.V2
{
    /// <summary>Options of a table request; none are read.</summary>
    public sealed class GetTableOptions
    {
    }

    /// <summary>A project the credential can reach.</summary>
    public sealed class CloudProject
    {
        public string ProjectId { get; init; }
        public string FriendlyName { get; init; }
    }

    /// <summary>A dataset of a project.</summary>
    public sealed class BigQueryDataset
    {
        public DatasetReference Reference { get; init; }
    }

    /// <summary>A table or view of a dataset.</summary>
    public sealed class BigQueryTable
    {
        public Table Resource { get; init; }
        public TableReference Reference => Resource.TableReference;
        public TableSchema Schema => Resource.Schema;
    }

    public sealed class BigQueryClient : IDisposable
    {
        private const string BaseUri = "https://bigquery.googleapis.com/bigquery/v2/";
        private const string Scope = "https://www.googleapis.com/auth/bigquery";

        private readonly ITokenAccess tokenAccess;
        private readonly HttpClient http = new HttpClient();

        private BigQueryClient(string projectId, GoogleCredential credential)
        {
            ProjectId = projectId;
            tokenAccess = credential.IsCreateScopedRequired ? credential.CreateScoped(Scope) : credential;
        }

        /// <summary>The project that dataset and table listings address.</summary>
        public string ProjectId { get; }

        public static BigQueryClient Create(string projectId, GoogleCredential credential)
        {
            if (credential is null) throw new ArgumentNullException(nameof(credential));
            return new BigQueryClient(projectId, credential);
        }

        public IAsyncEnumerable<CloudProject> ListProjectsAsync() =>
            ListAsync("projects", "projects", static item => new CloudProject
            {
                ProjectId = (string)item["projectReference"]?["projectId"] ?? (string)item["id"],
                FriendlyName = (string)item["friendlyName"],
            });

        public IAsyncEnumerable<BigQueryDataset> ListDatasetsAsync() =>
            ListAsync("projects/" + Uri.EscapeDataString(ProjectId) + "/datasets", "datasets", static item => new BigQueryDataset
            {
                Reference = item["datasetReference"]?.ToObject<DatasetReference>(),
            });

        public IAsyncEnumerable<BigQueryTable> ListTablesAsync(string datasetId) =>
            ListAsync("projects/" + Uri.EscapeDataString(ProjectId) + "/datasets/" + Uri.EscapeDataString(datasetId) + "/tables", "tables",
                static item => new BigQueryTable { Resource = item.ToObject<Table>() });

        public async Task<BigQueryTable> GetTableAsync(TableReference tableReference, GetTableOptions options = null, CancellationToken cancellationToken = default)
        {
            string path = "projects/" + Uri.EscapeDataString(tableReference.ProjectId ?? ProjectId) +
                "/datasets/" + Uri.EscapeDataString(tableReference.DatasetId) +
                "/tables/" + Uri.EscapeDataString(tableReference.TableId);
            JObject json = await GetJsonAsync(path, cancellationToken).ConfigureAwait(false);
            return new BigQueryTable { Resource = json.ToObject<Table>() };
        }

        private async IAsyncEnumerable<T> ListAsync<T>(string path, string itemsProperty, Func<JToken, T> convert,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            string pageToken = null;
            do
            {
                string uri = pageToken == null ? path : path + "?pageToken=" + Uri.EscapeDataString(pageToken);
                JObject page = await GetJsonAsync(uri, cancellationToken).ConfigureAwait(false);
                if (page[itemsProperty] is JArray items)
                {
                    foreach (JToken item in items)
                    {
                        yield return convert(item);
                    }
                }
                pageToken = (string)page["nextPageToken"];
            }
            while (!string.IsNullOrEmpty(pageToken));
        }

        private async Task<JObject> GetJsonAsync(string relativeUri, CancellationToken cancellationToken)
        {
            string token = await tokenAccess.GetAccessTokenForRequestAsync(BaseUri, cancellationToken).ConfigureAwait(false);
            using var request = new HttpRequestMessage(HttpMethod.Get, BaseUri + relativeUri);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using HttpResponseMessage response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException("BigQuery request failed (" + (int)response.StatusCode + "): " + body, null, response.StatusCode);
            }
            return JObject.Parse(body);
        }

        public void Dispose() => http.Dispose();
    }
}
