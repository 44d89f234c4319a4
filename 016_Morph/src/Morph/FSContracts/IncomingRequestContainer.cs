using System;
using System.Collections;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// An incoming HTTP request as a run session reads it: the body text (None when there is none)
    /// and the input records indexed by Key.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class IncomingRequestContainer : IEquatable<IncomingRequestContainer>, IStructuralEquatable
    {
        internal readonly FSharpOption<string> body;
        internal readonly FSharpMap<string, RunSessionInputDataRecord> records;

        public IncomingRequestContainer(FSharpOption<string> body, FSharpMap<string, RunSessionInputDataRecord> records)
        {
            this.body = body;
            this.records = records;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public FSharpOption<string> Body => body;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public FSharpMap<string, RunSessionInputDataRecord> Records => records;

        /// <summary>
        /// Indexes the records by Key; of two records with one key the later wins.
        /// </summary>
        public static IncomingRequestContainer FromArray(FSharpOption<string> body, RunSessionInputDataRecord[] records)
            => new IncomingRequestContainer(body, MapModule.OfArray(records.Select(r => Tuple.Create(r.Key, r)).ToArray()));

        public bool Equals(IncomingRequestContainer obj)
            => obj is not null && Equals(body, obj.body) && Equals(records, obj.records);

        public override bool Equals(object obj) => Equals(obj as IncomingRequestContainer);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as IncomingRequestContainer);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((records?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
            return -1640531527 + ((body == null ? 0 : body.Value?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        }
    }
}
