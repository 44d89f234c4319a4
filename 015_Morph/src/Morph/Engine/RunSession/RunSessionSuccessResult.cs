/*
 * Represents a run-session outcome as one of three cases: void, table or scalar. Callers build
 * values through the static factories and read the case from the Is properties or Tag. Equality
 * and hashing compare the Tag first and then only the case's payload. They use either F# generic
 * equality or a comparer that the caller passes in.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;

namespace Morph.Engine.RunSession
{
    /// <summary>
    /// Return result used by Morph.Server API run Session endpoints.
    /// </summary>
    [Serializable]
    public abstract class RunSessionSuccessResult : IEquatable<RunSessionSuccessResult>, IStructuralEquatable
    {
        /// <summary>
        /// One shared void instance, handed out by VoidResult, so every void result obtained that
        /// way is the same reference.
        /// </summary>
        internal static readonly RunSessionSuccessResult VoidInstance = new VoidResultCase();

        /// <summary>
        /// The internal constructor keeps subclassing inside this assembly, which limits the cases
        /// to the nested classes below.
        /// </summary>
        internal RunSessionSuccessResult()
        {
        }

        public static RunSessionSuccessResult VoidResult => VoidInstance;
        public bool IsVoidResult => this is VoidResultCase;

        public static RunSessionSuccessResult NewTableResult(RunTableResult item) => new TableResult(item);
        public bool IsTableResult => this is TableResult;

        public static RunSessionSuccessResult NewScalarResult(Cell item) => new ScalarResult(item);
        public bool IsScalarResult => this is ScalarResult;

        /// <summary>
        /// ScalarResult maps to 2 and TableResult to 1. Anything else, in practice the void case,
        /// maps to 0. The Equals overloads compare this value before casting the other operand.
        /// </summary>
        public int Tag
        {
            get
            {
                if (this is ScalarResult)
                    return 2;
                if (this is TableResult)
                    return 1;
                return 0;
            }
        }

        public override string ToString()
        {
            // The format string is fetched from the lookup table and then applied to this instance
            // through F# printf formatting.
            var format = new PrintfFormat<FSharpFunc<RunSessionSuccessResult, string>, Unit, string, string, RunSessionSuccessResult>(StringLookup.LookupString(-1667707898));
            return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this is TableResult table)
            {
                int hash = 1;
                // With hash 1 the mix term is (1<<6)+(1>>2) = 64+0 = 64, so the result is
                // -1640531527 + payloadHash + 64. The scalar branch uses 2, giving 128+0 = 128.
                return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, table.TableData) + ((hash << 6) + (hash >> 2)));
            }
            if (this is ScalarResult scalar)
            {
                int hash = 2;
                return -1640531527 + (scalar.Value.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            }
            // A void result hashes to its Tag, which is 0.
            return Tag;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(RunSessionSuccessResult obj, IEqualityComparer comp)
        {
            // Matching tags guarantee that the casts to TableResult or ScalarResult below succeed.
            if (obj == null || Tag != obj.Tag)
                return false;
            if (this is TableResult table)
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, table.TableData, ((TableResult)obj).TableData);
            if (this is ScalarResult scalar)
                return scalar.Value.Equals(((ScalarResult)obj).Value, comp);
            // Both sides are void, so they carry no payload and are equal.
            return true;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as RunSessionSuccessResult;
            if (other != null)
                return Equals(other, comp);
            return false;
        }

        public bool Equals(RunSessionSuccessResult obj)
        {
            if (obj == null || Tag != obj.Tag)
                return false;
            if (this is TableResult table)
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(table.TableData, ((TableResult)obj).TableData);
            if (this is ScalarResult scalar)
                return scalar.Value.Equals(((ScalarResult)obj).Value);
            return true;
        }

        public sealed override bool Equals(object obj)
        {
            var other = obj as RunSessionSuccessResult;
            if (other != null)
                return Equals(other);
            return false;
        }

        [Serializable]
        internal sealed class VoidResultCase : RunSessionSuccessResult
        {
            internal VoidResultCase()
            {
            }
        }

        [Serializable]
        public class ScalarResult : RunSessionSuccessResult
        {
            internal readonly Cell Value;

            internal ScalarResult(Cell item)
            {
                Value = item;
            }

            public Cell Item => Value;
        }

        [Serializable]
        public class TableResult : RunSessionSuccessResult
        {
            internal readonly RunTableResult TableData;

            internal TableResult(RunTableResult item)
            {
                TableData = item;
            }

            public RunTableResult Item => TableData;
        }
    }
}
