/*
 * Splits an incoming HTTP request into stored input records and into parameters bound for the
 * endpoint's handler. Decompose uses the endpoint's precompiled tokens to map header and query
 * keys to parameter names and checks the required ones. It then merges route, header, query,
 * metadata and fixed custom values into one collection. BuildPlainRequestDataRecord records the
 * same three inputs without binding anything. Both methods share GroupMetadata for the IP, URL,
 * HTTP method and caller identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Providers;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public class IncomingHttpRequestDecomposer : IIncomingHttpRequestDecomposer
{
    /// <summary>
    /// Lets BuildPlainRequestDataRecord reuse GroupMetadata when there are no endpoint tokens to
    /// apply.
    /// </summary>
    private PreCompiledHttpParseTokens _emptyPreCompiledHttpParseTokens = PreCompiledHttpParseTokens.Empty();

    /// <summary>
    /// Lookups here ignore case, and a key is suppressed only when its flag is true; in Decompose,
    /// Cookie headers are neither stored nor bound.
    /// </summary>
    private IReadOnlyDictionary<string, bool> _excludedHeaders =
        new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "Cookie", true }
        }.AsReadOnly();

    /// <summary>
    /// Empty, so in Decompose every query key passes through.
    /// </summary>
    private IReadOnlyDictionary<string, bool> _excludedQueryParameters =
        new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase).AsReadOnly();

    public DecomposedHttpRequest Decompose(InitiatorContext initiatorContext,
        ApiServerRoutedEndpoint apiServerRoutedEndpoint, IAdaptedHttpRequest httpRequest)
    {
        if (apiServerRoutedEndpoint is null)
        {
            throw new ArgumentNullException(nameof(apiServerRoutedEndpoint));
        }

        if (httpRequest is null)
        {
            throw new ArgumentNullException(nameof(httpRequest));
        }

        PreCompiledHttpParseTokens pct = apiServerRoutedEndpoint.ApiHttpMethodHandler.PreCompiledHttpParseTokens;
        var headers = GroupInputData(httpRequest.Headers.GetDictionary(),
            pct.HeaderParametersMap, pct.RequiredHeaders, this._excludedHeaders,
            DataSource.Header);
        var query = GroupInputData(httpRequest.Query.GetDictionary(),
            pct.QueryParametersMap, pct.RequiredQueryParams, this._excludedQueryParameters,
            DataSource.Query);
        var metadata = GroupMetadata(initiatorContext, httpRequest, httpRequest.RemoteIpAddress, pct);

        // check required
        if (headers.missedRequiredParameters.Count > 0)
        {
            // Headers are checked first, so when both headers and query keys are missing only the
            // headers are reported, as in "Missed headers: X-Id".
            return DecomposedHttpRequest.NewMissedData("Missed headers: " +
                                                       string.Join(", ",
                                                           headers.missedRequiredParameters));
        }

        if (query.missedRequiredParameters.Count > 0)
        {
            return DecomposedHttpRequest.NewMissedData(
                "Missed url parameters: " + string.Join(", ", query.missedRequiredParameters));
        }

        var mergedCustomParameters = new ApiHandlerBoundParametersCollection();

        // Parameters are added in this order: route matches, headers, query, request metadata,
        // then the endpoint's fixed custom values.
        mergedCustomParameters.AddMany(apiServerRoutedEndpoint.MatchedParameters.ParametersMatch);
        mergedCustomParameters.AddMany(headers.namedParameters);
        mergedCustomParameters.AddMany(query.namedParameters);

        mergedCustomParameters.AddMany(metadata.namedParameters);
        mergedCustomParameters.AddMany(pct.CustomValues);

        // These three record names are the keys under which the raw inputs are stored;
        // BuildPlainRequestDataRecord uses the same names.
        var dataByInputs = new[]
        {
            new RunSessionInputDataRecord("httpRequest", metadata.data), // ip, url 
            new RunSessionInputDataRecord("httpRequest.headers", headers.data),
            new RunSessionInputDataRecord("httpRequest.urlParameters", query.data)
        };

        return DecomposedHttpRequest.NewSuccessful(
            dataByInputs,
            mergedCustomParameters, pct.RequestBodyParameterName
        );
    }

    public RunSessionInputDataRecordsSet BuildPlainRequestDataRecord(
        InitiatorContext initiatorContext,
        IAdaptedHttpRequest httpRequest)
    {
        // Only the data half of the result is used; the bound parameters are discarded.
        var metadata = GroupMetadata(initiatorContext, httpRequest, httpRequest.RemoteIpAddress,
            this._emptyPreCompiledHttpParseTokens);

        var request =
            new RunSessionInputDataRecord("httpRequest", (metadata.data)); // ip, url 
        // Every header and query pair is recorded as given, and StringValues.ToString joins
        // multiple values with commas, so the values a and b become "a,b".
        var headers = new RunSessionInputDataRecord("httpRequest.headers", httpRequest.Headers.GetDictionary()
            .Select(x => new RunSessionInputValueItem(x.Key, OptionExt.SomeIfNotNull(x.Value.ToString()))).ToArray());
        var query = new RunSessionInputDataRecord("httpRequest.urlParameters", httpRequest.Query.GetDictionary().Select(
            x => new RunSessionInputValueItem(x.Key, OptionExt.SomeIfNotNull(x.Value.ToString()))).ToArray());

        return new RunSessionInputDataRecordsSet(new[] { request, headers, query });
    }

    /// <summary>
    /// Always records the value under inputDataKeyName, but adds a bound parameter only when the
    /// endpoint named one; the bound value keeps an empty string, while the stored item goes
    /// through SomeIfNotNullOrEmptyString.
    /// </summary>
    private void AddMetadataItem(string inputDataKeyName,
        FSharpOption<string> moduleParameterName, string value,
        List<RunSessionInputValueItem> requestMetadata, List<ApiHandlerBoundParameter> parameters,
        ParameterBindingSource parameterBindingSource)
    {
        if (inputDataKeyName == null)
        {
            throw new ArgumentNullException(nameof(inputDataKeyName));
        }

        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        if (moduleParameterName.IsSome())
        {
            parameters.Add(new ApiHandlerBoundParameter(moduleParameterName.Value, value, parameterBindingSource));
        }

        requestMetadata.Add(new RunSessionInputValueItem(inputDataKeyName, OptionExt.SomeIfNotNullOrEmptyString(value)));
    }

    private (RunSessionInputValueItem[] data, List<ApiHandlerBoundParameter> namedParameters) GroupMetadata(
        InitiatorContext initiatorContext,
        IAdaptedHttpRequest httpRequest,
        System.Net.IPAddress remoteIpAddress,
        PreCompiledHttpParseTokens precompiledTokens)
    {
        var requestMetadata = new List<RunSessionInputValueItem>();
        var parameters = new List<ApiHandlerBoundParameter>();

        this.AddMetadataItem("requestIp", precompiledTokens.RequestIpParameterName,
            remoteIpAddress.ToString(), requestMetadata, parameters,
            ParameterBindingSource.RequestIp);
        // A null path is stored as an empty string, so the null check in AddMetadataItem does not
        // throw.
        this.AddMetadataItem("requestUrl", precompiledTokens.RequestUrlParameterName, httpRequest.PathValue ?? "",
            requestMetadata, parameters, ParameterBindingSource.RequestUrl);
        this.AddMetadataItem("requestHttpMethod", precompiledTokens.RequestHttpMethodParameterName, httpRequest.Method,
            requestMetadata, parameters, ParameterBindingSource.RequestHttpMethod);

        // Anonymous callers get an empty identity; for other callers the serialized initiator
        // detail is used.
        string identity = initiatorContext.InitiatorAuthentication.IsAnonymous
            ? ""
            : InitiatorSectionSerializer.Serialize(initiatorContext).InitiatorDetail;
        this.AddMetadataItem("requestIdentity", precompiledTokens.CredentialIdentityParameterName, identity,
            requestMetadata, parameters, ParameterBindingSource.CredentialIdentity);


        // Unlike the other items, the body parameter is bound but is never added to the metadata
        // records.
        if (precompiledTokens.RequestBodyParameterName.IsSome())
        {
            // filled after
            parameters.Add(new ApiHandlerBoundParameter(precompiledTokens.RequestBodyParameterName.Value,
                string.Empty, ParameterBindingSource.RequestBody));
        }

        return (requestMetadata.ToArray(), parameters);
    }

    private enum DataSource
    {
        Header,
        Query
    }

    /// <summary>
    /// Walks every input pair once: suppressed keys are skipped entirely, mapped keys become bound
    /// parameters and are struck off the missing set, and every key that is not suppressed is
    /// stored. Example: required [X-Id], map {X-Id→id}, headers X-Id: 5 and Cookie: c with Cookie
    /// suppressed. The result is data [X-Id=5], a bound id=5 from header X-Id, and no missing
    /// names.
    /// </summary>
    private static
        (RunSessionInputValueItem[] data, HashSet<string> missedRequiredParameters, List<ApiHandlerBoundParameter>
        namedParameters)
        GroupInputData(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> inputData,
            Dictionary<string, string> parametersMap,
            string[] requiredInputParameters,
            IReadOnlyDictionary<string, bool> suppressedInputParameters,
            DataSource dataSource)
    {
        if (parametersMap is null)
        {
            throw new ArgumentNullException(nameof(parametersMap));
        }

        if (requiredInputParameters is null)
        {
            throw new ArgumentNullException(nameof(requiredInputParameters));
        }

        if (suppressedInputParameters is null)
        {
            throw new ArgumentNullException(nameof(suppressedInputParameters));
        }

        // Removal ignores case, but a required name counts as supplied only when its key is also
        // found in parametersMap.
        var missedRequiredParameters = new HashSet<string>(requiredInputParameters,
            StringComparer.InvariantCultureIgnoreCase);
        var namedParameters = new List<ApiHandlerBoundParameter>();
        // data to save into db
        var data = new List<RunSessionInputValueItem>();

        foreach (var item in inputData)
        {
            if (suppressedInputParameters.TryGetValue(item.Key, out var suppressedFlag) && suppressedFlag)
            {
                continue;
            }

            if (parametersMap.TryGetValue(item.Key, out string parameterName))
            {
                missedRequiredParameters.Remove(item.Key);
                // request parameters to replace
                namedParameters.Add(new ApiHandlerBoundParameter(parameterName, item.Value.ToString(),
                    BuildBindingSource(dataSource, item.Key)));
            }

            //  all parameters to save
            data.Add(new RunSessionInputValueItem(item.Key, OptionExt.SomeIfNotNull(item.Value.ToString())));
        }

        return (data.ToArray(), missedRequiredParameters, namedParameters);
    }

    /// <summary>
    /// The binding source keeps the request's own spelling of the key.
    /// </summary>
    private static ParameterBindingSource BuildBindingSource(DataSource dataSource, string name)
    {
        return dataSource switch
        {
            DataSource.Header => ParameterBindingSource.NewRequestHeader(name),
            DataSource.Query => ParameterBindingSource.NewUrlQueryParameter(name),
            _ => throw new NotSupportedException()
        };
    }
}
