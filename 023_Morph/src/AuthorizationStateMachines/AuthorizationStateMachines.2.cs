/*
 * Callable objects that plug into F#-style pipelines over the configuration database scope and
 * webhook message models. The endpoint binding classes take tenant and endpoint identifiers in
 * their constructors, then run a read, delete or upsert when `Invoke` receives a scope. The
 * message operations filter, collect, map and decrypt responses, acknowledgments and envelopes.
 * The connection configuration operations match key-pair containers to change or removal requests
 * by public key hash. Shared instances are exposed through static readonly fields where a class
 * has no constructor state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;

namespace AuthorizationStateMachines;

/// <summary>
/// Binding queries capture their identifiers at construction, so one instance can be invoked
/// against different scopes.
/// </summary>
internal static class EndpointBindingQueries
{
    internal sealed class TenantEndpointBindingsQuery(string tenantId)
    {
        internal IDictionary<string, WebHookEndpointBindingEntity> Invoke(IConfigurationsDbScope scope)
        {
            // Loads every binding for the captured tenant and returns a dictionary keyed by each
            // binding's `fna`.
            WebHookEndpointBindingEntity[] bindings = scope.WebhookEndpointBindingsRepository.GetAllByTenant(tenantId);
            return ExtraTopLevelOperators.CreateDictionary(bindings.Select(EndpointKeySelector.KeySelector.Invoke));
        }
    }

    internal sealed class EndpointKeySelector
    {
        /// <summary>
        /// Stateless, so the single shared instance is reused as the key selector.
        /// </summary>
        internal static readonly EndpointKeySelector KeySelector = new();

        internal Tuple<string, WebHookEndpointBindingEntity> Invoke(WebHookEndpointBindingEntity x)
            => Tuple.Create(x.fna, x);
    }

    internal sealed class EndpointBindingQuery(string tenantId, string endpointId)
    {
        /// <summary>
        /// The repository's F# option is returned as-is: Some when a binding exists for the
        /// endpoint, None otherwise.
        /// </summary>
        internal FSharpOption<WebHookEndpointBindingEntity> Invoke(IConfigurationsDbScope scope)
            => scope.WebhookEndpointBindingsRepository.GetByEndpointId(tenantId, endpointId);
    }

    internal sealed class EndpointBindingUpdate(string tenantId, string endpointId, OnPushReceivedAction onPushReceivedAction)
    {
        internal FSharpOption<WebHookEndpointBindingEntity> Invoke(IConfigurationsDbScope scope)
        {
            // An action of Nothing means the binding is removed, not stored. The null returned is
            // how F# represents None, so callers see no binding afterwards.
            if (onPushReceivedAction.IsNothing)
            {
                scope.WebhookEndpointBindingsRepository.DeleteBinding(tenantId, endpointId);
                return null;
            }

            // Any other action is upserted, and the stored entity is wrapped in Some.
            var request = new AddOrUpdateWebHookBindingRequest(endpointId, onPushReceivedAction);
            return FSharpOption<WebHookEndpointBindingEntity>.Some(scope.WebhookEndpointBindingsRepository.AddOrUpdateBinding(tenantId, request));
        }
    }
}

internal static class HttpClientFactory
{
    internal static class HttpClientCreator
    {
        /// <summary>
        /// The string argument is ignored, and each call returns a new `HttpClient`.
        /// </summary>
        internal static HttpClient Invoke(string _) => new HttpClient();
    }
}

internal static class WebHookMessageOperations
{
    internal sealed class UnprocessedMessagePredicate
    {
        internal static readonly UnprocessedMessagePredicate UnprocessedPredicate = new();

        /// <summary>
        /// True only when at least one message is still unprocessed. For example, a count of 0
        /// gives false and 3 gives true.
        /// </summary>
        internal bool Invoke(WebHookResponseDto x) => x.MessagesNotProcessed > 0;
    }

    /// <summary>
    /// Appends each response `Id` to the caller-owned list in call order. Duplicates are kept.
    /// </summary>
    internal sealed class CollectMessageIdsFunction(List<string> result)
    {
        internal void Invoke(WebHookResponseDto x) => result.Add(x.Id);
    }

    internal sealed class AcknowledgedSignalPredicate
    {
        internal static readonly AcknowledgedSignalPredicate SignalPredicate = new();

        /// <summary>
        /// Only the Visible signal counts as acknowledged. Every other signal is filtered out.
        /// </summary>
        internal bool Invoke(WebHookMessageAcknowledgment x) => x.AcknowledgmentSignal == AcknowledgmentSignal.Visible;
    }

    internal sealed class AcknowledgmentToResultMapper
    {
        internal static readonly AcknowledgmentToResultMapper ResultMapper = new();

        internal MessageAcknowledged Invoke(WebHookMessageAcknowledgment x)
        {
            var acknowledged = new MessageAcknowledged { MessageId = x.MessageId };
            // Visible maps to Processed, and any other signal maps to NotProcessed.
            acknowledged.Result = x.AcknowledgmentSignal == AcknowledgmentSignal.Visible
                ? AcknowledgedResult.Processed
                : AcknowledgedResult.NotProcessed;
            return acknowledged;
        }
    }

    internal sealed class AcknowledgeEnvelopeMapper(IMessageClient client)
    {
        /// <summary>
        /// The decryptor is converted to an F# function, so `ToModel` decrypts the payload with the
        /// same message client.
        /// </summary>
        internal WebHookMessageEnvelope Invoke(MessageDto x)
            => AcknowledgeResultDtoMapper.ToModel(x, FuncConvert.FromFunc<MessageDto, ApiGatewayPayload>(new PayloadDecryptor(client).Invoke));
    }

    internal sealed class PayloadDecryptor(IMessageClient client)
    {
        internal ApiGatewayPayload Invoke(MessageDto message)
            => SerializationExtensions.DecryptPayload<ApiGatewayPayload>(client, message);
    }
}

internal static class ConnectionConfigurationOperations
{
    internal sealed class MatchPublicKeyHashForChange(ChangePrimaryKeyPairRequest r)
    {
        /// <summary>
        /// The comparison is ordinal and ignores case, so a stored hash "AB12" matches a request
        /// value "ab12".
        /// </summary>
        internal bool Invoke(GatewayKeyPairContainer x)
            => string.Equals(x.publicKeyHash, r.ezj, StringComparison.OrdinalIgnoreCase);
    }

    internal sealed class MatchPublicKeyHashForRemoval(RemoveKeyPairRequest r)
    {
        internal bool Invoke(GatewayKeyPairContainer x)
            => string.Equals(x.publicKeyHash, r.ezk, StringComparison.OrdinalIgnoreCase);
    }
}
