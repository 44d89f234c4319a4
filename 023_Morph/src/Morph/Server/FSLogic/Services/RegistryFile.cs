/*
 * Tracks which master key thumbprints a registry file records as exported, reading and writing it
 * through Read and Save. Lookups compare case-insensitively, and recording appends a thumbprint
 * only when it is absent.
 */
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.Models;
using System;
using System.Linq;

namespace Morph.Server.FSLogic.Services
{
    public static partial class RegistryFile
    {
        public const string RootElementName = "Data";

        /// <summary>
        /// Ordinal, case-insensitive comparison, so "ab12" matches "AB12".
        /// </summary>
        private static bool matches(string thumbprint, string known) => string.Equals(known, thumbprint, StringComparison.OrdinalIgnoreCase);

        public static bool IsMasterKeyExported(string filePath, string thumbprint)
        {
            // Blank input reports false without reading the file.
            if (string.IsNullOrWhiteSpace(thumbprint)) return false;
            var values = Read(filePath);
            return values.MasterKeyThumbprints.Any(known => matches(thumbprint, known));
        }

        internal static RegistryValues AddExportedThumbprint(string thumbprint, RegistryValues values)
        {
            // A duplicate returns the same values unchanged.
            if (values.MasterKeyThumbprints.Any(known => matches(thumbprint, known))) return values;
            // Keeps MachineId and Salt, appending the thumbprint at the list's end.
            return new RegistryValues(values.MachineId, values.Salt, ListModule.Append(values.MasterKeyThumbprints, FSharpList<string>.Cons(thumbprint, FSharpList<string>.Empty)));
        }

        public static void NoteExportedMasterKey(string filePath, string thumbprint)
        {
            // Unlike the query, blank input throws here instead of returning.
            if (string.IsNullOrWhiteSpace(thumbprint)) throw new ArgumentException("Master key thumbprint is not specified.", nameof(thumbprint));
            Save(filePath, AddExportedThumbprint(thumbprint, Read(filePath)));
        }
    }
}
