/*
 * Turns error responses from the server into typed exceptions, and adds a few small client-side
 * helpers. The main path is BuildCustomExceptionFromErrorResponse. It reads the raw JSON body with
 * case-insensitive keys and uses the outer error code to pick a family of errors. Within that
 * family, the inner error code picks the exact exception type. Any code pair it does not recognise
 * falls back to MorphClientGeneralException, built from the base-deserialized ErrorResponse. The
 * helpers sort auth providers by their IdP type text, turn search filters into '~'-joined
 * key-value strings, and hold a cursor-paged page of issues.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Net.Http.Headers;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.ApiServer;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Computations;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Exceptions;
using Morph.DataDrivers.ExtendedMorphSdk.Mappers;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.RepositoryProviders;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Dto.Errors;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.ExtendedMorphSdk;

public static class ExtendedMorphServerApiClientHelpers
{
    /// <summary>
    /// True only for the exact, case-sensitive text "ForwardedIdentity".
    /// </summary>
    public static bool IsAdSeamlessIdP(this AuthProviderDto providerDto) => providerDto.IdPType == "ForwardedIdentity";
    /// <summary>
    /// Matches six IdP type names. "ForwardedIdentity" is one of them, so every provider that
    /// passes IsAdSeamlessIdP also passes this check.
    /// </summary>
    public static bool IsExternalInteractive(this AuthProviderDto providerDto) => providerDto.IdPType is "ForwardedIdentity" or "Local" or "Email" or "Google" or "MicrosoftAAD" or "OktaOpenId";
}

public sealed partial class ExtendedMorphServerApiClient : MorphServerApiClient, 
    IExtendedMorphServerApiClient
{
    public enum OnConflict
    {
        Fail,
        Skip,
        Overwrite,
        // The item is kept under the first name its folder has free (the server's OnCollision.ChangeName)
        ChangeName
    }
    
    public partial class SearchOptions
    {
        /// <summary>
        /// Each filter is a sequence of pairs whose Item1/Item2 become the key and value, joined
        /// with '~' by StringUtil.FromKeyValuePairs. A null or empty filter gives null rather than
        /// an empty string. SearchText is returned unchanged.
        /// </summary>
        public (string? SearchText, string? ShouldInclude, string? ShouldEqual) Build()
        {
            string? shouldInclude = null;
            if (ShouldInclude != null && ArrayHelpers.HasItems(ShouldInclude))
                shouldInclude = StringUtil.FromKeyValuePairs(ShouldInclude.Select(a => new KeyValuePair<string, string>(a.Item1, a.Item2)), '~');

            string? shouldEqual = null;
            if (ShouldEqual != null && ArrayHelpers.HasItems(ShouldEqual))
                shouldEqual = StringUtil.FromKeyValuePairs(ShouldEqual.Select(a => new KeyValuePair<string, string>(a.Item1, a.Item2)), '~');

            return (SearchText, shouldInclude, shouldEqual);
        }
    }
}

/// <summary>
/// Differs from the base client only in the serializer it passes down and in the error mapping
/// below.
/// </summary>
public sealed class ExtendedMorphServerRestClient(
    HttpClient httpClient, 
    Uri baseAddress,
    ILegacyApiSessionRefresher sessionRefresher, 
    HttpSecurityState httpSecurityState) 
    : MorphServerRestClient(httpClient, baseAddress,  new ExtendedTelvoTraContractJsonSerializer(), sessionRefresher, httpSecurityState)
{
    /// <summary>
    /// Expects the body to be a JSON object with an "error" object that holds a "code" member. The
    /// indexers below throw if either one is absent.
    /// </summary>
    protected override Exception BuildCustomExceptionFromErrorResponse(string rawContent, ErrorResponse errorResponse)
    {
        var parsed = Newtonsoft.Json.Linq.JObject.Parse(rawContent);
        // The top-level properties are copied into a dictionary with case-insensitive keys, so
        // "error" also matches "Error".
        var responseLowerCased = new Dictionary<string, Newtonsoft.Json.Linq.JToken>(parsed, StringComparer.CurrentCultureIgnoreCase);
        // The error object gets the same case-insensitive treatment, so "code" and "data" are
        // found whatever their casing.
        var errorLowerCased = new Dictionary<string, Newtonsoft.Json.Linq.JToken>(responseLowerCased["error"]!.ToObject<Newtonsoft.Json.Linq.JObject>()!, StringComparer.CurrentCultureIgnoreCase);

        // A typed copy of the same error object, read for its message and innererror fields.
        var error = responseLowerCased["error"]!.ToObject<Morph.Server.Sdk.Dto.Errors.Error>();

        // The outer code names the family, often as a full exception type name. The inner code
        // then chooses the exact exception within it.
        switch (errorLowerCased["code"]!.Value<string>())
        {
            case "System.Data.ConstraintException":
            {
                switch (error?.innererror?.code) 
                {
                    case "DuplicateItem":
                        return new ConstraintException(error.message);
                    case "DuplicateName":
                        return new ArgumentException(error.message);
                    case "NotFound":
                        return new MorphApiNotFoundException(error.message);
                    default:
                        // An unknown inner code, or no innererror at all, ends here with the base
                        // response's code and message.
                        return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
                }
            }
            case "Morph.CSContracts.MutableStateProvider.KeyAlreadyExistsException":
            {
                // Only the inner code equal to Error.AlreadyExists becomes
                // KeyAlreadyExistsException.
                if (error?.innererror?.code == Morph.Server.Sdk.Dto.Errors.Error.AlreadyExists)
                    return new KeyAlreadyExistsException();
                return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
            }
            
            case "Morph.DataDrivers.RepositoryProviders.RepositoryProviderException":
            {
                // Any inner code gives a repository exception, with unknown codes mapped to the
                // base RepositoryProviderException. Only a missing innererror falls through to the
                // general exception.
                if (error?.innererror is not null)
                {
                    switch (error.innererror.code)
                    {
                        case "WrongWritePassword": return new WrongWritePasswordException(error.message);
                        case "AttemptWriteReadOnly": return new AttemptWriteReadOnlyException(error.message);
                        case "AlreadyExists" : return new AlreadyExistsException(error.message);
                        case "RecordNotFound": return new RecordNotFoundException(error.message);
                        case "ResyncRequired": return new ResyncRequiredException(error.message);
                        default: return new RepositoryProviderException(error.message);
                    }
                }
                return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
            }
            
            case "Morph.DataDrivers.ExtendedMorphSdk.Exceptions.UnlicensedFeatureException":
                return new UnlicensedFeatureException(errorResponse.error.code, errorResponse.error.message);

            case "Morph.DataDrivers.ExtendedMorphSdk.Exceptions.DynamicLicenseRequestException":
            {
                if (error?.innererror is not null)
                {
                    if (error.innererror.code == "DynamicLicenses.TokenObtain")
                    {
                        // For this inner code, the error's "data" member is read as a DTO so the
                        // contact email can be carried on the exception.
                        var endpointError =
                            errorLowerCased["data"]
                                .ToObject<DynamicLicensesTokenObtainInnerErrorDto>();
                        return new DynamicLicenseTokenObtainException(error.message, endpointError!.ContactEmail);
                    }
                    // Any other inner code in this family becomes the general dynamic-license
                    // exception.
                    return new DynamicLicenseGeneralException(error.message);
                }
                return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
            }

            // Two outer codes share one mapping. Each result below accepts two spellings of the
            // inner code, for example "AccessDenied" and "AuthFailedError" both give
            // DeviceAuthFailedException.
            case "Morph.DataDrivers.ExtendedMorphSdk.Exceptions.DeviceAuthenticationException":
            case "DeviceAuthError":
            {
                switch (error?.innererror?.code) {
                    case "AuthorizationPending":
                    case "AuthPendingError":
                        return new DeviceAuthPendingException(error.message);
                    case "ExpiredToken":
                    case "AuthExpiredError":
                        return new DeviceAuthExpiredException(error.message);
                    case "AccessDenied":
                    case "AuthFailedError":
                        return new DeviceAuthFailedException(error.message);
                    default:
                        return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
                }
            }

            default:
                return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
        }
    }
    
    /// <summary>
    /// Delegates to the base unchanged.
    /// </summary>
    protected override ErrorResponse DeserializeErrorResponse(string rawContent) => base.DeserializeErrorResponse(rawContent);
}

/// <summary>
/// Issues starts as an empty list. Both cursors are null until assigned.
/// </summary>
public class IssueListResult
{
    private List<Issue> _issues = new List<Issue>();
    private string? _nextCursor;
    private string? _previousCursor;

    public List<Issue> Issues
    {
        get { return _issues; }
        set { _issues = value; }
    }
    
    public string? NextCursor 
    {
        get { return _nextCursor; }
        set { _nextCursor = value; }
    }
    
    public string? PreviousCursor 
    {
        get { return _previousCursor; }
        set { _previousCursor = value; }
    }
}
