/*
 * Supplies the pieces of the Subfield action. Options is an immutable value with structural
 * equality that holds the column name, the separator and the quoting flag. subfieldField copies a
 * field row by row through an index array. The entry point packs the action's settings into
 * Options, adds a function that rebuilds a field through the action, and hands both, with the
 * cancellation token and the dataset, to the four-argument subfield overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.Engine.Types;
using Morph.FSContracts;
using CS = Morph.CSContracts.Actions;

namespace Morph.Engine
{
    /// <summary>
    /// "Subfield" action implementation.
    /// </summary>
    static partial class Subfield {

        #region Support

        /// <summary>
        /// Two instances are equal when name, separator and IgnoreQuoting all match, and equal
        /// instances hash alike, so Options can serve as a key.
        /// </summary>
        [Serializable]
        internal sealed class Options : IEquatable<Options>, IStructuralEquatable {
            internal Options(string name, TextSeparator separator, bool ignoreQuoting) {
                this.Name = name;
                this.Separator = separator;
                this.IgnoreQuoting = ignoreQuoting;
            }
            internal string Name { get; }
            internal TextSeparator Separator { get; }
            internal bool IgnoreQuoting { get; }

            #region Boilerplate

            /// <summary>
            /// %+A renders the object with F# structured formatting, including its non-public
            /// members.
            /// </summary>
            public override string ToString() {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<Options, string>, Microsoft.FSharp.Core.Unit, string, string, Options>("%+A")).Invoke(this);
            }

            public override int GetHashCode() {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public int GetHashCode(IEqualityComparer comp) {
                if (this == null) {
                    return 0;
                } else {
                    var num = 0;
                    // Fields are folded in the order IgnoreQuoting, Separator, Name, and each is
                    // mixed with shifted copies of the running value. For example, with
                    // IgnoreQuoting true the first step gives -1640531527 + 1 = -1640531526.
                    num = -1640531527 + ((this.IgnoreQuoting ? 1 : 0) + (num << 6) +  (num >> 2));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TextSeparator>(comp, this.Separator) + (num << 6) + (num >> 2));
                    // A null Name contributes 0, which fits Equals, where two null names compare
                    // equal.
                    num = -1640531527 + ((this.Name != null ? this.Name.GetHashCode() : 0) + (num << 6) + (num >> 2));
                    return num;
                }
            }

            public override bool Equals(object obj) {
                // Any object that is not an Options becomes null here, and the typed Equals
                // returns false for it.
                return Equals(obj as Options);
            }

            public bool Equals(object obj, IEqualityComparer comp) {
                if (this != null) {
                    var other = obj as Options;
                    if (other != null) {
                        // The supplied comparer is used only for Separator; Name is compared with
                        // ordinal string equality.
                        if (this.Name == other.Name && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.Separator, other.Separator)) {
                            return this.IgnoreQuoting == other.IgnoreQuoting;
                        }
                        return false;
                    } else {
                        return false;
                    }
                } else {
                    return obj == null;
                }
            }

            public bool Equals(Options obj) {
                if (this != null) {
                    if (obj != null) {
                        // Separator is compared here with F# ER equality rather than a supplied
                        // comparer.
                        if (this.Name == obj.Name && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.Separator, obj.Separator)) {
                            return this.IgnoreQuoting == obj.IgnoreQuoting;
                        }
                        return false;
                    } else {
                        return false;
                    }
                } else {
                    return obj == null;
                }
            }
            #endregion 
        }

        #endregion

        /// <summary>
        /// Builds a field of newLength rows in which row i holds source row indexArr[i]. For
        /// example, indexArr {4, 0} with newLength 2 gives rows 4 and 0 of the source. indexArr
        /// needs at least newLength entries, each a valid source index.
        /// </summary>
        internal static Field subfieldField(CancellationToken token, int[] indexArr, int newLength, Field sourceField) {
            var protoColumn = sourceField.Column;
            if(protoColumn is CompressedColumn csc) {
                // The vocabulary is shared unchanged and only the code vector is rebuilt, with
                // cancellation checked on every element.
                var newCompVector = ColumnVector.init(
                    csc.IsVocabularyExact,
                    csc.Vocabulary.Length - 1,
                    newLength, 
                    FSharpFunc<int, int>.FromConverter(i => {
                        token.ThrowIfCancellationRequested();
                        return csc.Vector[indexArr[i]];
                    })
                );
                var newCompColumn = new CompressedColumn(
                    csc.Vocabulary,
                    newCompVector,
                    csc.HasNothing,
                    csc.IsVocabularyExact
                );
                return new Field(sourceField.Name, newCompColumn, sourceField.MetaColumn);
            }
            if(protoColumn is ConstantColumn cc) {
                // A constant column holds the same value on every row, so only its length changes.
                var newConstColumn = new ConstantColumn(newLength, cc.Constant);
                return new Field(sourceField.Name, newConstColumn, sourceField.MetaColumn);
            }
            return Helper.systemfail<Field>(" ");
        }

        /// <summary>
        /// "Subfield" action implementation.
        /// </summary>
        internal static Field[] subfield(EvaluationContext cx, CS.SubfieldAction act) {
            var props = act.Properties;
            var metaDs = props.Item1;
            var options = new Options(act.ColumnName, act.Separator, act.IgnoreQuoting);
            // The rebuild function keeps the field's name and column and passes null for the
            // remaining NewField arguments.
            var subfieldedOldField = FSharpFunc<Field, Field>.FromConverter(field => act.NewField(field.Name, field.Column, null, null, null));

            return subfield(cx.CancellationToken, metaDs, options, subfieldedOldField);
        }
    }
}
