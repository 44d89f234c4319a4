/*
 * Bundles a payload with the TaskCompletionSource that receives its result and the
 * CancellationToken tied to it, and gives the bundle value semantics. Equality and hashing cover
 * all three fields. They come in plain forms and in comparer-taking forms for
 * IStructuralEquatable. The read-only properties return the fields, which remain writable inside
 * the assembly.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataServices
{
    [Serializable]
    internal sealed class Candidate<AccessResult> : IEquatable<Candidate<AccessResult>>, IStructuralEquatable
    {
        internal object Payload;

        /// <summary>
        /// TaskCompletionSource does not override Equals, so equality on this field compares the
        /// source object itself, not the result it carries.
        /// </summary>
        internal TaskCompletionSource<AccessResult> CompletionSource;

        internal CancellationToken CancellationSignal;

        // 主构造函数
        internal Candidate(object payload, TaskCompletionSource<AccessResult> completionSource, CancellationToken cancellationSignal)
        {
            Payload = payload;
            CompletionSource = completionSource;
            CancellationSignal = cancellationSignal;
        }

        // 访问属性
        internal object Data
        {
            [DebuggerNonUserCode]
            get
            {
                return Payload;
            }
        }

        internal TaskCompletionSource<AccessResult> Completion
        {
            [DebuggerNonUserCode]
            get
            {
                return CompletionSource;
            }
        }

        internal CancellationToken CancelToken
        {
            [DebuggerNonUserCode]
            get
            {
                return CancellationSignal;
            }
        }

        /// <summary>
        /// Formats this instance through an F# printf format obtained from FormatStringSource,
        /// passing the instance as the single argument.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Candidate<AccessResult>, string>, Unit, string, string, Candidate<AccessResult>>(FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        /// <summary>
        /// Mixes the field hashes in the order token, completion source, payload. At each step it
        /// adds the fixed constant, the field's hash, and the previous hash shifted left by 6 plus
        /// shifted right by 2. On the first step the previous hash is 0, so the result is the
        /// constant plus the token's hash. Reordering the steps changes every hash value.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer)
        {
            if (this != null)
            {
                var hash = 0;
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, CancellationSignal) + (((hash << 6) + (hash >> 2))));
                hash = (-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, CompletionSource)) + ((hash << 6) + (hash >> 2));
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, Payload) + (((hash << 6) + (hash >> 2))));
                return hash;
            }
            else
                return 0;
        }

        /// <summary>
        /// Uses F#'s generic equality comparer, so equal instances under Equals(object) produce the
        /// same hash here.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Compares payload, then completion source, then token with the supplied comparer,
        /// stopping at the first mismatch; a null other gives false.
        /// </summary>
        internal bool StructurallyEquals(Candidate<AccessResult> other, IEqualityComparer comparer)
        {
            if (this != null)
                if (other != null)
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, Payload, other.Payload))
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, CompletionSource, other.CompletionSource))
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, CancellationSignal, other.CancellationSignal);
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            else
                return !(other != null);
        }

        /// <summary>
        /// Anything that is not a Candidate with the same type argument, including null, is
        /// reported unequal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comparer)
        {
            Candidate<AccessResult> candidate = obj as Candidate<AccessResult>;
            if (candidate != null)
                return StructurallyEquals(candidate, comparer);
            else
                return false;
        }

        /// <summary>
        /// Checks the same fields in the same order as StructurallyEquals, but with F#'s default
        /// equality rules instead of a supplied comparer.
        /// </summary>
        public bool Equals(Candidate<AccessResult> other)
        {
            if (this != null)
                if (other != null)
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(Payload, other.Payload))
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CompletionSource, other.CompletionSource))
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(CancellationSignal, other.CancellationSignal);
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            else
                return !(other != null);
        }

        /// <summary>
        /// Routes through the typed Equals, so it agrees with the parameterless GetHashCode for
        /// instances it calls equal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            Candidate<AccessResult> candidate = obj as Candidate<AccessResult>;
            if (candidate != null)
                return Equals(candidate);
            else
                return false;
        }
    }
}
