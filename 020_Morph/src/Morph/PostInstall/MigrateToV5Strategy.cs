/*
 * Migrates settings to version 5 in two steps. First, any Active Directory connection found in the
 * settings XML is copied into the server credential vault, which is opened at the path the server
 * itself uses. Then ServerSettingsV5Strategy runs over the tree. The AD entry is stored as
 * ActiveDirectoryConnectionSettings serialized to XML. A failure in the vault step is logged as an
 * error and does not stop the conversion, which returns Ok unless the converter itself throws.
 */
using Morph.CSContracts.Encryption;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.Services;
using System;
using System.IO.Abstractions;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.PostInstall
{
    [Serializable]
    public class MigrateToV5Strategy : MigrationStrategyBase
    {
        public override FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot)
        {
            logger.stopLog.Log(LogRecordType.Info, "converting to V5...");

            try
            {
                var adRoot = settingsRoot.Element(XName.Get("ActiveDirectory"));
                // Without an ActiveDirectory element, or with a blank Server value, nothing is
                // written to the vault.
                if (adRoot != null)
                {
                    var adServer = XmlUtil.GetXElementValue(adRoot, "Server", "");
                    var adLogin = XmlUtil.GetXElementValue(adRoot, "UserLogin", "");
                    var adPasswordRaw = XmlUtil.GetXElementValue(adRoot, "Password", "");
                    var adPassword = string.IsNullOrWhiteSpace(adPasswordRaw)
                        ? string.Empty
                        : StringProtector.Decrypt(adPasswordRaw, "<ad-password-key>");
                    if (!string.IsNullOrWhiteSpace(adServer))
                    {
                        var vault = getVault();
                        // The constructor takes password, server and login in that order, and
                        // migrate reads them back by field name.
                        var adData = new ActiveDirectoryLogin<string, string, string>(adPassword, adServer, adLogin);
                        migrate(adData, vault);
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.stopLog.Log(LogRecordType.Error,
                    $"Unable to migrate AD to ServerCredentialVault:{ex.Message}");
            }

            // This runs after the vault step whatever its outcome, so the settings are converted
            // even when the AD migration failed.
            var v4Converter = new ServerSettingsV5Strategy();
            var result = v4Converter.Convert(settingsRoot);
            logger.stopLog.Log(LogRecordType.Info, "converting to V5 done ");
            return FSharpResult<XElement, string>.NewOk(result);
        }

        /// <summary>
        /// Resolves the vault location the same way as the server: the machine-level
        /// TORDANIX_SYSFOLDER variable, otherwise a folder under CommonApplicationData, plus the
        /// executable's folder.
        /// </summary>
        internal IProviderCredentialsVault getVault() 
        { 
            // The executable folder comes from the running process's main module, so the vault
            // path depends on which program hosts this migration.
            var exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            var exeFolder = System.IO.Path.GetDirectoryName(exePath);
            var fs = new FileSystem();
            var systemFolderFromEnv = Environment.GetEnvironmentVariable("TORDANIX_SYSFOLDER", EnvironmentVariableTarget.Machine);
            var systemFolder = string.IsNullOrWhiteSpace(systemFolderFromEnv) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TordaNix Server") : systemFolderFromEnv;
            var sysResolver = new SystemPathResolver(fs, exeFolder, systemFolder);
            return new ServerCredentialVault(sysResolver.PasswordVaultPath, "<server-credentials-vault-password>");

        }

        internal void migrate(ActiveDirectoryLogin<string, string, string> a, IProviderCredentialsVault vault)
        {
            var adConnSettings = new ActiveDirectoryConnectionSettings
            {
                Server = a.server,
                UserLogin = a.userLogin,
                Password = a.password,
                IsEnabled = true,
                Name = "Active Directory"
            };
            // The entry is keyed by the IdPId string of the new settings and holds the full
            // settings document, including the password decrypted from the old XML; IsEnabled is
            // forced to true.
            vault.UpsertProviderCredentials(new ProviderCredentialsContainer(adConnSettings.IdPId.AsString(), adConnSettings.ToXmlDocument()));
        }
    }
}
