using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace AuthorizationStateMachines
{
    /// <summary>
    /// The structural comparison and hash of <see cref="PythonExecutionSettings"/> past its first two
    /// fields (script path and environment type, which the record compares itself): virtual environment
    /// path, working directory mode, working directory, arguments, then the status messages flag, in
    /// field order, strings ordinally.
    /// </summary>
    internal static class SettingsComparers
    {
        internal static int CompareRemainingFields(PythonExecutionSettings @this, PythonExecutionSettings obj, Unit unitVar)
        {
            int num = string.CompareOrdinal(@this.virtualEnvironmentPath, obj.virtualEnvironmentPath);
            if (num != 0)
            {
                return num;
            }

            num = ((int)@this.workingDirectoryPolicy).CompareTo((int)obj.workingDirectoryPolicy);
            if (num != 0)
            {
                return num;
            }

            num = string.CompareOrdinal(@this.workingFolder, obj.workingFolder);
            if (num != 0)
            {
                return num;
            }

            num = string.CompareOrdinal(@this.commandArguments, obj.commandArguments);
            if (num != 0)
            {
                return num;
            }

            return @this.convertStdoutToStatus.CompareTo(obj.convertStdoutToStatus);
        }

        /// <summary>
        /// No remaining field is compared through a comparer (strings, an enum and a flag), so this
        /// orders as <see cref="CompareRemainingFields"/> does.
        /// </summary>
        internal static int CompareRemainingFieldsWithComparer(PythonExecutionSettings @this, PythonExecutionSettings that, Unit unitVar) =>
            CompareRemainingFields(@this, that, unitVar);

        internal static int HashFields(PythonExecutionSettings @this, Unit unitVar)
        {
            var hash = new HashCode();
            hash.Add(@this.scriptFilePath, StringComparer.Ordinal);
            hash.Add(@this.environmentKind);
            hash.Add(@this.virtualEnvironmentPath, StringComparer.Ordinal);
            hash.Add(@this.workingDirectoryPolicy);
            hash.Add(@this.workingFolder, StringComparer.Ordinal);
            hash.Add(@this.commandArguments, StringComparer.Ordinal);
            hash.Add(@this.convertStdoutToStatus);
            return hash.ToHashCode();
        }
    }
}
