/*
 * Gives the three payload cases (dataset reference, scalar, record) structural hashing and
 * equality, so payloads compare by content rather than by reference. Both methods branch on the
 * concrete case. GetPayloadHash seeds a running value with a per-case number and folds in each
 * field. PayloadEquals first requires matching tags and then compares the same fields pairwise.
 * Record items go through F# generic hashing and equality with the caller's comparer, so equal
 * payloads hash alike only when both methods get consistent comparers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
namespace App.Connectors
{
    internal static class ComputationResultPayloadEquality
    {
        /// <summary>
        /// Each field is mixed in as constant + (fieldHash + ((num &lt;&lt; 6) + (num &gt;&gt;
        /// 2))), so both the seed and the order of the fields change the result.
        /// </summary>
        internal static int GetPayloadHash(IEqualityComparer comp, ComputationResultSuccessPayload @this, Unit unitVar)
        {
            var num = 0;
            switch (@this)
            {
                case ComputationResultSuccessPayload.DatasetRef datasetRef:
                {
                    // The seed 1 sets DatasetRef apart from the other cases, whose seeds are 2 and
                    // 3. Example with cols = 3: num becomes -1640531527 + (3 + (64 + 0)) =
                    // -1640531460, and then rows, table name and result id are mixed in.
                    num = 1;
                    num = -1640531527 + (datasetRef._cols + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (datasetRef._rows + ((num << 6) + (num >> 2)));
                    var num2 = -1640531527;
                    var text = datasetRef._tableName;
                    int hashCode;
                    // A null string adds 0, so a null field mixes the same way as a string whose
                    // hash is 0, and it throws no exception.
                    if (text == null)
                    {
                        hashCode = 0;
                    }
                    else
                    {
                        hashCode = text.GetHashCode();
                    }

                    num = num2 + (hashCode + ((num << 6) + (num >> 2)));
                    var num3 = -1640531527;
                    text = datasetRef._resultId;
                    int hashCode2;
                    if (text == null)
                    {
                        hashCode2 = 0;
                    }
                    else
                    {
                        hashCode2 = text.GetHashCode();
                    }

                    num = num3 + (hashCode2 + ((num << 6) + (num >> 2)));
                    return num;
                }

                case ComputationResultSuccessPayload.Scalar scalar:
                {
                    // Example with a null value: num = -1640531527 + (0 + (128 + 0)) =
                    // -1640531399.
                    num = 2;
                    var num4 = -1640531527;
                    var text = scalar._value;
                    int hashCode3;
                    if (text == null)
                    {
                        hashCode3 = 0;
                    }
                    else
                    {
                        hashCode3 = text.GetHashCode();
                    }

                    num = num4 + (hashCode3 + ((num << 6) + (num >> 2)));
                    return num;
                }

                case ComputationResultSuccessPayload.Record record:
                    num = 3;
                    // The items are hashed through the supplied comparer, so the result depends on
                    // how that comparer treats the elements.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, record._items) + ((num << 6) + (num >> 2)));
                    return num;
                default:
                    // Any other case hashes to its tag alone, with no field mixing.
                    return @this._tag;
            }
        }

        internal static bool PayloadEquals(ComputationResultSuccessPayload @this, ComputationResultSuccessPayload obj, IEqualityComparer comp, Unit unitVar)
        {
            // A null obj is never equal; @this itself is not null-checked.
            if (obj != null)
            {
                var num = @this._tag;
                var num2 = obj._tag;
                // Different tags mean different cases, so the comparison stops here before any
                // cast.
                if (num == num2)
                {
                    switch (@this)
                    {
                        case ComputationResultSuccessPayload.DatasetRef datasetRef:
                        {
                            // The cast assumes that equal tags mean obj is the same case as @this.
                            var datasetRef2 = (ComputationResultSuccessPayload.DatasetRef)obj;
                            // Fields are checked in turn and the first mismatch returns false;
                            // string.Equals treats two nulls as equal.
                            if (string.Equals(datasetRef._resultId, datasetRef2._resultId))
                            {
                                if (string.Equals(datasetRef._tableName, datasetRef2._tableName))
                                {
                                    if (datasetRef._rows == datasetRef2._rows)
                                    {
                                        return datasetRef._cols == datasetRef2._cols;
                                    }

                                    return false;
                                }

                                return false;
                            }

                            return false;
                        }

                        case ComputationResultSuccessPayload.Scalar scalar:
                        {
                            var scalar2 = (ComputationResultSuccessPayload.Scalar)obj;
                            return string.Equals(scalar._value, scalar2._value);
                        }

                        case ComputationResultSuccessPayload.Record record:
                        {
                            var record2 = (ComputationResultSuccessPayload.Record)obj;
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, record._items, record2._items);
                        }

                        default:
                            // Any other case has no fields to compare, so a matching tag is
                            // enough.
                            return true;
                    }
                }

                return false;
            }

            return false;
        }
    }
}
