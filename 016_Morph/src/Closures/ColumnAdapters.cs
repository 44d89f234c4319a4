/*
 * Closures that fill ProtoColumn instances row by row, each called with an (index, column) pair.
 * Both adders translate the index through an int array into a position in a value list. A position
 * past the list's end supplies null or default(T) instead of throwing. ParseColumnClosure hands
 * string entries to AddParse with a fixed culture and separator. GenericAdderClosure hands typed
 * entries, plus the translated position, to a caller-supplied action. ToFieldClosure turns a
 * column into its Field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Closures
{
    internal static class ColumnAdapters
    {
        [Serializable]
        internal sealed class ParseColumnClosure : OptimizedClosures.FSharpFunc<int, ProtoColumn, Unit>
        {
            public List<string> values;

            public int[] vector;

            public CultureInfo culture;

            public char separatorChar;

            [DebuggerNonUserCode]
            internal ParseColumnClosure(List<string> values, int[] vector, CultureInfo culture, char separatorChar)
            {
                this.values = values;
                this.vector = vector;
                this.culture = culture;
                this.separatorChar = separatorChar;
            }

            public override Unit Invoke(int index, ProtoColumn column)
            {
                // For example, with vector {2, 5} and three values, index 0 reads values[2], while
                // index 1 maps to position 5 and takes the null branch.
                int num = this.vector[index];
                ProtoColumn protoColumn = column;
                string entry;
                if (num < this.values.Count)
                {
                    entry = this.values[num];
                }
                else
                {
                    entry = null;
                }

                protoColumn.AddParse(entry, this.culture, this.separatorChar);
                // F# represents the unit value as null, so returning null completes the Unit-typed
                // call.
                return null;
            }
        }

        [Serializable]
        internal sealed class GenericAdderClosure<T> : OptimizedClosures.FSharpFunc<int, ProtoColumn, Unit>
        {
            public IList<T> values;

            public Action<T, int, ProtoColumn> adder;

            public int[] vector;

            [DebuggerNonUserCode]
            internal GenericAdderClosure(IList<T> values, Action<T, int, ProtoColumn> adder, int[] vector)
            {
                this.values = values;
                this.adder = adder;
                this.vector = vector;
            }

            public override Unit Invoke(int index, ProtoColumn column)
            {
                int num = this.vector[index];
                Action<T, int, ProtoColumn> action = this.adder;
                T entry;
                if (num < this.values.Count)
                {
                    entry = this.values[num];
                }
                else
                {
                    // default(T) is null for reference types and zero for numeric ones, such as 0
                    // for int.
                    T local = default(T);
                    entry = local;
                }

                // The adder gets the translated position rather than the incoming index, even when
                // that position lies past the end of the list.
                action.Invoke(entry, num, column);
                return null;
            }
        }

        [Serializable]
        internal sealed class ToFieldClosure : FSharpFunc<ProtoColumn, Field>
        {
            [DebuggerNonUserCode]
            internal ToFieldClosure()
            {
            }

            public override Field Invoke(ProtoColumn column)
            {
                return column.ToField();
            }
        }
    }
}
