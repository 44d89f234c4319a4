using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The values of the server registry file (config/registry.xml, an F# record): the machine id, the salt, and
    /// the thumbprints of the master keys that were exported, in the order they were noted.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RegistryValues
    {
        public RegistryValues(string machineId, string salt, FSharpList<string> masterKeyThumbprints)
        {
            MachineId = machineId;
            Salt = salt;
            MasterKeyThumbprints = masterKeyThumbprints ?? FSharpList<string>.Empty;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string MachineId { get; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Salt { get; }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpList<string> MasterKeyThumbprints { get; }

        /// <summary>
        /// The values of a registry that holds nothing yet.
        /// </summary>
        public static RegistryValues Default() => new RegistryValues(null, null, FSharpList<string>.Empty);
    }
}
