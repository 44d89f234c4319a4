/*
 * Manages webhook gateway key pairs. It migrates loose legacy .xml key files into the server
 * credential vault, looks key pairs up by public-key hash, and exports or imports single key pairs
 * as XML. Init reloads first and then runs the legacy import, which reloads again at its end.
 * Failures in both steps are logged rather than thrown. Import chains railway-style steps in which
 * the first bad result skips every later step, so only a fully good chain reaches SaveKeyPair.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using Morph.Server.BusinessLogic.Helper;
using System;
    using System.IO.Abstractions;
    using System.Security.Cryptography;
    using System.Xml.Linq;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.CSContracts.Encryption;
    using Morph.Server.FSLogic.Helpers;
    using System.Text;
    using Morph.CSContracts.Util;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.FSharp.Collections;
    using App.Connectors;

    [Serializable]
    public partial class WebhookGatewayKeystore : IWebhookGatewayKeystore
    {
        internal IEventBusPipe<WebhookGatewayKeystore> pipe;
        internal IFileSystem fileSystem;
        internal IServerCredentialVault credentialsVault;
        internal ISystemPathResolver applicationPathMappingService;
        internal GatewayKeyPairContainer[] _gatewayKeyPairContainers;
        internal WebhookGatewayKeyPair[] _keyPairContents;
        internal object _lock;

        internal void ImportLegacyXmlKeys()
        {
            var wsc = this;
            try
            {
                // Only *.xml files directly in the whg_key_store folder under the global config
                // path count as legacy keys. When that folder is missing nothing is migrated, but
                // Reload still runs below.
                var legacyPatternStr = $"*.xml";
                var destDir = applicationPathMappingService.MapGlobalConfigPath("whg_key_store");
                var dirExists = fileSystem.Directory.Exists(destDir);
                if (dirExists == true)
                {
                    // move legacy .xml keys into the vault, then delete the files
                    {
                        var vaultSkpb = credentialsVault.ReadAllGatewayKeys();
                        // Holds the public-key hashes already in the vault. It grows as files are
                        // saved, so two legacy files with the same hash store only the first one.
                        var vaultKpHashes = new HashSet<string>(vaultSkpb.Select(kv => kv.Key));
                        var legacyKeyPath = fileSystem.Directory.GetFiles(destDir, legacyPatternStr);
                        for (int i = 0; i < legacyKeyPath.Length; i++)
                        {
                            string? legacyFilePath = legacyKeyPath[i];
                            try
                            {
                                XDocument legacyKpDom;
                                using (var stream = fileSystem.File.OpenRead(legacyFilePath))
                                {
                                    legacyKpDom = XDocument.Load(stream);
                                }
                                // Invalid XML or a failed key-pair parse throws into the per-file
                                // catch. That catch logs the error and moves on, leaving the file
                                // on disk because the delete below is skipped.
                                var legacyKpObj = WebhookGatewayKeyPair.NewFromXml( legacyKpDom.Element(XName.Get("KeyPair")) );
                                var exists = vaultKpHashes.Contains(legacyKpObj.publicKeyHash);
                                if (exists == true)
                                {
                                }
                                else
                                {
                                    // The vault receives the loaded XML document itself, keyed by
                                    // the parsed public-key hash.
                                    credentialsVault.SaveGatewayKey(legacyKpObj.publicKeyHash, legacyKpDom);
                                    vaultKpHashes.Add(legacyKpObj.publicKeyHash);
                                }
                                // The file is deleted whether it was just saved or its hash was
                                // already in the vault. Deleting last means a failure in any
                                // earlier step keeps the file for a later attempt.
                                fileSystem.File.Delete(legacyFilePath);
                            }
                            catch (Exception lex)
                            {
                                pipe.LogException(lex, $"Skipping legacy: {legacyFilePath}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pipe.LogException(ex, $"ImportLegacyXmlKeys failed");
            }
            // Sits outside the try, so Reload runs even when migration failed part-way or the
            // directory scan threw.
            wsc.Reload();
        }

        public void Init()
        {
            var wsc = this;
            try
            {
                // Reload comes before the import, and the import reloads again afterwards, so
                // startup reloads twice. Exceptions from either step are logged here and not
                // rethrown.
                wsc.Reload();
                wsc.ImportLegacyXmlKeys();
            }
            catch (Exception ex)
            {
                pipe.LogException(ex, $"Webhook keypairs load failed");
            }
        }
        public FSharpOption<WebhookGatewayKeyPair> TryGetKeyPairByPublicHash(string publicKeyHash)
        {
            // A null, empty or whitespace hash throws ArgumentException instead of returning None.
            if (string.IsNullOrWhiteSpace(publicKeyHash))
                throw new ArgumentException("publicKeyHash is empty", nameof(publicKeyHash));
            var kpsd = _keyPairsByPublicKeyHash;
            WebhookGatewayKeyPair? kp = null;
            if (kpsd.TryGetValue(publicKeyHash, out kp))
            {
                return FSharpOption<WebhookGatewayKeyPair>.Some(kp);
            }
            else
            {
                // A null FSharpOption is how F# represents None, so this is the not-found case.
                return null;
            }
        }
        public FSharpResult<GatewayKeyPairTransportable, Exception> Export(string publicKeyHash)
        {
            var wsc = this;
            var o = wsc.TryGetKeyPairByPublicHash(publicKeyHash);
            // Reads as (o is null) == false, meaning the key was found.
            if (o is null == false)
            {
                var o2 = o!;
                var o3 = o2!;
                var kp = o3.Value;
                var kpe = kp.ToXml("KeyPair");
                var xd = new XDocument(kpe);
                // The stored hash is decoded from Base64 and re-encoded URL-safe to form a file
                // name. A hash that is not valid Base64 makes Convert.FromBase64String throw a
                // FormatException, which is not caught here.
                var hexSafeId = ConvertHelper.ToBase64StringUrlSafe( Convert.FromBase64String(kp.publicKeyHash) );
                // The payload is the UTF-8 text of the KeyPair XML document, sent as a generic
                // binary download with a .whg extension.
                var r2 = new GatewayKeyPairTransportable(bytes: Encoding.UTF8.GetBytes(xd.ToString()), mimeType: "application/octet-stream", fileName: $"{hexSafeId}.whg");
                // Every successful export is logged at warning level together with the key hash.
                pipe.LogWarn($"Gateway key '{kp.publicKeyHash}' exported");
                return FSharpResult<GatewayKeyPairTransportable, Exception>.NewOk(r2);
            }
            else
            {
                return FSharpResult<GatewayKeyPairTransportable, Exception>.NewError(new Exception($"Requested key not found"));
            }
        }

        public FSharpResult<WebhookGatewayKeyPair, Exception> Import(MemoryStream stream)
        {
            var wsc = this;
            // Each later stage runs only when the previous result has Tag 0, its good case.
            // Otherwise the bad value is rewrapped unchanged, so the first error flows through to
            // the end.
            var rStream = ComparisonHelpers.KeyPairImportSteps.FromStream(stream, stream);
            var rXml = rStream.Tag == 0
                ? ComparisonHelpers.KeyPairImportSteps.LoadXml(rStream._good)
                : RailwayResult.RResult<XDocument>.NewBad(rStream._bad);
            var rLegacy = rXml.Tag == 0
                ? ComparisonHelpers.KeyPairImportSteps.ParseLegacyKeyPair(rXml._good)
                : RailwayResult.RResult<WebhookGatewayKeyPair>.NewBad(rXml._bad);
            var rConverted = rLegacy.Tag == 0
                ? ComparisonHelpers.KeyPairImportSteps.ConvertLegacyKeyPair(rLegacy._good)
                : RailwayResult.RResult<WebhookGatewayKeyPair>.NewBad(rLegacy._bad);
            var rValidated = rConverted.Tag == 0
                ? ComparisonHelpers.KeyPairImportSteps.ValidateKeyPair(rConverted._good)
                : RailwayResult.RResult<WebhookGatewayKeyPair>.NewBad(rConverted._bad);
            var r2 = rValidated.Tag == 0
                ? ComparisonHelpers.KeyPairImportSteps.SaveKeyPair(wsc, rValidated._good)
                : RailwayResult.RResult<WebhookGatewayKeyPair>.NewBad(rValidated._bad);
            // AsSimpleResult converts the railway result into an FSharpResult. An error is logged
            // and then returned, never thrown.
            var r3 = r2.AsSimpleResult();
            if (true && r3.IsError)
            {
                pipe.LogException(r3.ErrorValue, $"Gateway key upload failed");
            }
            return r3;
        }

        internal WebhookGatewayKeyPair[] getKeyPairsContent(GatewayKeyPairContainer[] keyPairsContainers)
        {
            // Choose keeps only containers that the mapper turns into Some. Containers it maps to
            // None are dropped instead of failing the whole batch.
            return ArrayModule.OfSeq<WebhookGatewayKeyPair>(SeqModule.Choose<GatewayKeyPairContainer, WebhookGatewayKeyPair>(ComparisonHelpers.KeyPairImportSteps.ContainerKeyPairMapper.Instance, keyPairsContainers));
        }
        internal Dictionary<string, WebhookGatewayKeyPair> buildKeyPairsDict(GatewayKeyPairContainer[] keyPairsContainers)
        {
            var wsc = this;
            var r2 = new Dictionary<string, WebhookGatewayKeyPair>();
            var xs = wsc.getKeyPairsContent(keyPairsContainers);
            // Adds each decoded key pair into a fresh dictionary through the adder object, so the
            // map is rebuilt from scratch on every call.
            SeqModule.Iterate<WebhookGatewayKeyPair>(new ComparisonHelpers.KeyPairImportSteps.KeyPairDictionaryAdder(r2), xs);
            return r2;
        }
        internal GatewayKeyPairContainer constructVaultKeyPair(Dictionary<string, XDocument> pairs, string publicHashId)
        {
            // ReadContainerContent looks up the content for publicHashId in the vault documents,
            // and the same hash becomes the container's identifier.
            var content = ComparisonHelpers.KeyPairImportSteps.ReadContainerContent(pairs, publicHashId);
            return new GatewayKeyPairContainer(publicHashId, content);
        }

    }
}
