using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    /// <summary>
    /// The resource (mutex name) an exclusive-access action of a run has locked, with the
    /// correlation id the lock was taken under. Immutable record with structural equality.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class LockedResource : IEquatable<LockedResource>, IStructuralEquatable
    {
        internal string resource;
        internal string correlationId;

        public LockedResource(string resource, string correlationId)
        {
            this.resource = resource;
            this.correlationId = correlationId;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Resource => resource;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string CorrelationId => correlationId;

        /// <summary>The name of the named mutex that holds the resource: the resource's name.</summary>
        public string MutexId => resource;

        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<LockedResource, string>, Unit, string, string, LockedResource>("%+A")).Invoke(this);

        public bool Equals(LockedResource obj) => obj != null && string.Equals(resource, obj.resource) && string.Equals(correlationId, obj.correlationId);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as LockedResource);

        public override bool Equals(object obj) => Equals(obj as LockedResource);

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + ((correlationId?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((resource?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
