using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.ItemSelector;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Project = Morph.DataDrivers.Tableau.RestApi.DTO.Project;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

/// <summary>
/// The array is public and mutable. Changing its contents changes which names take the
/// server-filter path in every lookup below.
/// </summary>
internal static class RestApiHelpers
{
    /// <summary>
    /// Exact array of chars that are used in <see cref="IsFilterValueSafe(string)"/>.
    /// </summary>
    public static char[] ReservedFilterChars = new char[] { '&', ',' };

    /// <summary>
    /// Builds a request payload for the sign in operation.
    /// </summary>
    public static IRequest CreateSignInRequest(Version sdkApiVersion, TableauDataConnectorBase webSessionAddress)
    {
        if (sdkApiVersion == null)
            throw new ArgumentNullException(nameof(sdkApiVersion));
        if (webSessionAddress == null)
            throw new ArgumentNullException(nameof(webSessionAddress));
        // A null sign-in method setting passes through to the overload, which treats any value
        // other than UserName as token sign-in.
        return CreateSignInRequest(sdkApiVersion, webSessionAddress.Account, webSessionAddress.Password, webSessionAddress.SiteID, webSessionAddress.SignInMethod);
    }

    /// <summary>
    /// Builds a request payload for the sign in operation.
    /// </summary>
    public static IRequest CreateSignInRequest(Version sdkApiVersion, string account, string password, string siteId, TableauSignInMethod signInMethod)
    {
        // Both account and password must contain at least one non-whitespace character. Blank
        // credentials never reach the server.
        if (sdkApiVersion == null)
            throw new ArgumentException("Version argument cannot be null.");
        if (string.IsNullOrWhiteSpace(account))
            throw new ArgumentException("Account argument cannot be null, empty, or consist of whitespace.");
        if (string.IsNullOrWhiteSpace(password))
            throw new ArgumentException("Password argument cannot be null, empty, or consist of whitespace.");
        if (siteId == null)
            throw new ArgumentNullException(nameof(siteId));

        // Only Major and Minor form the path segment, so version 3.14.1 gives "3.14/auth/signin".
        string path = $"{sdkApiVersion.Major}.{sdkApiVersion.Minor}/auth/signin";
        // The method selects the attribute names. Password sign-in sends "name" and "password".
        // Every other TableauSignInMethod value sends "personalAccessTokenName" and
        // "personalAccessTokenSecret", with account and password carrying the token name and
        // secret.
        var content = new StringRequestContent(new XElement("tsRequest",
                                                                new XElement("credentials",
                                                                        new XAttribute(signInMethod == TableauSignInMethod.UsernamePassword ? "name" : "personalAccessTokenName", account),
                                                                        new XAttribute(signInMethod == TableauSignInMethod.UsernamePassword ? "password" : "personalAccessTokenSecret", password),
                                                                        new XElement("site",
                                                                            new XAttribute("contentUrl", siteId)))).ToString(), Encoding.UTF8, "application/xml");
        return new Request(System.Net.Http.HttpMethod.Post, path, content, null);
    }

    /// <summary>
    /// Checks if an input string can be used as a value of a URL query filter
    /// with a simple call to <see cref="Uri.EscapeDataString(String)"/>,
    /// that is whether it contains none of <see cref="ReservedFilterChars"/>.
    /// </summary>
    /// <param name="input">Input string.</param>
    /// <returns><see langword="true"/> if the test has passed, <see langword="false"/> otherwise.</returns>
    public static bool IsFilterValueSafe(string input)
    {
        // A value counts as safe only when it holds neither '&' nor ','. Both stay literal outside
        // escaping in the filter syntax, so a value containing them cannot be expressed as a
        // "field:eq:value" term. A null input throws NullReferenceException here.
        return input.IndexOfAny(ReservedFilterChars) < 0;
    }

    /// <summary>
    /// A value with reserved characters throws FilterValueException naming the argument. Use
    /// TryEscapeFilterValue to fall back instead.
    /// </summary>
    public static string EscapeFilterValue(string input, string argumentName)
    {
        if (!IsFilterValueSafe(input)) // if it is unsafe
            throw new FilterValueException(argumentName);  // throw an exception
        return Uri.EscapeDataString(input); // safe, just escape it
    }

    /// <summary>
    /// On failure, output is null and the caller is expected to take a non-filtered path.
    /// </summary>
    public static bool TryEscapeFilterValue(string input, out string? output)
    {
        if (IsFilterValueSafe(input))
        {
            output = Uri.EscapeDataString(input);
            return true;
        }
        output = default;
        return false; // report a failure
    }

    /// <summary>
    /// Queries a project by id.
    /// Returns <see langword="null" /> if no projects found by the id.
    /// Throws an exception if more than one project matches the id.
    /// </summary>
    public static async Task<Project?> FindProjectByIdAsync(this RestApiClient client, string projectId, CancellationToken cancellationToken)
    {
        if (client == null)
            throw new ArgumentNullException(nameof(client));
        StringUtil.EnsureNonEmptyStringArgument(projectId, nameof(projectId));

        var projects = await client.QueryAllProjectsAsync(cancellationToken);
        // All projects are listed and matched by id on the client side. Lookup cost grows with the
        // number of projects on the site.
        var found = projects.Where(p => p.Id == projectId).ToArray();
        // Ids are expected to be unique. More than one match is treated as a server inconsistency
        // and raises an exception rather than picking one.
        if (found.Length > 1)
            throw new Exception(StringResolver.Lookup(-1523501656) + projectId + StringResolver.Lookup(-1523346500));
        if (found.Length == 0)
            return null;
        return found[0];
    }

    /// <summary>
    /// Queries a project by id.
    /// Throws an exception if no project is found by the id.
    /// </summary>
    public static async Task<Project> GetRequiredProjectByIdAsync(this RestApiClient client, string projectId, CancellationToken cancellationToken)
    {
        if (client == null)
            throw new ArgumentNullException(nameof(client));
        StringUtil.EnsureNonEmptyStringArgument(projectId, nameof(projectId));

        // This rechecks the arguments validated just above. It also adds the ambiguity exception
        // for duplicate ids.
        var project = await client.FindProjectByIdAsync(projectId, cancellationToken);
        // Project is a value type, so "not found" is the absent value of Project?. It is not a
        // null reference.
        if (!project.HasValue)
            throw new Exception(StringResolver.Lookup(-1523501442) + projectId + StringResolver.Lookup(-1523501458));
        return project.Value;
    }

    /// <summary>
    /// Queries all projects that match the name.
    /// The name must not be empty or consist only of whitespace.
    /// </summary>
    public static async Task<List<Project>> GetProjectsByNameAsync(this RestApiClient client, string projectName, CancellationToken cancellationToken)
    {
        if (client == null)
            throw new ArgumentNullException(nameof(client));

        StringUtil.EnsureNonEmptyStringArgument(projectName, nameof(projectName));

        // Names with reserved characters fall back to fetching all projects and comparing names
        // here. The result is the same list, at the cost of a full listing.
        if (TryEscapeFilterValue(projectName, out var escapedName))
        {
            // Only page 1 is requested. Matches beyond the first page of the filtered result are
            // not returned.
            return await client.QueryProjectsAsync(1, "name:eq:" + escapedName, cancellationToken);
        }
        else
        {
            var projects = await client.QueryAllProjectsAsync(cancellationToken);
            return projects.Where(p => p.Name == projectName).ToList();
        }
    }

    /// <summary>
    /// Queries a project by name.
    /// Throws an exception if no projects found by the name or multiple projects match the name.
    /// The name must not be empty or consist only of whitespace.
    /// </summary>
    public static async Task<Project> GetProjectByNameAsync(this RestApiClient client, string projectName, CancellationToken cancellationToken)
    {
        if (client == null)
            throw new ArgumentNullException(nameof(client));
        StringUtil.EnsureNonEmptyStringArgument(projectName, nameof(projectName));

        // Zero and several matches are both errors here. Use GetProjectsByNameAsync to handle
        // duplicates yourself.
        var projects = await client.GetProjectsByNameAsync(projectName, cancellationToken);
        if (projects.Count == 0)
            throw new Exception("No project was found by the name '" + projectName + "'.");
        if (projects.Count > 1)
            throw new Exception("Multiple projects were found by the project name '" + projectName + "'.");
        return projects[0];
    }

    /// <summary>
    /// Queries all workbooks in a project.
    /// </summary>
    /// <param name="requests">Client.</param>
    /// <param name="project">Project object.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of workbooks.</returns>
    /// <exception cref="ArgumentNullException">If a required argument is <see langword="null" />.</exception>
    public static Task<List<Workbook>> GetWorkbooksForProjectAsync(this RestApiClient requests, Project project, CancellationToken cancellationToken)
    {
        if (requests == null)
            throw new ArgumentNullException(nameof(requests));

        // A null project throws NullReferenceException here rather than ArgumentNullException.
        return GetWorkbooksForProjectAsync(requests, project.Id, project.Name, cancellationToken);
    }

    /// <summary>
    /// Queries all workbooks in a project.
    /// </summary>
    /// <param name="requests">Client.</param>
    /// <param name="projectItem">Project item from the Morph UI.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of workbooks.</returns>
    /// <exception cref="ArgumentNullException">If a required argument is <see langword="null" />.</exception>
    public static Task<List<Workbook>> GetWorkbooksForProjectAsync(this RestApiClient requests, TableauItemSelectorDriver.ProjectItem projectItem, CancellationToken cancellationToken)
    {
        if (requests == null)
            throw new ArgumentNullException(nameof(requests));

        // A null projectItem throws NullReferenceException here. DisplayName is used as the
        // project name filter, so it must match the server name exactly for the filtered path to
        // find workbooks.
        return GetWorkbooksForProjectAsync(requests, projectItem.Id, projectItem.DisplayName, cancellationToken);
    }

    /// <summary>
    /// Queries all workbooks in a project by project id and project name.
    /// </summary>
    /// <param name="client">Client.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="projectName">Project name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of workbooks.</returns>
    /// <exception cref="ArgumentNullException">If a required argument is <see langword="null" />.</exception>
    private static async Task<List<Workbook>> GetWorkbooksForProjectAsync(this RestApiClient client, string projectId, string projectName, CancellationToken cancellationToken)
    {
        if (client == null)
            throw new ArgumentNullException(nameof(client));
        StringUtil.EnsureNonEmptyStringArgument(projectName, nameof(projectName));

        // The filter narrows by project name only, and names may repeat across projects. The id
        // check below is what actually selects the project.
        if (TryEscapeFilterValue(projectName, out var escapedProjectName))
        {
            // The project id is not used in the query itself. It is applied only to the returned
            // list.
            var workbooks = await client.QueryAllWorkbooksForSiteAsync("projectName:eq:" + escapedProjectName, cancellationToken);
            workbooks = workbooks.Where(w => w.ProjectId == projectId).ToList();
            return workbooks;
        }
        else
        {
            // A null filter lists every workbook on the site. This is used when the project name
            // cannot be placed in a filter.
            var workbooks = await client.QueryAllWorkbooksForSiteAsync(null, cancellationToken);
            workbooks = workbooks.Where(w => w.ProjectId == projectId).ToList();
            return workbooks;
        }
    }


    /// <summary>
    /// Queries datasources in a project by project id and datasource name.
    /// </summary>
    /// <param name="client">Tableau client.</param>
    /// <param name="projectId">Project id.</param>
    /// <param name="datasourceName">Datasource name.</param>
    /// <param name="cancellationToken">Token to use for cancelling the underlying request.</param>
    /// <returns>Datasource or <see langword="null" /> if none found.</returns>
    /// <exception cref="SystemFailureException">If multiple datasources are found by the name.</exception>
    public static async Task<Datasource?> FindDatasourceAsync(this RestApiClient client, string projectId, string datasourceName, CancellationToken cancellationToken)
    {
        StringUtil.EnsureNonEmptyStringArgument(projectId, nameof(projectId));
        StringUtil.EnsureNonEmptyStringArgument(datasourceName, nameof(datasourceName));

        // The server-side name filter is used only from REST API version 2.4 on and only when the
        // name has no reserved characters. Otherwise every datasource is fetched and filtered here
        // by exact name, so both paths yield the same set.
        if (client.ApiVersion >= new Version(2, 4) && TryEscapeFilterValue(datasourceName, out var escapedDatasourceName))
        {
            var datasources = await client.QueryDatasourcesAsync(1, "name:eq:" + escapedDatasourceName, cancellationToken);
            // The name filter spans the whole site, so matches are narrowed to the given project
            // before the uniqueness check. The same name in two other projects is therefore
            // neither an error nor a hit.
            datasources = datasources.Where(d => d.ProjectId == projectId).ToList();
            if (datasources.Count > 1)
                throw new SystemFailureException("Multiple datasources were found by the datasource name '" + datasourceName + StringResolver.Lookup(-1523501272));
            if (datasources.Count == 0)
                return null;
            return datasources[0];
        }
        else
        {
            var datasources = await client.QueryAllDatasourcesAsync(cancellationToken);
            // Exact, case-sensitive match by ordinal string equality. The server filter may
            // compare differently, so the two paths can disagree on case.
            datasources = datasources.Where(x => x.Name == datasourceName).ToList();
            datasources = datasources.Where(d => d.ProjectId == projectId).ToList();
            if (datasources.Count > 1)
                throw new SystemFailureException("Multiple datasources were found by the datasource name '" + datasourceName + StringResolver.Lookup(-1523501272));
            if (datasources.Count == 0)
                return null;
            return datasources[0];
        }
    }

    /// <summary>
    /// Queries flow by name. Returns <see langword="null" /> if no flows are found by the name.
    /// Throws an exception if more than one flow matches the name.
    /// </summary>
    /// <param name="client">Tableau API client.</param>
    /// <param name="flowName">Flow name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Flow or <see langword="null" />.</returns>
    public static async Task<Flow?> FindFlowAsync(this RestApiClient client, string flowName, CancellationToken cancellationToken)
    {
        if (client == null)
            throw new ArgumentNullException(nameof(client));
        StringUtil.EnsureNonEmptyStringArgument(flowName, nameof(flowName));

        if (TryEscapeFilterValue(flowName, out var escapedFlowName))
        {
            // Only page 1 of the filtered result is read. The uniqueness check therefore covers
            // only that page.
            var flows = await client.QueryFlowsForSiteAsync(1, "name:eq:" + escapedFlowName, cancellationToken);
            if (flows.Count == 0)
                return null;
            // Zero matches give null. Two or more throw, and no match is chosen.
            if (flows.Count > 1)
                throw new SystemFailureException("Multiple flows were found by the flow name '" + flowName + "'.");
            return flows[0];
        }
        else
        {
            var flows = await client.QueryAllFlowsForSiteAsync(cancellationToken);
            // The fallback lists all flows on the site and compares names exactly.
            flows = flows.Where(x => x.Name == flowName).ToList();
            if (flows.Count == 0)
                return null;
            if (flows.Count > 1)
                throw new SystemFailureException("Multiple flows were found by the flow name '" + flowName + "'.");
            return flows[0];
        }
    }

    /// <summary>
    /// Maps a server version to the REST API version from <see href="https://help.tableau.com/current/api/rest_api/en-us/REST/rest_api_concepts_versions.htm"/>.
    /// </summary>
    public static Version? MapToRestApiVersion(Version storedTableauVersion)
    {
        if (storedTableauVersion < new Version(2, 1))
            return null;
        // The dictionary is rebuilt on every call. Keys must be unique, or Add throws
        // ArgumentException when the map is initialised.
        var match = new Dictionary<string, string>()
        {
            { StringResolver.Lookup(-1523501951), StringResolver.Lookup(-1523501961) },
            { StringResolver.Lookup(-1523501971), StringResolver.Lookup(-1523501981) },
            { StringResolver.Lookup(-1523501991), StringResolver.Lookup(-1523502001) },
            { StringResolver.Lookup(-1523500454), StringResolver.Lookup(-1523502014) },
            { StringResolver.Lookup(-1523502023), StringResolver.Lookup(-1523502033) },
            { StringResolver.Lookup(-1523502046), StringResolver.Lookup(-1523502056) },
            { StringResolver.Lookup(-1523502065), StringResolver.Lookup(-1523502075) },
            { StringResolver.Lookup(-1523502088), StringResolver.Lookup(-1523502098) },
            { StringResolver.Lookup(-1523457577), StringResolver.Lookup(-1523502107) },
            { StringResolver.Lookup(-1523502122), StringResolver.Lookup(-1523502132) },
            { "2021.2", "3.14" },
            { "2021.1", "3.13" },
            { "2020.4", "3.12" },
            { "2020.3", "3.11" },
            { "2020.2", "3.10" },
            { "2020.1", "3.9" },
            { "2019.3", "3.8" },
            { "2019.2", "3.7" },
            { "2019.1", "3.6" },
            { "10.5", "3.5" }, // 10.5, 10.5.1, 10.5.2, 10.5.3       
            { "10.4", "3.4" }, // 10.4, 10.4.1, 10.4.2, 10.4.3   
            { "10.3", "3.3" }, // 10.3, 10.3.1, 10.3.2, 10.3.3, 10.3.4
            { "10.2", "3.2" }, // 10.2, 10.2.1, 10.2.2, 10.2.3, 10.2.4
            { "10.1", "3.1" }, // 10.1, 10.1.1, 10.1.2, 10.1.3, 10.1.4, 10.1.5                     
            { "10.0", "3.0" }, // 10.0, 10.0.1, 10.0.10, 10.0.11, 10.0.12, 10.0.13, 10.0.2, 10.0.3, 10.0.4, 10.0.5, 10.0.6, 10.0.7, 10.0.8, 10.0.9
            { "9.3", "2.9" }, // 9.3, 9.3.1, 9.3.1.1, 9.3.2, 9.3.2.1, 9.3.2.2, 9.3.3
            { "9.2", "2.8" },  // 9.2, 9.2.1, 9.2.2, 9.2.3, 9.2.4, 9.2.5, 9.2.6               
            { "9.1", "2.7" }, // 9.1, 9.1.1, 9.1.10, 9.1.11, 9.1.12, 9.1.13, 9.1.14, 9.1.15, 9.1.2, 9.1.3, 9.1.4, 9.1.5, 9.1.6, 9.1.7, 9.1.8, 9.1.9
            { "9.0", "2.6" }, // 9.0, 9.0.1, 9.0.10, 9.0.11, 9.0.12, 9.0.14, 9.0.15, 9.0.2, 9.0.3, 9.0.4, 9.0.5, 9.0.6, 9.0.7, 9.0.8, 9.0.9
            { "8.3", "2.5" }, // 8.3, 8.3.1, 8.3.10, 8.3.2, 8.3.3, 8.3.4, 8.3.5, 8.3.6, 8.3.7, 8.3.8, 8.3.9
        };
        // The key is built from Major and Minor only. For example, 2020.4.7 looks up "2020.4" and
        // yields 3.12, and 10.5.2 looks up "10.5" and yields 3.5. Any other pair returns null.
        if (match.TryGetValue(storedTableauVersion.Major.ToString() + "." + storedTableauVersion.Minor.ToString(), out var apiVersionText))
        {
            // Map values that fail to parse as a Version give null, the same as an unknown server
            // version.
            if (Version.TryParse(apiVersionText, out var apiVersion))
            {
                return apiVersion;
            }
        }
        return null;
    }
}
