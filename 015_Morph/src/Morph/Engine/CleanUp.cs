/*
 * Clears cells in one column according to the CleanUp action's flags, and returns the dataset's
 * field list with that column replaced. cpa finds the named field and branches on its column kind.
 * A constant column is tested once with remapf. A compressed column is tested entry by entry
 * through remapn, which records any match in a shared FSharpRef. Row codes are rebuilt only when
 * something matched; otherwise the original field object is reused. Cancellation is checked per
 * vocabulary entry and per row.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.DataServices.Schema;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.Server.Sdk.ModelExtensions;
using System;
using System.Threading;

namespace Morph.Engine
{
    /// <summary>
    /// Module for CleanUp action evaluation.
    /// </summary>
    static internal class CleanUp
    {
        /// <summary>
        /// Returns true when the cell must be cleared. The checks run in a fixed order and the
        /// first match wins, so a Nothing cell counts as clearable before any flag is read. Tag 3
        /// is text, since it is cast to Cell.Text below; tags 4 and 0 are the ones tested for
        /// RemoveNumbers and RemoveErrors.
        /// </summary>
        internal static bool remapf(CleanUpAction a, Cell b)
        {
            if (b.Equals(Cell.Nothing))
            {
                return true;
            }
            bool num;
            if (a.RemoveNumbers)
            {
                num = (b.Tag == 4);
            }
            else
            {
                num = false;
            }
            if (num)
            {
                return true;
            }
            bool num1;
            if (a.RemoveAllButNumbers)
            {
                num1 = !(b.Tag == 4);
            }
            else
            {
                num1 = false;
            }
            if (num1)
            {
                return true;
            }
            bool num2;
            if (a.RemoveText)
            {
                num2 = (b.Tag == 3);
            }
            else
            {
                num2 = false;
            }
            if (num2)
            {
                return true;
            }
            bool num3;
            if (a.RemoveAllButText)
            {
                num3 = !(b.Tag == 3);
            }
            else
            {
                num3 = false;
            }
            if (num3)
            {
                return true;
            }
            bool num4;
            if (a.RemoveErrors)
            {
                num4 = (b.Tag == 0);
            }
            else
            {
                num4 = false;
            }
            if (num4)
            {
                return true;
            }
            bool num5;
            // The tag is checked before the cast, so only text cells reach it; an empty string or
            // one made only of spaces or tabs counts as whitespace-only.
            if (a.RemoveWhitespaceOnly && b.Tag == 3)
            {
                num5 = string.IsNullOrWhiteSpace(((Cell.Text)b).Item);
            }
            else
            {
                num5 = false;
            }
            if (num5)
            {
                return true;
            }
            // With RemoveSelectedParticularValues, a cell is cleared when it is in Values;
            // otherwise it is cleared when it is not. Example with Values {"a"}: selected mode
            // clears "a" and keeps "b", and the other mode does the reverse.
            if (a.RemoveParticularValues)
            {
                if (a.RemoveSelectedParticularValues && a.Values.Contains(b))
                {
                    return true;
                }
                if (a.RemoveSelectedParticularValues)
                {
                    return false;
                }
                return !a.Values.Contains(b);
            }
            return false;
        }

        /// <summary>
        /// Tests the vocabulary entry that row code idx + 1 points to; slot 0 is skipped because
        /// code 0 is what cpa writes for cleared rows. anyChanged only ever moves from false to
        /// true.
        /// </summary>
        internal static bool remapn(CleanUpAction a, CancellationToken token, CompressedColumn compressedColumn, FSharpRef<bool> anyChanged, int idx)
        {
            token.ThrowIfCancellationRequested();
            bool fn = remapf(a, compressedColumn.Vocabulary[idx + 1]);
            if (fn)
            {
                anyChanged.contents = true;
            }
            return fn;
        }

        internal static Field[] cpa(EvaluationContext context, CleanUpAction action)
        {
            Tuple<Dataset, Field[], int> def = action.Properties;
            int rows = def.Item3;
            Field[] fields = def.Item2;
            CancellationToken token = context.CancellationToken;

            Field field = DatasetModule.TrySelectField(action.ColumnName, fields);

            Field modifiedField;
            ColumnBase columnBase = field.Column;
            if (columnBase is ConstantColumn)
            {
                ConstantColumn constantColumn = (ConstantColumn)columnBase;

                // we need to check the constant value
                if (remapf(action, constantColumn.Constant))
                {
                    // A matching constant becomes an all-Nothing constant column with the same row
                    // count, name and metadata.
                    modifiedField = new Field(field.Name, new ConstantColumn(rows, Cell.Nothing), field.MetaColumn);

                }
                else
                {
                    // no change so reuse the original
                    modifiedField = field;
                }
            }
            else if (columnBase is CompressedColumn)
            {
                CompressedColumn compressedColumn = (CompressedColumn)columnBase;

                FSharpRef<bool> anyChanged = new FSharpRef<bool>(false);
                // i1 counts the vocabulary entries after slot 0; an empty vocabulary gives -1 and
                // is rejected.
                int i1 = compressedColumn.Vocabulary.Length - 1;
                if (i1 < 0)
                {
                    object[] args = new object[] { LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "i1", i1 };
                    string message = string.Format("{0} ({1} = {2})", args);
                    throw new ArgumentException(message, "i1");
                }

                // clear_index[k] says whether row code k + 1 must be cleared. Example: vocabulary
                // [slot0, "a", " ", "b"] with RemoveWhitespaceOnly gives [false, true, false].
                bool[] clear_index = new bool[i1];
                int ri = 0;
                while (ri < clear_index.Length)
                {
                    clear_index[ri] = remapn(action, token, compressedColumn, anyChanged, ri);
                    ri = ri + 1;
                }

                bool[] tmp_3 = clear_index;
                if (anyChanged.contents)
                {
                    // Each row keeps its code unless the code is 0 or points to a cleared entry,
                    // in which case it becomes 0. Continuing the example, codes [1, 2, 0, 3]
                    // become [1, 0, 0, 3]; the vocabulary itself is kept as is.
                    CompressedBitArray vector = ColumnVector.init(false, compressedColumn.Vocabulary.Length - 1, rows, FSharpFunc<int, int>.FromConverter((int idx) =>
                    {
                        token.ThrowIfCancellationRequested();
                        if (compressedColumn.Vector[idx] == 0 || tmp_3[compressedColumn.Vector[idx] - 1])
                        {
                            return 0;
                        }
                        return compressedColumn.Vector[idx];
                    }));
                    string fst = field.Name;
                    Cell[] snd = compressedColumn.Vocabulary;
                    CompressedBitArray trd = vector;
                    bool fh;
                    // Inside this branch anyChanged is true, so the new column is always flagged
                    // as holding Nothing.
                    if (compressedColumn.HasNothing)
                    {
                        fh = true;
                    }
                    else
                    {
                        fh = anyChanged.contents;
                    }
                    modifiedField = new Field(fst, new CompressedColumn(snd, trd, fh, false), field.MetaColumn);

                }
                else
                {
                    modifiedField = field;
                }
            }
            else
            {
                modifiedField = Helper.systemfail<Field>("Unknown case");
            }

            // The rebuilt or reused field goes with the full list to
            // DatasetModule.ReplaceFieldsIn, which gives the returned array.
            return DatasetModule.ReplaceFieldsIn(fields, new Field[] { modifiedField });
        }
    }
}
