/*
 * Splits a match group into per-column-type subgroups. Both field arrays of the group are bucketed
 * by the column type that the type detector suggests for each field. Only types that have fields
 * on both sides yield a new MatchGroup. The selector class carries the second bucketing into the
 * choose step that runs over the first.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class DataTypeClustering
    {
        /// <summary>
        /// Fixed score limit passed to the type detector for every field in
        /// GroupFieldsByColumnType.
        /// </summary>
        [DebuggerNonUserCode]
        internal static int DefaultScoreLimit()
        {
            return 100;
        }

        /// <summary>
        /// Fixed score weight paired with DefaultScoreLimit in each type-detection call.
        /// </summary>
        [DebuggerNonUserCode]
        internal static double DefaultScoreWeight()
        {
            return 1d;
        }

        /// <summary>
        /// Defines which buckets exist; a field whose suggested type is not listed here is silently
        /// dropped during grouping.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ColumnType[] SupportedColumnTypes => ColumnTypeList.DefaultColumnTypes;

        /// <summary>
        /// Returns one entry per supported column type even when its list stays empty, so callers
        /// must check list counts rather than key presence. Each field lands in at most one bucket,
        /// the one for the type suggested with limit 100 and weight 1, and each list keeps the
        /// input order of the fields.
        /// </summary>
        internal static IDictionary<ColumnType, List<Morph.FSContracts.Field>> GroupFieldsByColumnType<T>(T[] fields) where T : Morph.FSContracts.Field
        {
            if (SupportedColumnTypes == null)
            {
                throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            }

            // Pairs each supported type with its own fresh list so that no two buckets share a
            // list instance.
            Tuple<ColumnType, List<Morph.FSContracts.Field>>[] array = new Tuple<ColumnType, List<Morph.FSContracts.Field>>[SupportedColumnTypes.Length];
            int num = 0;
            int num2 = array.Length - 1;
            while (num <= num2)
            {
                array[num] = new Tuple<ColumnType, List<Morph.FSContracts.Field>>(SupportedColumnTypes[num], new List<Morph.FSContracts.Field>());
                num++;
            }

            // The dictionary is built before fields is checked, so a null fields array throws only
            // after this allocation.
            IDictionary<ColumnType, List<Morph.FSContracts.Field>> dictionary = ExtraTopLevelOperators.CreateDictionary(array);
            if (fields == null)
            {
                throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            }

            int num3 = 0;
            int num4 = fields.Length - 1;
            while (num3 <= num4)
            {
                var item = fields[num3];
                ColumnType suggestedType = TypeDetector.suggestColumnTypeWithConfig(DefaultScoreLimit(), DefaultScoreWeight(), (Morph.FSContracts.IField)item);
                List<Morph.FSContracts.Field> value = null;

                // TryGetValue keeps unsupported suggestions out instead of adding new keys to the
                // dictionary.
                if (dictionary.TryGetValue(suggestedType, out value))
                {
                    value.Add(item);
                }
                num3++;
            }

            return dictionary;
        }

        /// <summary>
        /// Example: groupFields A and B are detected as types X and Y, and groupMatchedFields C is
        /// detected as X. Only X has fields on both sides, so the result is the single pair (X,
        /// MatchGroup([A], [C])). An empty array comes back when no type is shared.
        /// </summary>
        public static Tuple<ColumnType, MatchGroup>[] split(MatchGroup _arg1)
        {
            var keyedLeftFields = _arg1.groupMatchedFields;
            Morph.FSContracts.Field[] matchedFields = _arg1.groupFields;

            IDictionary<ColumnType, List<Morph.FSContracts.Field>> keyedFieldsByDataType = GroupFieldsByColumnType(matchedFields);
            IDictionary<ColumnType, List<Morph.FSContracts.Field>> matchedFieldsByDataType = GroupFieldsByColumnType(keyedLeftFields);

            // Choose walks the buckets built from groupFields and keeps only the Some results from
            // the selector.
            IEnumerable<Tuple<ColumnType, MatchGroup>> source = SeqModule.Choose(new MatchedGroupSelector(matchedFieldsByDataType), keyedFieldsByDataType);

            return SeqModule.ToArray(source);
        }

        [Serializable]
        internal sealed class MatchedGroupSelector : FSharpFunc<KeyValuePair<ColumnType, List<Morph.FSContracts.Field>>, FSharpOption<Tuple<ColumnType, MatchGroup>>>
        {
            public IDictionary<ColumnType, List<Morph.FSContracts.Field>> matchedFieldsByDataType;

            [DebuggerNonUserCode]
            internal MatchedGroupSelector(IDictionary<ColumnType, List<Morph.FSContracts.Field>> _arg1)
            {
                matchedFieldsByDataType = _arg1;
            }

            /// <summary>
            /// Yields None when this type's groupFields bucket is empty, when the type is missing
            /// from the other dictionary, or when its groupMatchedFields bucket is empty. Otherwise
            /// the new MatchGroup takes the groupFields bucket first and the groupMatchedFields
            /// bucket second, both copied to arrays.
            /// </summary>
            public override FSharpOption<Tuple<ColumnType, MatchGroup>> Invoke(KeyValuePair<ColumnType, List<Morph.FSContracts.Field>> arg00)
            {
                ColumnType key = arg00.Key;
                List<Morph.FSContracts.Field> value = arg00.Value;
                if (value.Count == 0)
                {
                    return FSharpOption<Tuple<ColumnType, MatchGroup>>.None;
                }

                if (matchedFieldsByDataType.TryGetValue(key, out var value2))
                {
                    List<Morph.FSContracts.Field> list = value2;
                    if (list.Count != 0)
                    {
                        List<Morph.FSContracts.Field> list2 = list;
                        MatchGroup item2 = new MatchGroup(value.ToArray(), list2.ToArray());
                        return FSharpOption<Tuple<ColumnType, MatchGroup>>.Some(new Tuple<ColumnType, MatchGroup>(key, item2));
                    }
                }

                return FSharpOption<Tuple<ColumnType, MatchGroup>>.None;
            }
        }
    }
}
