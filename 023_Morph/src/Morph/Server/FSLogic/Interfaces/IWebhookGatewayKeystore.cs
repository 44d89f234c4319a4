/*
 * Holds webhook gateway key pairs, addressed by public key hash or by key pair id. It covers
 * lookup, listing, reload, removal, upload, generation, and export and import.
 */
using System;
using System.IO;
using Ply;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IWebhookGatewayKeystore
{
    /// <summary>
    /// Returns an option, so a hash with no stored pair yields an empty result.
    /// </summary>
    FSharpOption<WebhookGatewayKeyPair> TryGetKeyPairByPublicHash(string publicKeyHash);
    WebhookGatewayKeyPair[] GetKeyPairs();
    GatewayKeyPairContainer[] GetGatewayKeyPairContainers();

    void Reload();

    void Remove(string keyPairId);
    GatewayKeyPairContainer Upload(WebhookGatewayKeyPair keyPair);
    GatewayKeyPairContainer GenerateNew();
    /// <summary>
    /// Export and Import return an F# Result whose error case holds an Exception; Import reads from
    /// a MemoryStream.
    /// </summary>
    FSharpResult<GatewayKeyPairTransportable, Exception> Export(string publicKeyHash);
    FSharpResult<WebhookGatewayKeyPair, Exception> Import(MemoryStream stream);
}
