using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    // The endpoints of the web hook gateway as the server's endpoint management shows and changes them: the
    // endpoint with its counters and authentication, the requests the admin console sends, the answers, and the
    // result of a gateway operation. Read from the console mappers and controllers that use them.

    /// <summary>How a caller of an endpoint proves itself: nothing, a header, or a URL parameter (name and value).</summary>
    [Serializable]
    public abstract class EndpointAuthentication
    {
        public static class Tags
        {
            public const int None = 0;
            public const int ByHeader = 1;
            public const int ByUrlParameter = 2;
        }

        private static readonly EndpointAuthentication _unique_None = new _None();

        private EndpointAuthentication()
        {
        }

        public abstract int Tag { get; }

        public static EndpointAuthentication None => _unique_None;

        public static EndpointAuthentication NewByHeader(string headerName, string headerValue) => new ByHeader(headerName, headerValue);

        public static EndpointAuthentication NewByUrlParameter(string parameterName, string parameterValue) => new ByUrlParameter(parameterName, parameterValue);

        public bool IsNone => this.Tag == Tags.None;

        public bool IsByHeader => this.Tag == Tags.ByHeader;

        public bool IsByUrlParameter => this.Tag == Tags.ByUrlParameter;

        [Serializable]
        internal sealed class _None : EndpointAuthentication
        {
            public override int Tag => Tags.None;
        }

        [Serializable]
        public sealed class ByHeader : EndpointAuthentication
        {
            internal readonly string headerName;
            internal readonly string headerValue;

            internal ByHeader(string headerName, string headerValue)
            {
                this.headerName = headerName;
                this.headerValue = headerValue;
            }

            public override int Tag => Tags.ByHeader;

            public string HeaderName => this.headerName;

            public string HeaderValue => this.headerValue;
        }

        [Serializable]
        public sealed class ByUrlParameter : EndpointAuthentication
        {
            internal readonly string parameterName;
            internal readonly string parameterValue;

            internal ByUrlParameter(string parameterName, string parameterValue)
            {
                this.parameterName = parameterName;
                this.parameterValue = parameterValue;
            }

            public override int Tag => Tags.ByUrlParameter;

            public string ParameterName => this.parameterName;

            public string ParameterValue => this.parameterValue;
        }
    }

    /// <summary>What an endpoint is for: a regular one (it may start a bound task) or the source of a trigger.</summary>
    [Serializable]
    public sealed class WebHookEndpointType : IEquatable<WebHookEndpointType>
    {
        public static class Tags
        {
            public const int RegularWebhook = 0;
            public const int TriggerWebhook = 1;
        }

        private WebHookEndpointType(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebHookEndpointType RegularWebhook { get; } = new WebHookEndpointType(Tags.RegularWebhook);

        public static WebHookEndpointType TriggerWebhook { get; } = new WebHookEndpointType(Tags.TriggerWebhook);

        public bool IsRegularWebhook => this.Tag == Tags.RegularWebhook;

        public bool IsTriggerWebhook => this.Tag == Tags.TriggerWebhook;

        public bool Equals(WebHookEndpointType other) => other is not null && other.Tag == this.Tag;

        public override bool Equals(object obj) => this.Equals(obj as WebHookEndpointType);

        public override int GetHashCode() => this.Tag;

        public override string ToString() => this.IsTriggerWebhook ? "TriggerWebhook" : "RegularWebhook";
    }

    /// <summary>The counters of an endpoint: messages queued and in progress, quota used, last push and pull.</summary>
    [Serializable]
    public sealed class WebHookEndpointMetrics
    {
        public WebHookEndpointMetrics(int queue, int inProgressCount, int quotaUsage, FSharpOption<DateTime> lastPushed, FSharpOption<DateTime> lastPulled)
        {
            this.Queue = queue;
            this.InProgressCount = inProgressCount;
            this.QuotaUsage = quotaUsage;
            this.LastPushed = lastPushed;
            this.LastPulled = lastPulled;
        }

        public int Queue { get; }

        public int InProgressCount { get; }

        public int QuotaUsage { get; }

        public FSharpOption<DateTime> LastPushed { get; }

        public FSharpOption<DateTime> LastPulled { get; }
    }

    /// <summary>An endpoint of the gateway (its secret only masked).</summary>
    [Serializable]
    public sealed class WebHookEndpoint
    {
        public WebHookEndpoint(string id, string name, string url, string tenantId, string maskedSecret, DateTime secretUpdatedOn,
            WebHookEndpointMetrics metrics, EndpointAuthentication authentication, WebHookEndpointType webHookType, OnPushReceivedAction onPushReceivedAction)
        {
            this.Id = id;
            this.Name = name;
            this.Url = url;
            this.TenantId = tenantId;
            this.MaskedSecret = maskedSecret;
            this.SecretUpdatedOn = secretUpdatedOn;
            this.Metrics = metrics;
            this.Authentication = authentication ?? EndpointAuthentication.None;
            this.WebHookType = webHookType ?? WebHookEndpointType.RegularWebhook;
            this.OnPushReceivedAction = onPushReceivedAction ?? OnPushReceivedAction.Nothing;
        }

        public string Id { get; }

        public string Name { get; }

        public string Url { get; }

        public string TenantId { get; }

        public string MaskedSecret { get; }

        public DateTime SecretUpdatedOn { get; }

        public WebHookEndpointMetrics Metrics { get; }

        public EndpointAuthentication Authentication { get; }

        public WebHookEndpointType WebHookType { get; }

        public OnPushReceivedAction OnPushReceivedAction { get; }
    }

    /// <summary>The message quota of the tenant: its daily maximum, what was processed in the last day, and the share used.</summary>
    [Serializable]
    public sealed class TenantQuota
    {
        public TenantQuota(FSharpOption<int> maxProcessedPerLast24h, int processedPerLast24h, FSharpOption<int> usagePercent)
        {
            this.MaxProcessedPerLast24h = maxProcessedPerLast24h;
            this.ProcessedPerLast24h = processedPerLast24h;
            this.UsagePercent = usagePercent;
        }

        public FSharpOption<int> MaxProcessedPerLast24h { get; }

        public int ProcessedPerLast24h { get; }

        public FSharpOption<int> UsagePercent { get; }
    }

    /// <summary>The endpoints of the tenant and its quota.</summary>
    [Serializable]
    public sealed class ListEndpointsResponse
    {
        public ListEndpointsResponse(WebHookEndpoint[] values, TenantQuota tenantQuota)
        {
            this.Values = values ?? Array.Empty<WebHookEndpoint>();
            this.TenantQuota = tenantQuota;
        }

        public WebHookEndpoint[] Values { get; }

        public TenantQuota TenantQuota { get; }
    }

    /// <summary>A new endpoint and its secret in plain text (shown this once).</summary>
    [Serializable]
    public sealed class CreateEndpointResponse
    {
        public CreateEndpointResponse(WebHookEndpoint endpoint, string secret)
        {
            this.Endpoint = endpoint;
            this.Secret = secret;
        }

        public WebHookEndpoint Endpoint { get; }

        public string Secret { get; }
    }

    /// <summary>An endpoint with its new secret in plain text (shown this once).</summary>
    [Serializable]
    public sealed class ChangeEndpointSecretResponse
    {
        public ChangeEndpointSecretResponse(WebHookEndpoint endpoint, string secret)
        {
            this.Endpoint = endpoint;
            this.Secret = secret;
        }

        public WebHookEndpoint Endpoint { get; }

        public string Secret { get; }
    }

    /// <summary>A field the gateway refused and why.</summary>
    [Serializable]
    public sealed class ValidationError
    {
        internal readonly string field;
        internal readonly string[] errors;

        public ValidationError(string field, string[] errors)
        {
            this.field = field;
            this.errors = errors ?? Array.Empty<string>();
        }

        public string Field => this.field;

        public string[] Errors => this.errors;
    }

    /// <summary>What a gateway operation gave: its result, a failure, or the fields the gateway refused.</summary>
    [Serializable]
    public abstract class GatewayOperationResult<TPayload>
    {
        public static class Tags
        {
            public const int Ok = 0;
            public const int GenericError = 1;
            public const int ValidationError = 2;
        }

        private GatewayOperationResult()
        {
        }

        public abstract int Tag { get; }

        public static GatewayOperationResult<TPayload> NewOk(TPayload result) => new Ok(result);

        public static GatewayOperationResult<TPayload> NewGenericError(Exception ex) => new GenericError(ex);

        public static GatewayOperationResult<TPayload> NewValidationError(global::Morph.Server.FSLogic.Models.WebHookGateway.ValidationError[] errors) => new ValidationError(errors);

        public bool IsOk => this.Tag == Tags.Ok;

        public bool IsGenericError => this.Tag == Tags.GenericError;

        public bool IsValidationError => this.Tag == Tags.ValidationError;

        [Serializable]
        public sealed class Ok : GatewayOperationResult<TPayload>
        {
            internal readonly TPayload result;

            internal Ok(TPayload result)
            {
                this.result = result;
            }

            public override int Tag => Tags.Ok;

            public TPayload Result => this.result;
        }

        [Serializable]
        public sealed class GenericError : GatewayOperationResult<TPayload>
        {
            internal readonly Exception ex;

            internal GenericError(Exception ex)
            {
                this.ex = ex;
            }

            public override int Tag => Tags.GenericError;

            public Exception Ex => this.ex;
        }

        [Serializable]
        public sealed class ValidationError : GatewayOperationResult<TPayload>
        {
            internal readonly global::Morph.Server.FSLogic.Models.WebHookGateway.ValidationError[] errors;

            internal ValidationError(global::Morph.Server.FSLogic.Models.WebHookGateway.ValidationError[] errors)
            {
                this.errors = errors ?? Array.Empty<global::Morph.Server.FSLogic.Models.WebHookGateway.ValidationError>();
            }

            public override int Tag => Tags.ValidationError;

            public global::Morph.Server.FSLogic.Models.WebHookGateway.ValidationError[] Errors => this.errors;
        }
    }

    /// <summary>Create an endpoint under a name.</summary>
    [Serializable]
    public sealed class CreateEndpointRequest
    {
        public CreateEndpointRequest(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Rename an endpoint.</summary>
    [Serializable]
    public sealed class RenameEndpointRequest
    {
        public RenameEndpointRequest(string endpointId, string name)
        {
            this.EndpointId = endpointId;
            this.Name = name;
        }

        public string EndpointId { get; }

        public string Name { get; }
    }

    /// <summary>Change how callers of an endpoint authenticate.</summary>
    [Serializable]
    public sealed class ChangeAuthenticationRequest
    {
        public ChangeAuthenticationRequest(string endpointId, EndpointAuthentication authentication)
        {
            this.EndpointId = endpointId;
            this.Authentication = authentication;
        }

        public string EndpointId { get; }

        public EndpointAuthentication Authentication { get; }
    }

    /// <summary>Change what a push to an endpoint does (nothing, start the bound task, bound task disabled).</summary>
    [Serializable]
    public sealed class ChangeEndpointTaskBoundRequest
    {
        public ChangeEndpointTaskBoundRequest(string endpointId, OnPushReceivedAction onPushReceivedAction)
        {
            this.EndpointId = endpointId;
            this.OnPushReceivedAction = onPushReceivedAction;
        }

        public string EndpointId { get; }

        public OnPushReceivedAction OnPushReceivedAction { get; }
    }

    /// <summary>Delete an endpoint.</summary>
    [Serializable]
    public sealed class DeleteEndpointRequest
    {
        public DeleteEndpointRequest(string endpointId)
        {
            this.EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }

    /// <summary>Clear the message queue of an endpoint (the endpoint secret proves the right to).</summary>
    [Serializable]
    public sealed class ClearEndpointRequest
    {
        public ClearEndpointRequest(string endpointId, string secret)
        {
            this.EndpointId = endpointId;
            this.Secret = secret;
        }

        public string EndpointId { get; }

        public string Secret { get; }
    }

    /// <summary>Give an endpoint a new secret.</summary>
    [Serializable]
    public sealed class ChangeEndpointSecretRequest
    {
        public ChangeEndpointSecretRequest(string endpointId)
        {
            this.EndpointId = endpointId;
        }

        public string EndpointId { get; }
    }
}
