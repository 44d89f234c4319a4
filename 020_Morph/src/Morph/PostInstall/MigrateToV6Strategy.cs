/*
 * Migrates settings to version 6 without changing the XML. It checks for a split-brain
 * system-folder condition and, if SplitBrainHelpers reports items, hands them to
 * MigrationClosures.MigrateSplitBrain. The check runs only when the machine-level
 * TORDANIX_SYSFOLDER variable is unset. Every path returns Ok with the same settingsRoot it
 * received.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Scheduler.Converter;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Services;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.PostInstall
{
    [Serializable]
    public class MigrateToV6Strategy : MigrationStrategyBase
    {
        public override FSharpResult<XElement, string> Convert(MigrationLogger logger, XElement settingsRoot)
        {
            logger.stopLog.Log(LogRecordType.Info,
                "Converting to V6 (system folder unification split-brain detection)");

            var currentEnv = Environment.GetEnvironmentVariable(
                "TORDANIX_SYSFOLDER",
                EnvironmentVariableTarget.Machine);
            var envAlreadySet = !string.IsNullOrWhiteSpace(currentEnv);
            logger.stopLog.Log(LogRecordType.Info,
                $"Split-brain check (V6 migration): emRootSetAlready={envAlreadySet}");
            // A set variable means the system folder was already fixed before this installer
            // session, so no detection is done.
            if (envAlreadySet)
            {
                logger.stopLog.Log(LogRecordType.Info,
                    "Skipping split-brain check (sysfolder variable was already set before installer session)");
                return FSharpResult<XElement, string>.NewOk(settingsRoot);
            }

            var installerResolvedRootRaw = Environment.GetEnvironmentVariable(
                "TORDANIX_SYSFOLDER", EnvironmentVariableTarget.Machine) ?? string.Empty;
            // A blank value falls back to the TordaNix Server folder under CommonApplicationData;
            // a set value is trimmed.
            var installerRoot = string.IsNullOrWhiteSpace(installerResolvedRootRaw)
                ? System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "TordaNix Server")
                : installerResolvedRootRaw.Trim();
            logger.stopLog.Log(LogRecordType.Info,
                $"Checking for split-brain condition with systemFolderRoot: {installerRoot}");

            // The result is a tuple: Item1 is the transitional system folder and Item2 is an F#
            // list of items to migrate.
            var conversion = SplitBrainHelpers.detectSplitBrainCondition(logger, installerRoot);
            var migrationItems = conversion.Item2;
            var transitionalSysFolder = conversion.Item1;
            logger.stopLog.Log(LogRecordType.Info,
                $"Split-brain check returned {migrationItems.Length} migration items");

            // An empty F# list has a null tail, so this returns early when there is nothing to
            // migrate.
            if (migrationItems.TailOrNull == null)
            {
                return FSharpResult<XElement, string>.NewOk(settingsRoot);
            }

            FunctionClosures.MigrationClosures.MigrateSplitBrain(
                logger,
                installerRoot,
                migrationItems,
                transitionalSysFolder,
                null);

            return FSharpResult<XElement, string>.NewOk(settingsRoot);
        }
    }
}
