using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.RunEnvironments
{
    /// <summary>
    /// Names who started a run so that the server can find the initiator again: the id of the
    /// computation the run belongs to. It crosses between server and agent as the text Serialize
    /// gives ("computation:" and the id), which Deserialize reads back.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public sealed class InitiatorContextDescriptor : IEquatable<InitiatorContextDescriptor>
    {
        private const string ComputationPrefix = "computation:";

        private readonly string computationId;

        private InitiatorContextDescriptor(string computationId)
        {
            this.computationId = computationId;
        }

        /// <summary>The descriptor of a run started for that computation.</summary>
        public static InitiatorContextDescriptor FromComputationId(string computationId)
        {
            if (string.IsNullOrEmpty(computationId))
            {
                throw new ArgumentException("The computation id is required.", nameof(computationId));
            }
            return new InitiatorContextDescriptor(computationId);
        }

        public string GetComputationId() => computationId;

        public string Serialize() => ComputationPrefix + computationId;

        /// <summary>Reads what Serialize wrote; any other text fails.</summary>
        public static InitiatorContextDescriptor Deserialize(string text)
        {
            if (text == null || !text.StartsWith(ComputationPrefix, StringComparison.Ordinal) || text.Length == ComputationPrefix.Length)
            {
                throw new FormatException(string.Format("'{0}' is not an initiator context descriptor", text));
            }
            return new InitiatorContextDescriptor(text.Substring(ComputationPrefix.Length));
        }

        public bool Equals(InitiatorContextDescriptor other) => other is not null && string.Equals(computationId, other.computationId, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as InitiatorContextDescriptor);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(computationId);

        public override string ToString() => Serialize();
    }
}
