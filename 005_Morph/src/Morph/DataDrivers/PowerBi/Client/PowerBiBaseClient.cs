using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.RestApi;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>
/// Exception specific to Power BI client.
/// </summary>
public class PowerBiException : Exception
{
    /// <summary>
    /// Always carries an inner exception, so the underlying cause stays attached.
    /// </summary>
    public PowerBiException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// The client to access Group specific API functions.
/// </summary>
public sealed class PowerBiGroupClient : PowerBiBaseClient, IPowerBiGroupClient
{
    /// <summary>
    /// Sets the client specific parameters - base url and the bearer token
    /// construction function
    /// </summary>
    /// <param name="httpClient">HTTP client used for the requests</param>
    /// <param name="tokenProvider">Provider of the bearer token</param>
    public PowerBiGroupClient(HttpClient httpClient, PowerBiBaseClient.AccessTokenProvider tokenProvider) :
        base(httpClient: httpClient, tokenProvider: tokenProvider)
    {
    }

    /// <summary>
    /// Gets the list of groups
    /// </summary>
    /// <param name="top">Optional number of groups to return</param>
    /// <param name="skip">Optional number of groups to skip</param>
    /// <param name="cancellationToken"></param>
    /// <returns>The API result with the groups list</returns>
    public async Task<ApiResult<GroupsListResponseDto>> GetGroupsListAsync (FSharpOption<int> top, FSharpOption<int> skip, CancellationToken cancellationToken)
    {
        // The relative path comes from the string lookup table rather than a literal.
        var relativeUrl = StringResolver.Lookup(-1523424797);

        var query = new Dictionary<string, string>();
        // Each key is added only when its option holds a value, so an absent skip or top sends no
        // parameter and the service default applies. Skip is added before top.
        OptionExt.MatchSome(skip, x => query[StringResolver.Lookup(-1523424370)] = x.ToString());
        OptionExt.MatchSome(top, x => query[StringResolver.Lookup(-1523363860)] = x.ToString());

        // The final null argument fills the last parameter of the base helper. The result is
        // returned as the API result wrapper rather than thrown.
        var result = await GetAsyncApiResult<GroupsListResponseDto>(relativeUrl, cancellationToken, query, null);

        return result;
    }
}
