using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi.Client
{
    /// <summary>
    /// HTTP client for interactions with Power BI API
    /// </summary>
    public sealed class PowerBiDataflowClient : PowerBiBaseClient, IPowerBiDataflowClient
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpClient">HTTP client</param>
        /// <param name="tokenProvider">Access token provider</param>
        public PowerBiDataflowClient(HttpClient httpClient,
            AccessTokenProvider tokenProvider) :
                base(httpClient, tokenProvider)
        {
        }

        /// <summary>
        /// Returns list of dataflows from requested Power BI workspace
        /// </summary>
        /// <param name="workSpaceId">PBI workspace ID</param>
        /// <param name="top">Maximum number of dataflows to return in single response (Power BI REST API "$top" request parameter)</param>
        /// <param name="skip">Number of dataflows to skip from the beginning of response data (Power BI REST API "$skip" request parameter)</param>
        /// <returns>Instance of <see cref="DataflowsListResponseDto"/> holding result of "Dataflows list" request</returns>
        public async Task<ApiResult<DataflowsListResponseDto>> GetDataflowsListAsync(Guid workSpaceId,
            FSharpOption<int> top, FSharpOption<int> skip, CancellationToken cancellationToken)
        {
            // Both URLs format the workspace ID with the same format constant, so list and refresh
            // requests address a workspace in the same way.
            string relativeUrl = $"/groups/{workSpaceId.ToString(PowerBiUrlConstants.IdUrlUrlDataType)}/dataflows";

            // Starts empty, so with both options None the request carries no query string
            // parameters beyond what the base client adds.
            var queryParams = new Dictionary<string, string>();
            // Each paging parameter is added only when its option holds a value; a None leaves it
            // out of the query entirely, so the service applies its own default rather than
            // receiving an empty or zero value.
            skip.MatchSome(v => queryParams[PowerBiCommonConstants.QueryParameterNameSkip] = v.ToString());
            top.MatchSome(v => queryParams[PowerBiCommonConstants.QueryParameterNameTop] = v.ToString());

            var response = await GetAsyncApiResult<DataflowsListResponseDto>(relativeUrl, cancellationToken, queryParams);

            return response;
        }

        /// <summary>
        /// Starts requested Power BI dataflow refresh
        /// </summary>
        /// <param name="workSpaceId">PBI workspace ID</param>
        /// <param name="dataflowId">PBI dataflow ID</param>
        /// <param name="requestDto">Instance of <see cref="RefreshDataflowRequestDto"/> representing request to start dataflow refresh</param>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<ApiResult<NoContentResult>> RefreshDataflowAsync(Guid workSpaceId, Guid dataflowId, RefreshDataflowRequestDto requestDto, CancellationToken cancellationToken)
        {
            // The request body is checked before any URL is built or request sent, so a missing
            // body fails fast instead of posting an empty refresh request.
            if (requestDto == null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            string url = $"/groups/{workSpaceId.ToString(PowerBiUrlConstants.IdUrlUrlDataType)}/dataflows/{dataflowId.ToString(PowerBiUrlConstants.IdUrlUrlDataType)}/refreshes";
            // The refresh is a POST whose result carries no content; success or failure is
            // reported through the returned ApiResult rather than a response body.
            var responseDto = await SendAsyncApiResult<NoContentResult, RefreshDataflowRequestDto>(HttpMethod.Post, url, requestDto,
                    cancellationToken);

            return responseDto;
        }
    }
}
