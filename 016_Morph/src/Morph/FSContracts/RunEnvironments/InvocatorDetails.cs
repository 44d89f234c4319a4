using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.RunEnvironments
{
    /// <summary>The user who started a run on the server (name and id) and the context it was started in.</summary>
    /// <remarks>An F# record: equality and hashing go by its three fields (the server run environment
    /// that holds it compares and hashes it with a comparer).</remarks>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class InvocatorDetails : IEquatable<InvocatorDetails>, IStructuralEquatable
    {
        public InvocatorDetails(string invocatorName, string invocatorId, InitiatorContextDescriptor initiatorContextDescriptor)
        {
            UserName = invocatorName;
            UserId = invocatorId;
            InitiatorContextDescriptor = initiatorContextDescriptor;
        }

        public string UserName { get; }

        public string UserId { get; }

        public InitiatorContextDescriptor InitiatorContextDescriptor { get; }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, InitiatorContextDescriptor) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((UserId?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((UserName?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is InvocatorDetails other
                && string.Equals(UserName, other.UserName)
                && string.Equals(UserId, other.UserId)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, InitiatorContextDescriptor, other.InitiatorContextDescriptor);
        }

        public bool Equals(InvocatorDetails obj)
        {
            return obj != null
                && string.Equals(UserName, obj.UserName)
                && string.Equals(UserId, obj.UserId)
                && Equals(InitiatorContextDescriptor, obj.InitiatorContextDescriptor);
        }

        public override bool Equals(object obj) => obj is InvocatorDetails other && Equals(other);
    }
}
