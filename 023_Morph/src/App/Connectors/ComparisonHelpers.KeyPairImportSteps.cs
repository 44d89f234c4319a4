using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.WebHooks;

namespace App.Connectors
{
    internal static partial class ComparisonHelpers
    {
        /// <summary>
        /// The steps of the gateway keystore: an exported key pair read back (stream, XML, key pair, checks, save)
        /// and the key pairs of the vault read into containers.
        /// </summary>
        internal static class KeyPairImportSteps
        {
            private static RailwayResult.RResult<T> Step<T>(Func<T> step)
            {
                try
                {
                    return RailwayResult.RResult<T>.NewGood(step());
                }
                catch (Exception ex)
                {
                    return RailwayResult.RResult<T>.NewBad(ex);
                }
            }

            /// <summary>The text of the uploaded file, read from the start of its buffer.</summary>
            internal static RailwayResult.RResult<string> FromStream(Stream stream, MemoryStream buffer) => Step(() =>
            {
                if (!ReferenceEquals(stream, buffer)) stream.CopyTo(buffer);
                return Encoding.UTF8.GetString(buffer.ToArray());
            });

            internal static RailwayResult.RResult<XDocument> LoadXml(string text) => Step(() => XDocument.Parse(text));

            internal static RailwayResult.RResult<WebhookGatewayKeyPair> ParseLegacyKeyPair(XDocument document) =>
                Step(() => WebhookGatewayKeyPair.NewFromXml(document.Element(XName.Get("KeyPair"))));

            /// <summary>The key pair files of the earlier key store hold the same element: nothing to change.</summary>
            internal static RailwayResult.RResult<WebhookGatewayKeyPair> ConvertLegacyKeyPair(WebhookGatewayKeyPair keyPair) =>
                RailwayResult.RResult<WebhookGatewayKeyPair>.NewGood(keyPair);

            /// <summary>The full key must open as an RSA key whose public half and its hash are the ones the pair names.</summary>
            internal static RailwayResult.RResult<WebhookGatewayKeyPair> ValidateKeyPair(WebhookGatewayKeyPair keyPair) => Step(() =>
            {
                using var rsa = RSA.Create();
                rsa.ImportRSAPrivateKey(keyPair.fullKey, out _);
                if (!rsa.ExportRSAPublicKey().SequenceEqual(keyPair.publicKey))
                    throw new InvalidOperationException("The key pair's public key does not match its private key");
                if (WebhookGatewayKeyPair.HashOf(keyPair.publicKey) != keyPair.publicKeyHash)
                    throw new InvalidOperationException("The key pair's public key hash does not match its public key");
                return keyPair;
            });

            internal static RailwayResult.RResult<WebhookGatewayKeyPair> SaveKeyPair(WebhookGatewayKeystore keystore, WebhookGatewayKeyPair keyPair) => Step(() =>
            {
                keystore.Upload(keyPair);
                return keyPair;
            });

            /// <summary>A vault entry as a container: its key pair, or the error that kept it from being read.</summary>
            internal static GatewayKeyPairContainerContent ReadContainerContent(Dictionary<string, XDocument> pairs, string publicHashId)
            {
                try
                {
                    return GatewayKeyPairContainerContent.NewKeyPair(WebhookGatewayKeyPair.NewFromXml(pairs[publicHashId].Element(XName.Get("KeyPair"))));
                }
                catch (Exception ex)
                {
                    return GatewayKeyPairContainerContent.NewError(ex);
                }
            }

            internal sealed class ContainerKeyPairMapper : FSharpFunc<GatewayKeyPairContainer, FSharpOption<WebhookGatewayKeyPair>>
            {
                internal static readonly ContainerKeyPairMapper Instance = new ContainerKeyPairMapper();

                public override FSharpOption<WebhookGatewayKeyPair> Invoke(GatewayKeyPairContainer container) =>
                    container.content is GatewayKeyPairContainerContent.KeyPair keyPair ? FSharpOption<WebhookGatewayKeyPair>.Some(keyPair.keyPair) : null;
            }

            internal sealed class KeyPairDictionaryAdder : FSharpFunc<WebhookGatewayKeyPair, Unit>
            {
                private readonly Dictionary<string, WebhookGatewayKeyPair> dictionary;

                internal KeyPairDictionaryAdder(Dictionary<string, WebhookGatewayKeyPair> dictionary)
                {
                    this.dictionary = dictionary;
                }

                public override Unit Invoke(WebhookGatewayKeyPair keyPair)
                {
                    this.dictionary[keyPair.publicKeyHash] = keyPair;
                    return null;
                }
            }
        }
    }
}
