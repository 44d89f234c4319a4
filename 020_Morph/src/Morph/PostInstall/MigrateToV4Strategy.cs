/*
 * Migrates server settings XML to version 4. When the SslSettings certificate has Type File, it
 * imports the certificate file into storage and rewrites the Certificate element as a Thumbprint
 * reference. It then hands the whole tree to ServerSettingsV4Strategy for the rest of the
 * conversion. An import failure is logged as a warning and leaves an empty thumbprint, so the step
 * still returns Ok.
 */
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Converters;
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.PostInstall
{
    [Serializable]
    public class MigrateToV4Strategy : MigrationStrategyBase
    {
        public override FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot)
        {
            logger.stopLog.Log(LogRecordType.Info, "converting to V4...");

            logger.stopLog.Log(LogRecordType.Info, "checking requirement to import cert file from ssl");
            // These lookups sit outside the try, so a settings tree without SslSettings,
            // Certificate or its Type attribute throws a NullReferenceException out of Convert.
            var sslSettingsRoot = settingsRoot.Element(XName.Get("SslSettings"));
            var certificateRoot = sslSettingsRoot.Element(XName.Get("Certificate"));
            var certTypeAttribute = certificateRoot.Attribute(XName.Get("Type")).Value;
            // The comparison is ordinal and case-sensitive: only the exact value File triggers an
            // import, and any other type is left as it is.
            if (string.Equals(certTypeAttribute, "File"))
            {

                try
                {
                    logger.stopLog.Log(LogRecordType.Info, "trying to import ssl cert into storage");
                    var filePath = certificateRoot.Element(XName.Get("FilePath")).Value;
                    var passwordRaw = certificateRoot.Element(XName.Get("Password")).Value;
                    // A blank stored password is passed on as an empty string rather than
                    // decrypted.
                    var passwordOrigin = string.IsNullOrWhiteSpace(passwordRaw) ? string.Empty : StringProtector.Decrypt(passwordRaw, "<settings-password-key>");
                    var thumbPrint = CertHelper.ImportCertificate(
                        filePath,
                        passwordOrigin);
                    // RemoveAll drops both attributes and children, so FilePath, Password and the
                    // old Type are gone before the Thumbprint form is added, on success and in the
                    // catch alike.
                    certificateRoot.RemoveAll();
                    var thumbPrintTypeAttr = new XAttribute(XName.Get("Type"), "Thumbprint");
                    certificateRoot.Add(thumbPrintTypeAttr);
                    var thumbPrintValue = new XElement(XName.Get("Thumbprint"), thumbPrint);
                    certificateRoot.Add(thumbPrintValue);
                    logger.stopLog.Log(LogRecordType.Info, "ssl cert import done");
                }
                catch (Exception ex)
                {
                    logger.stopLog.Log(LogRecordType.Warning,
                        $"Unable to import certificate from settings.xml into storage:{ex.Message}");
                    certificateRoot.RemoveAll();
                    var thumbPrintTypeAttr = new XAttribute(XName.Get("Type"), "Thumbprint");
                    certificateRoot.Add(thumbPrintTypeAttr);
                    var thumbPrintValue = new XElement(XName.Get("Thumbprint"), string.Empty);
                    certificateRoot.Add(thumbPrintValue);
                }
            }
            else
            { 
                logger.stopLog.Log(LogRecordType.Info, "no ssl cert for import");
            }

            var v4Converter = new ServerSettingsV4Strategy();
            var result = v4Converter.Convert(settingsRoot);
            logger.stopLog.Log(LogRecordType.Info, "converting to V4 done ");
            return FSharpResult<XElement, string>.NewOk(result);
        }
    }
}
