/*
 * Keeps the SFTP server's host key in the credential vault as an XML document whose root element
 * is named Key. Keys are generated as 3072-bit RSA, imported from that XML, or exported to it.
 * Every new key goes through UpdateStoredKey, which removes the stored key before saving. Import
 * and export report failures as F# Result values instead of throwing.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.FSLogic.Interfaces;
using Rebex.Net;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

#nullable enable

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class SftpServerHostKeyStore(IEventBusPipe<SftpServerHostKeyStore> pipe, IServerCredentialVault credentialsVault) : ISftpServerHostKeyStore
    {
        const string XML_ELEMENT_NAME = "Key";

        private readonly IEventBusPipe<SftpServerHostKeyStore> _pipe = pipe;
        private readonly IServerCredentialVault _credentialsVault = credentialsVault;

        public SftpServerHostKey? FetchStoredKey()
        {
            // No stored key yields null. More than one is treated as a system failure.
            var xDocument = _credentialsVault.ReadAllSftpServerHostKeys();
            if (xDocument.Length == 0)
                return null;

            if (xDocument.Length > 1)
                throw new SystemFailureException("There are more than a single SFTP host key in the vault");

            var sftpServerHostKeyElement = xDocument[0].Value.Element(XML_ELEMENT_NAME);
            if (sftpServerHostKeyElement == null)
                throw new SystemFailureException("Can't get the XML element for SFTP host key");

            return SftpServerHostKey.NewFromXml(sftpServerHostKeyElement);
        }

        public void RemoveStoredKey()
        {
            var storedKey = FetchStoredKey();
            if (storedKey == null)
                return;

            // Keys are deleted by their public key hash, the same value used when saving.
            _credentialsVault.DeleteSftpServerHostKey(storedKey.PublicKeyHash);
        }

        public SftpServerHostKey GenerateNewKey()
        {
            var privateKey = SshPrivateKey.Generate(Rebex.Net.SshHostKeyAlgorithm.RSA, 3072);
            // The creation time is recorded in UTC, and the new key replaces any stored one before
            // it is returned.
            var byMeHostKey = SftpServerHostKey.NewFromSshKey(privateKey, DateTime.UtcNow);
            UpdateStoredKey(byMeHostKey);
            return byMeHostKey;
        }

        private SftpServerHostKey ParseKey(MemoryStream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            try
            {
                // The whole buffer is decoded as UTF-8, whatever the stream's position. Any parse
                // or lookup failure is rethrown as "Wrong key exchange format" with the original
                // exception inside.
                XDocument xDocument = XDocument.Parse(Encoding.UTF8.GetString(stream.ToArray()));
                var sftpServerHostKeyElement = xDocument.Element(XML_ELEMENT_NAME);
                if (sftpServerHostKeyElement == null)
                    throw new Exception("Can't get the XML element for SFTP host key");

                return SftpServerHostKey.NewFromXml(sftpServerHostKeyElement);
            }
            catch (Exception ex)
            {
                throw new Exception("Wrong key exchange format", ex);
            }
        }

        public Microsoft.FSharp.Core.FSharpResult<SftpServerHostKey, Exception> ImportKey(MemoryStream stream)
        {
            try
            {
                var importedKey = ParseKey(stream);
                var sshKey = importedKey.ToSshKey();

                // The imported public key and hash must both match what is derived from the
                // imported private key. A file whose parts disagree is rejected before the vault
                // is changed.
                if (!importedKey.PublicKey.SequenceEqual(sshKey.GetPublicKey()))
                {
                    throw new Exception("Public key mismatch");
                }
                if (importedKey.PublicKeyHash != sshKey.Fingerprint.ToString())
                {
                    throw new Exception("Public key hash mismatch");
                }

                UpdateStoredKey(importedKey);
                return Microsoft.FSharp.Core.FSharpResult<SftpServerHostKey, Exception>.NewOk(importedKey);
            }
            catch (Exception ex)
            {
                // Any failure here, including a null stream or a vault error during the update,
                // comes back as an Error result.
                return Microsoft.FSharp.Core.FSharpResult<SftpServerHostKey, Exception>.NewError(ex);
            }
        }

        public Microsoft.FSharp.Core.FSharpResult<SftpServerHostKeyTransportable, Exception> ExportKey(string publicKeyHash)
        {
            // This check runs outside the try, so whatever it throws is not turned into an Error
            // result.
            StringUtil.EnsureNonEmptyStringArgument(publicKeyHash, nameof(publicKeyHash));

            try
            {
                SftpServerHostKey? sftpServerHostKey = FetchStoredKey();
                if (sftpServerHostKey == null || publicKeyHash != sftpServerHostKey.PublicKeyHash)
                    throw new Exception("Requested key not found");

                // The exported content is the same Key XML that ParseKey reads, so an exported
                // file can be imported back.
                var byMeDoc = new XDocument(sftpServerHostKey.ToXml(XML_ELEMENT_NAME));

                // The stored hash is read as base64 and re-encoded in URL-safe form for the file
                // name. A hash that isn't valid base64 makes the export return an Error.
                var hash = ConvertHelper.ToBase64StringUrlSafe(Convert.FromBase64String(sftpServerHostKey.PublicKeyHash));
                var result = new SftpServerHostKeyTransportable
                {
                    Content = Encoding.UTF8.GetBytes(byMeDoc.ToString()),
                    MimeType = "application/octet-stream",
                    FileName = $"{hash}.sfg"
                };

                _pipe.LogWarn($"Sftp Server key '{sftpServerHostKey.PublicKeyHash}' exported");

                return Microsoft.FSharp.Core.FSharpResult<SftpServerHostKeyTransportable, Exception>.NewOk(result);
            }
            catch (Exception ex)
            {
                return Microsoft.FSharp.Core.FSharpResult<SftpServerHostKeyTransportable, Exception>.NewError(ex);
            }
        }

        public void UpdateStoredKey(SftpServerHostKey sftpServerHostKey)
        {
            // Removal comes first so the vault ends up holding only the new key, which
            // FetchStoredKey requires.
            RemoveStoredKey();
            var xDocument = new XDocument(sftpServerHostKey.ToXml(XML_ELEMENT_NAME));
            _credentialsVault.SaveSftpServerHostKey(sftpServerHostKey.PublicKeyHash, xDocument);
        }
    }
}
