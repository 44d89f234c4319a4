/*
 * Wraps a Jira REST API for one connector. It builds a single request service over a private
 * HttpClient, with auth picked by the connector's authentication type, throttling, retries and an
 * error service. Query executors (a URL builder plus a paging rule) and field readers (a JSON root
 * plus a column map) are layered over it for projects, issues, statuses and issue types. Every URL
 * is SiteUrl_ + EndpointApi + a path, and ServerOnly switches the API version, paths and paging
 * style. Listing methods return Field arrays through the readers or plain lists through direct
 * requests; command methods delete, create or transition issues and hand back the input's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Common.Uri;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.Jira.Dto;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Jira
{
    public class JiraDriver : IDisposable
    {
        /// <summary>
        /// Not readonly so that Dispose can clear it; the same instance is handed to service_ in
        /// the constructor.
        /// </summary>
        private HttpClient client_;
        /// <summary>
        /// Source of the authentication type, credentials, site URL, site id and throttle; its
        /// SiteUrl is rewritten by the constructor for non-OAuth2 types.
        /// </summary>
        private readonly JiraDataConnector connector_;
        /// <summary>
        /// Each executor pairs a URL builder with a paging rule over the shared service_; the
        /// readers below run one and map its JSON into Field columns.
        /// </summary>
        private readonly QueryExecutor listProject_;
        private readonly QueryExecutor listIssue_;
        private readonly QueryExecutor listIssueStatus_;
        private readonly QueryExecutor listIssueType_;
        private readonly QueryExecutor listField_;
        /// <summary>
        /// Readers hold a root path within each response and a list of column pairs, so a Field[]
        /// comes from one call without touching JSON here.
        /// </summary>
        private readonly FieldReader projectFields_;
        private readonly FieldReader issueFields_;
        private readonly FieldReader issueStatusFields_;
        private readonly FieldReader issueTypeFields_;
        /// <summary>
        /// Shared by every executor and by the direct requests, so throttling, retry and error
        /// handling apply to all traffic alike.
        /// </summary>
        private readonly IntegratorRequestService service_;

        public JiraDriver(JiraDataConnector connector)
        {
            // Fails at construction rather than on the first request.
            connector_ = connector ?? throw new ArgumentNullException(nameof(connector));
            // OAuth2 skips this because SiteUrl_ never reads SiteUrl then; for other types a
            // relative or malformed URL makes the Uri constructor throw here, and the stored value
            // becomes the Uri's absolute form.
            if (connector_.AuthenticationType != JiraAuthenticationType.OAuth2)
                connector_.SiteUrl = new Uri(connector_.SiteUrl).AbsoluteUri;
            client_ = new HttpClient();
            // Throttle!.Value throws InvalidOperationException when the connector has no throttle
            // set, since ! only silences the nullable warning. SetProvider is passed as a
            // callback, so it reads the connector's state whenever the builder invokes it.
            service_ = IntegratorRequestService.ForClient(client_)
                                               .ConfigureAuth(SetProvider)
                                               .WithThrottle(connector_.Throttle!.Value)
                                               .UsingFallbackRetryStrategy(2000, 1000, 3)
                                               .WithErrorService(new JiraErrorService());

            // Offset paging: startAt comes from the Next query arg, or "0" when it is empty, so
            // the first request starts at the beginning with up to 1000 items per page.
            listProject_ = QueryExecutor.Create(service_)
                                        .WithMakeUri(a =>
                                        {
                                            var query = new StringBuilder(ProjectPath());
                                            global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query,
                                                new (string Item1, string Item2)[]
                                                {
                                                    ("expand", StringResolver.Lookup(-1523448464)),
                                                    ("maxResults", "1000"),
                                                    ("startAt", string.IsNullOrEmpty(a.QueryArgs[QueryArg.Next]) ? "0" : a.QueryArgs[QueryArg.Next])
                                                });
                                            // The path and query string are appended after the API
                                            // base, giving site + version + "/" + path?query.
                                            return $"{SiteUrl_()}{EndpointApi()}/{query}";
                                        })
                                        .WithPaging(HasMore, (a, item) => a.QueryArgs[QueryArg.Next] =
                                            (item.Value<int>("startAt") + item.Value<int>("maxResults")).ToString());
            // The column root differs between server-style and cloud-style responses, so it comes
            // from ProjectsRoot rather than a fixed path.
            projectFields_ = FieldReader.Create(listProject_)
                                        .WithColumns(ProjectsRoot(), columns => columns
                                            .AddColumn(StringResolver.Lookup(-1523344586), StringResolver.Lookup(-1523380230))
                                            .AddColumn(StringResolver.Lookup(-1523446990), StringResolver.Lookup(-1523441742))
                                            .AddColumn(StringResolver.Lookup(-1523447002), StringResolver.Lookup(-1523447022))
                                            .AddColumn(StringResolver.Lookup(-1523447040), StringResolver.Lookup(-1523447061))
                                            .AddColumn(StringResolver.Lookup(-1523447086), StringResolver.Lookup(-1523447109))
                                            .AddColumn(StringResolver.Lookup(-1523447125), StringResolver.Lookup(-1523447143))
                                            .AddColumn(StringResolver.Lookup(-1523447162), StringResolver.Lookup(-1523447194))
                                            .AddColumn(StringResolver.Lookup(-1523447224), StringResolver.Lookup(-1523382343)));
            // Issues page differently per API: server-style responses are walked by offset against
            // total, while cloud-style ones carry a nextPage token that SetCursor stores and
            // IssuesUri sends back.
            listIssue_ = QueryExecutor.Create(service_)
                                      .WithMakeUri(IssuesUri)
                                      .WithPaging((a, item) =>
                                      {
                                          // Offset check, e.g. startAt 1000 + maxResults 1000 =
                                          // 2000 against total 1500 is false, so paging stops
                                          // after that page.
                                          if (ServerOnly())
                                              return item.Value<int>("startAt") + item.Value<int>("maxResults") < item.Value<int>("total");
                                          // Cloud-style paging goes on only while the response
                                          // names a further page.
                                          return !string.IsNullOrEmpty(item.Value<string>("nextPage"));
                                      }, SetCursor);
            issueFields_ = FieldReader.Create(listIssue_)
                                      .WithColumns(StringResolver.Lookup(-1523448191), columns => columns
                                          .AddColumn(StringResolver.Lookup(-1523446990), StringResolver.Lookup(-1523441742))
                                          .AddColumn(StringResolver.Lookup(-1523447233), StringResolver.Lookup(-1523447278))
                                          .AddColumn(StringResolver.Lookup(-1523447292), StringResolver.Lookup(-1523447022))
                                          .AddColumn(StringResolver.Lookup(-1523447325), StringResolver.Lookup(-1523447374))
                                          .AddColumn(StringResolver.Lookup(-1523447385), StringResolver.Lookup(-1523447441))
                                          .AddColumn(StringResolver.Lookup(-1523447458), StringResolver.Lookup(-1523447499))
                                          .AddColumn(StringResolver.Lookup(-1523447516), StringResolver.Lookup(-1523447561))
                                          .AddColumn(StringResolver.Lookup(-1523447579), StringResolver.Lookup(-1523447629)));
            // Statuses come from one request with an empty query string and no paging, so only the
            // first response is read.
            listIssueStatus_ = QueryExecutor.Create(service_)
                                            .WithMakeUri(a =>
                                            {
                                                var query = new StringBuilder(StringResolver.Lookup(-1523448773));
                                                global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query, Array.Empty<(string Item1, string Item2)>());
                                                return $"{SiteUrl_()}{EndpointApi()}/{query}";
                                            })
                                            .WithoutPaging();
            issueStatusFields_ = FieldReader.Create(listIssueStatus_)
                                            .WithColumns(StringResolver.Lookup(-1523448247), columns => columns
                                                .AddColumn(StringResolver.Lookup(-1523447224), StringResolver.Lookup(-1523382343))
                                                .AddColumn(StringResolver.Lookup(-1523344586), StringResolver.Lookup(-1523380230)));
            // Issue types, like statuses, are a single unpaged request whose URL is built in
            // IssueTypesUri.
            listIssueType_ = QueryExecutor.Create(service_)
                                          .WithMakeUri(IssueTypesUri)
                                          .WithoutPaging();
            issueTypeFields_ = FieldReader.Create(listIssueType_)
                                          .WithColumns(StringResolver.Lookup(-1523448247), columns => columns
                                              .AddColumn(StringResolver.Lookup(-1523447224), StringResolver.Lookup(-1523382343))
                                              .AddColumn(StringResolver.Lookup(-1523344586), StringResolver.Lookup(-1523380230)));
            // Fields are fetched the same single-request way via FieldsUri; no reader is layered
            // over this executor.
            listField_ = QueryExecutor.Create(service_)
                                      .WithMakeUri(FieldsUri)
                                      .WithoutPaging();
        }

        /// <summary>
        /// Each credential is passed as a delegate, so the provider reads the connector's current
        /// values when it needs them rather than copies taken here.
        /// </summary>
        private void SetProvider(IAuthBuilder builder)
        {
            switch (connector_.AuthenticationType)
            {
                case JiraAuthenticationType.OAuth2:
                    builder.UseOAuth2(connector_);
                    break;
                case JiraAuthenticationType.ApiKey:
                    builder.UseBasicProvider(() => connector_.UserEmail, () => connector_.ApiKey);
                    break;
                case JiraAuthenticationType.JiraServer:
                    builder.UseBasicProvider(() => connector_.Username, () => connector_.UserPassword);
                    break;
                case JiraAuthenticationType.PersonalAccessToken:
                    builder.UseBearerTokenProvider(x => connector_.PersonalAccessToken);
                    break;
                // Any authentication type without a case here fails once the builder runs this
                // callback, naming the value in the message.
                default:
                    throw new ArgumentException($"Unknown AuthenticationType {connector_.AuthenticationType}.");
            }
        }

        /// <summary>
        /// Membership in the connector's static list of server-style types drives every
        /// API-version, path and paging choice below.
        /// </summary>
        private bool ServerOnly()
        {
            return Array.IndexOf(JiraDataConnector.ServerOnlyAuthTypes, connector_.AuthenticationType)
                >= 0;
        }

        /// <summary>
        /// Server-style types use REST API version 2 and all others version 3; the choice also
        /// decides how CreateIssueAsync encodes the description.
        /// </summary>
        private string EndpointApi()
        {
            if (ServerOnly())
                return "/rest/api/2";
            return "/rest/api/3";
        }
        private string ProjectPath()
        {
            if (ServerOnly())
                return StringResolver.Lookup(-1523345951);
            return StringResolver.Lookup(-1523448260);
        }
        private string SearchPath()
        {
            if (ServerOnly())
                return StringResolver.Lookup(-1523412720);
            return StringResolver.Lookup(-1523448279);
        }

        /// <summary>
        /// Non-OAuth2 requests go to the connector's own site, with null treated as empty; OAuth2
        /// requests go through the fixed api host with the site id in the path.
        /// </summary>
        private string SiteUrl_()
        {
            if (connector_.AuthenticationType != JiraAuthenticationType.OAuth2)
                return connector_.SiteUrl ?? string.Empty;
            return "https://api.atlassian.com/ex/jira/" + connector_.SiteId + "/";
        }

        private string ProjectsRoot()
        {
            if (ServerOnly())
                return StringResolver.Lookup(-1523398064);
            return StringResolver.Lookup(-1523448337);
        }
        private bool CloudOnly()
        {
            return ServerOnly();
        }

        /// <summary>
        /// Paging rule for the project executor only. For non-server types another page is fetched
        /// while startAt + maxResults is below total; for server-style types it depends on whether
        /// the response holds anything under errors.
        /// </summary>
        private bool HasMore(IntegratorContext context, JToken list)
        {
            if (!ServerOnly())
                return list.Value<int>("startAt") + list.Value<int>("maxResults") < list.Value<int>("total");
            return list.Values<string>("errors").Any();
        }

        /// <summary>
        /// Stores the cursor for the next request: an offset string for server-style types, the
        /// returned nextPage value otherwise. A missing nextPage stores null, which IssuesUri
        /// treats as the first page.
        /// </summary>
        private void SetCursor(IntegratorContext context, JToken list)
        {
            if (ServerOnly())
                context.QueryArgs[QueryArg.Next] = (list.Value<int>("startAt") + list.Value<int>("maxResults"))
                   .ToString();
            else
                context.QueryArgs[QueryArg.Next] = list.Value<string>("nextPage");
        }

        /// <summary>
        /// Builds the issue search URL for the current page, read from the Next query arg that
        /// SetCursor fills.
        /// </summary>
        private string IssuesUri(IntegratorContext context)
        {
            var query = new StringBuilder(SearchPath());
            if (ServerOnly())
            {
                global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query,
                    new (string Item1, string Item2)[]
                    {
                        ("expand", "names"),
                        ("maxResults", "1000"),
                        ("startAt", string.IsNullOrEmpty(context.QueryArgs[QueryArg.Next]) ? "0" : context.QueryArgs[QueryArg.Next])
                    });
            }
            else
            {
                // An empty cursor means the first page, so the nextPage parameter is left out;
                // later pages repeat the same parameters plus the token.
                var next = context.QueryArgs[QueryArg.Next];
                if (string.IsNullOrEmpty(next))
                {
                    global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query,
                        new (string Item1, string Item2)[]
                        {
                            (StringResolver.Lookup(-1523448648), StringResolver.Lookup(-1523448658)),
                            (StringResolver.Lookup(-1523343936), StringResolver.Lookup(-1523448705)),
                            ("expand", "names"),
                            ("maxResults", "1000")
                        });
                }
                else
                {
                    global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query,
                        new (string Item1, string Item2)[]
                        {
                            (StringResolver.Lookup(-1523448648), StringResolver.Lookup(-1523448658)),
                            (StringResolver.Lookup(-1523343936), StringResolver.Lookup(-1523448705)),
                            ("expand", "names"),
                            ("maxResults", "1000"),
                            ("nextPage", next)
                        });
                }
            }
            return $"{SiteUrl_()}{EndpointApi()}/{query}";
        }

        /// <summary>
        /// Issue types take no query parameters; BuildQueryString is still called with an empty
        /// list so the URL is shaped the same way as the other builders.
        /// </summary>
        private string IssueTypesUri(IntegratorContext context)
        {
            var query = new StringBuilder(StringResolver.Lookup(-1523447906));
            global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query, Array.Empty<(string Item1, string Item2)>());
            return $"{SiteUrl_()}{EndpointApi()}/{query}";
        }

        private string FieldsUri(IntegratorContext context)
        {
            var query = new StringBuilder(StringResolver.Lookup(-1523324885));
            global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(query, Array.Empty<(string Item1, string Item2)>());
            return $"{SiteUrl_()}{EndpointApi()}/{query}";
        }

        /// <summary>
        /// Parameters are ignored, and a fresh QueryArgs on each call means paging always starts
        /// from the first page.
        /// </summary>
        public async Task<Field[]> ListProjectsAsync(ParameterCollection parameters, CancellationToken cancellationToken)
        {
            return await projectFields_.GetFieldsAsync(new QueryArgs(), FilterArgs.None, cancellationToken);
        }
        /// <summary>
        /// One unpaged request that returns a single property of each project as text. Server-style
        /// responses are read as a top-level array and cloud-style ones through their values
        /// wrapper; a null response or a missing wrapper throws InvalidOperationException.
        /// </summary>
        public async Task<List<string>> ListProjectsAsync(CancellationToken cancellationToken)
        {
            var result = await service_.GetRequest($"{SiteUrl_()}{EndpointApi()}/{ProjectPath()}")
                                      .ExecuteGetJToken(cancellationToken);
            if (ServerOnly())
                return (result ?? throw new InvalidOperationException())
                    .Select(a => (string)a[StringResolver.Lookup(-1523447648)]).ToList();
            return (result["values"] ?? throw new InvalidOperationException())
                .Select(a => (string)a[StringResolver.Lookup(-1523447648)]).ToList();
        }
        /// <summary>
        /// Runs the issue executor through all its pages, with fresh query args so the search
        /// starts at the first page.
        /// </summary>
        public async Task<Field[]> ListIssuesAsync(ParameterCollection parameters, CancellationToken cancellationToken)
        {
            return await issueFields_.GetFieldsAsync(new QueryArgs(), FilterArgs.None, cancellationToken);
        }
        public async Task<Field[]> ListIssueStatusesAsync(ParameterCollection parameters, CancellationToken cancellationToken)
        {
            return await issueStatusFields_.GetFieldsAsync(new QueryArgs(), FilterArgs.None, cancellationToken);
        }
        /// <summary>
        /// Expects the response to be a top-level array and converts each element to
        /// JiraIssueStatus through Json.NET's ToObject.
        /// </summary>
        public async Task<List<JiraIssueStatus>> ListIssueStatuses(CancellationToken cancellationToken)
        {
            var result = await service_.GetRequest(SiteUrl_() + EndpointApi() + "/status")
                                      .ExecuteGetJToken(cancellationToken);
            return result.Select(a => a.ToObject<JiraIssueStatus>())
                .ToList();
        }
        public async Task<Field[]> ListIssueTypesAsync(ParameterCollection parameters, CancellationToken cancellationToken)
        {
            return await issueTypeFields_.GetFieldsAsync(new QueryArgs(), FilterArgs.None, cancellationToken);
        }
        /// <summary>
        /// Drops entries whose boolean flag is true; an entry without that flag makes the bool cast
        /// throw. Cloud-style types also require a further property to be present. Distinct removes
        /// repeated names and keeps the first-seen order.
        /// </summary>
        public async Task<List<string>> ListIssueTypesAsync(CancellationToken cancellationToken)
        {
            var result = await service_.GetRequest(SiteUrl_() + EndpointApi() + "/issuetype")
                                        .ExecuteGetJToken(cancellationToken);
            if (ServerOnly())
                return result.Where(a => !(bool)a[StringResolver.Lookup(-1523447658)])
                             .Select(a => (string)a[StringResolver.Lookup(-1523381344)])
                             .Distinct()
                             .ToList();
            return result.Where(a => !(bool)a[StringResolver.Lookup(-1523447658)]
                                     && a[StringResolver.Lookup(-1523412040)] != null)
                         .Select(a => (string)a[StringResolver.Lookup(-1523381344)])
                         .Distinct()
                         .ToList();
        }

        /// <summary>
        /// The issue key or id plus its query string becomes the last path segment; the response is
        /// discarded and errors surface through the request service.
        /// </summary>
        async public Task<Field[]> DeleteIssueAsync(JiraCommandDeleteIssue command, ParameterCollection parameters, MetaDataset input,
                                                     CancellationToken cancellationToken)
        {
            // build the request from the issue id and append 
            // the query parameter 'deleteSubtasks'
            // this will be provided by the user: true or false
            StringBuilder reqUri =
                new StringBuilder(command.IssueKeyOrId.GetTextValue(parameters, input, false));
            global::Morph.DataDrivers.Integrators.QueryArgs.BuildQueryString(reqUri,
                new (string Item1, string Item2)[] { ("deleteSubtasks", command.DeleteSubTasks.ToString()) });
            await service_.DeleteRequest($"{SiteUrl_()}{EndpointApi()}/{StringResolver.Lookup(-1523447688)}/{reqUri}")
                          .NoBody()
                          .ExecuteGetJToken(cancellationToken);
            // Passes the input's fields through unchanged, or an empty array when the input or its
            // dataset is null.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }
        /// <summary>
        /// Creates an issue in the project (key, summary, issue type and the plain description), then moves it
        /// to the command's status when one is given. The input's fields are passed through as on delete.
        /// </summary>
        async public Task<Field[]> CreateIssueAsync(JiraCommandCreateIssue command, ParameterCollection parameters, MetaDataset input,
                                                     CancellationToken cancellationToken)
        {
            // The project and issue type are referenced by key and by name, so these values must
            // match existing ones on the site.
            var fields = new JObject
            {
                ["project"] = new JObject { ["key"] = command.ProjectKey.GetTextValue(parameters, input) },
                ["summary"] = command.Summary.GetTextValue(parameters, input, false),
                ["issuetype"] = new JObject { ["name"] = command.IssueType.GetTextValue(parameters, input) },
            };
            // REST API v2 takes the description as text, v3 as a document (one paragraph of the text).
            var description = parameters.InsertInText(command.Description, true, null);
            // An empty description leaves the property out. Version 3 wraps the text as a
            // single-paragraph document instead of plain text.
            if (!string.IsNullOrEmpty(description))
                fields["description"] = ServerOnly() ? description : JToken.FromObject(new { type = "doc", version = 1, content = new[] { new { type = "paragraph", content = new[] { new { type = "text", text = description } } } } });
            // The create response's key is what the status transition below targets.
            var created = await service_.PostRequest($"{SiteUrl_()}{EndpointApi()}/{StringResolver.Lookup(-1523447688)}")
                                        .WithBody(new JObject { ["fields"] = fields })
                                        .ExecuteGetJToken(cancellationToken);
            // An empty status leaves the new issue in its initial status. If no transition
            // matches, TransitionAsync throws after the issue has already been created.
            var status = command.Status.GetTextValue(parameters, input);
            if (!string.IsNullOrEmpty(status))
                await TransitionAsync((string)created["key"], t => string.Equals((string)t["to"]?["name"], status, StringComparison.OrdinalIgnoreCase), cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }
        /// <summary>
        /// Moves the issue to the status named (or, when the command says so, identified) by the command,
        /// through the issue's transition that leads there. The input's fields are passed through.
        /// </summary>
        async public Task<Field[]> ChangeIssueStatusAsync(JiraCommandChangeIssueStatus command, ParameterCollection parameters, MetaDataset input,
                                                           CancellationToken cancellationToken)
        {
            // The key is resolved once and used both to fetch the issue's transitions and to post
            // the chosen one.
            var key = command.IssueKeyOrId.GetTextValue(parameters, input);
            if (command.UseStatusNameInsteadOfId)
            {
                var name = command.NewStatusName.GetTextValue(parameters, input);
                // Status names match case-insensitively, e.g. "done" matches a transition whose
                // target is named "Done".
                await TransitionAsync(key, t => string.Equals((string)t["to"]?["name"], name, StringComparison.OrdinalIgnoreCase), cancellationToken);
            }
            else
            {
                var id = command.NewStatusId.GetTextValue(parameters, input);
                // Ids compare with exact ordinal equality; a transition without a target id yields
                // null and never matches a non-null id.
                await TransitionAsync(key, t => (string)t["to"]?["id"] == id, cancellationToken);
            }
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }
        /// <summary>
        /// Fetches the issue's available transitions, takes the first whose target status satisfies
        /// the predicate, and posts its id to the same URL. The key is escaped as one path segment.
        /// A missing transitions list or no match throws InvalidOperationException before anything
        /// is posted.
        /// </summary>
        private async Task TransitionAsync(string issueKey, Func<JToken, bool> leadsToStatus, CancellationToken cancellationToken)
        {
            var url = $"{SiteUrl_()}{EndpointApi()}/{StringResolver.Lookup(-1523447688)}/{Uri.EscapeDataString(issueKey)}/transitions";
            var transitions = await service_.GetRequest(url).ExecuteGetJToken(cancellationToken);
            var transition = transitions["transitions"]?.FirstOrDefault(leadsToStatus)
                             ?? throw new InvalidOperationException($"Issue {issueKey} has no transition to the requested status.");
            await service_.PostRequest(url)
                          .WithBody(new JObject { ["transition"] = new JObject { ["id"] = (string)transition["id"] } })
                          .ExecuteGetJToken(cancellationToken);
        }
        /// <summary>
        /// A successful call to the current-user endpoint counts as a working connection; the body
        /// is discarded, so any failure shows up as an exception from the request service.
        /// </summary>
        async public Task TestConnectionAsync(CancellationToken token)
        {
            string api = SiteUrl_() + EndpointApi() + "/myself";
            await service_.GetRequest(api)
                          .ExecuteGetJToken(token);
        }

        /// <summary>
        /// Reads the id token from the accessible-resources response of the fixed api host and
        /// returns null when no such token is found.
        /// </summary>
        async public Task<string> GetAvailableSiteIdAsync(CancellationToken cancellationToken)
        {
            var json = await service_.GetRequest("https://api.atlassian.com/oauth/token/accessible-resources")
                                     .ExecuteGetJToken(cancellationToken);
            return json.SelectToken("id")?.Value<string>();
        }
        /// <summary>
        /// The null-conditional call lets Dispose run more than once; service_ still holds the
        /// client it was built with.
        /// </summary>
        public void Dispose()
        {
            client_?.Dispose();
            client_ = null;
        }
    }
}
