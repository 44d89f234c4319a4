/*
 * Builds the pieces that turn raw rows into columns, each one an F# function object working on
 * ProtoColumn. CellVocabularyAssigner walks the cells and gives each distinct non-Nothing cell a
 * vocabulary index. It keeps those indices in the column's dictCell and records each row's index
 * in a shared remap array, which RemapIndexFunction later reads back. The vocabulary writers
 * invert a value-to-index dictionary into a Cell array ordered by index. The column adders feed
 * one value per column index into ProtoColumn.AddObject or AddParse, ColumnToFieldConverter
 * finishes a column through ToField, and the factories create int-keyed dictionaries of index
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace ColumnBuilders
{
    internal static class VocabularyBuilders
    {
        /// <summary>
        /// Shares state with the ProtoColumn it holds: dictCell maps each distinct cell to its
        /// index, and currentVocabularyIndex is the next unused index. Because of this, the order
        /// of Invoke calls decides the numbering.
        /// </summary>
        [Serializable]
        internal sealed class CellVocabularyAssigner : OptimizedClosures.FSharpFunc<int, Cell, Unit>
        {
            public ProtoColumn @this;

            public CancellationToken token;

            public int[] remap;

            [DebuggerNonUserCode]
            internal CellVocabularyAssigner(ProtoColumn _this, CancellationToken token, int[] remap)
            {
                this.@this = _this;
                this.token = token;
                this.remap = remap;
            }

            public override Unit Invoke(int rowIdx, Cell cell)
            {
                // Cancellation is checked once per cell, before any state changes, so a cancelled
                // run leaves the dictionary and counter matching the rows already handled.
                this.token.ThrowIfCancellationRequested();
                Cell nothing = Cell.Nothing;
                // Nothing cells get no vocabulary entry, and their remap slot keeps whatever it
                // held before.
                if (!cell.Equals(nothing, LanguagePrimitives.GenericEqualityComparer))
                {
                    int num = 0;
                    bool flag = this.@this.dictCell.TryGetValue(cell, out num);
                    int num2 = num;
                    // Example: if the counter starts at 1 with an empty dictionary, cells A, B, A
                    // on rows 0 to 2 give remap values 1, 2, 1 and leave the counter at 3.
                    if (flag)
                    {
                        this.remap[rowIdx] = num2;
                    }
                    else
                    {
                        // A new cell takes the current counter as its index before the counter
                        // advances, so indices stay dense and each is used once.
                        this.remap[rowIdx] = this.@this.currentVocabularyIndex;
                        this.@this.dictCell.Add(cell, this.@this.currentVocabularyIndex);
                        this.@this.currentVocabularyIndex++;
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the vocabulary index recorded for a position. Position 0 always yields 0 without
        /// reading remap. Example: with remap [7, 4, 9], inputs 0, 1, 2 give 0, 4, 9.
        /// </summary>
        [Serializable]
        internal sealed class RemapIndexFunction : FSharpFunc<int, int>
        {
            public int[] remap;

            [DebuggerNonUserCode]
            internal RemapIndexFunction(int[] remap)
            {
                this.remap = remap;
            }

            public override int Invoke(int remapIdx)
            {
                if (remapIdx == 0)
                {
                    return 0;
                }
                return this.remap[remapIdx];
            }
        }

        /// <summary>
        /// Sets vocabulary[index] to the key, turning a value-to-index map into an array. The array
        /// must reach the largest index or the write throws, and slots that no pair names keep
        /// their previous contents.
        /// </summary>
        [Serializable]
        internal sealed class CellEntryWriter : FSharpFunc<KeyValuePair<Cell, int>, Unit>
        {
            public Cell[] vocabulary;

            [DebuggerNonUserCode]
            internal CellEntryWriter(Cell[] vocabulary)
            {
                this.vocabulary = vocabulary;
            }

            public override Unit Invoke(KeyValuePair<Cell, int> pair)
            {
                this.vocabulary[pair.Value] = pair.Key;
                return null;
            }
        }

        /// <summary>
        /// Same inversion for decimal keys, with each one wrapped in a Number cell.
        /// </summary>
        [Serializable]
        internal sealed class NumberVocabularyWriter : FSharpFunc<KeyValuePair<decimal, int>, Unit>
        {
            public Cell[] vocabulary;

            [DebuggerNonUserCode]
            internal NumberVocabularyWriter(Cell[] vocabulary)
            {
                this.vocabulary = vocabulary;
            }

            public override Unit Invoke(KeyValuePair<decimal, int> pair)
            {
                this.vocabulary[pair.Value] = Cell.NewNumber(pair.Key);
                return null;
            }
        }

        /// <summary>
        /// Same inversion for boolean keys, with each one wrapped in a Boolean cell.
        /// </summary>
        [Serializable]
        internal sealed class BooleanVocabularyWriter : FSharpFunc<KeyValuePair<bool, int>, Unit>
        {
            public Cell[] vocabulary;

            [DebuggerNonUserCode]
            internal BooleanVocabularyWriter(Cell[] vocabulary)
            {
                this.vocabulary = vocabulary;
            }

            public override Unit Invoke(KeyValuePair<bool, int> pair)
            {
                this.vocabulary[pair.Value] = Cell.NewBoolean(pair.Key);
                return null;
            }
        }

        /// <summary>
        /// Same inversion for string keys, producing Text cells; ErrorVocabularyWriter takes the
        /// same key shape but produces Error cells, so the choice of writer decides the Cell case.
        /// </summary>
        [Serializable]
        internal sealed class TextVocabularyWriter : FSharpFunc<KeyValuePair<string, int>, Unit>
        {
            public Cell[] vocabulary;

            [DebuggerNonUserCode]
            internal TextVocabularyWriter(Cell[] vocabulary)
            {
                this.vocabulary = vocabulary;
            }

            public override Unit Invoke(KeyValuePair<string, int> pair)
            {
                this.vocabulary[pair.Value] = Cell.NewText(pair.Key);
                return null;
            }
        }

        [Serializable]
        internal sealed class ErrorVocabularyWriter : FSharpFunc<KeyValuePair<string, int>, Unit>
        {
            public Cell[] vocabulary;

            [DebuggerNonUserCode]
            internal ErrorVocabularyWriter(Cell[] vocabulary)
            {
                this.vocabulary = vocabulary;
            }

            public override Unit Invoke(KeyValuePair<string, int> pair)
            {
                this.vocabulary[pair.Value] = Cell.NewError(pair.Key);
                return null;
            }
        }
    }

    internal static class ColumnAdders
    {
        /// <summary>
        /// Adds the object at position i of one row to the matching column. Positions past the
        /// row's length pass null, so short rows are padded instead of throwing.
        /// </summary>
        [Serializable]
        internal sealed class ObjectColumnAdder : OptimizedClosures.FSharpFunc<int, ProtoColumn, Unit>
        {
            public object[] cells;

            public bool convertEmptyStringToNothing;

            [DebuggerNonUserCode]
            internal ObjectColumnAdder(object[] cells, bool convertEmptyStringToNothing)
            {
                this.cells = cells;
                this.convertEmptyStringToNothing = convertEmptyStringToNothing;
            }

            public override Unit Invoke(int i, ProtoColumn protoColumn)
            {
                ProtoColumn protoColumn2 = protoColumn;
                object obj;
                if (i < this.cells.Length)
                {
                    obj = this.cells[i];
                }
                else
                {
                    obj = null;
                }
                protoColumn2.AddObject(obj, this.convertEmptyStringToNothing);
                return null;
            }
        }

        /// <summary>
        /// vector[i] selects which entry of values belongs to column i, and a position past
        /// values.Count passes null. Example: values ["a", "b"] with vector [1, 5] sends "b" to
        /// column 0 and null to column 1. The culture and separator are passed unchanged to
        /// AddParse.
        /// </summary>
        [Serializable]
        internal sealed class ParsedColumnAdder : OptimizedClosures.FSharpFunc<int, ProtoColumn, Unit>
        {
            public List<string> values;

            public int[] vector;

            public CultureInfo culture;

            public char separatorChar;

            [DebuggerNonUserCode]
            internal ParsedColumnAdder(List<string> values, int[] vector, CultureInfo culture, char separatorChar)
            {
                this.values = values;
                this.vector = vector;
                this.culture = culture;
                this.separatorChar = separatorChar;
            }

            public override Unit Invoke(int i, ProtoColumn protoColumn)
            {
                int num = this.vector[i];
                ProtoColumn protoColumn2 = protoColumn;
                string value;
                if (num < this.values.Count)
                {
                    value = this.values[num];
                }
                else
                {
                    value = null;
                }
                protoColumn2.AddParse(value, this.culture, this.separatorChar);
                return null;
            }
        }

        /// <summary>
        /// Holds no state; it only calls ToField on the column it is given.
        /// </summary>
        [Serializable]
        internal sealed class ColumnToFieldConverter : FSharpFunc<ProtoColumn, Field>
        {
            [DebuggerNonUserCode]
            internal ColumnToFieldConverter()
            {
            }

            public override Field Invoke(ProtoColumn protoColumn)
            {
                return protoColumn.ToField();
            }
        }
    }

    internal static class DictionaryFactories
    {
        /// <summary>
        /// Returns a new empty dictionary on every call, so each caller owns its own map from int
        /// keys to index lists.
        /// </summary>
        [Serializable]
        internal sealed class EmptyDictionaryFactory : FSharpFunc<Unit, Dictionary<int, List<int>>>
        {
            [DebuggerNonUserCode]
            internal EmptyDictionaryFactory()
            {
            }

            public override Dictionary<int, List<int>> Invoke(Unit unitArg1)
            {
                return new Dictionary<int, List<int>>();
            }
        }

        /// <summary>
        /// Same as the empty factory, but pre-sized to the given capacity; a negative capacity
        /// makes the Dictionary constructor throw.
        /// </summary>
        [Serializable]
        internal sealed class SizedDictionaryFactory : FSharpFunc<int, Dictionary<int, List<int>>>
        {
            [DebuggerNonUserCode]
            internal SizedDictionaryFactory()
            {
            }

            public override Dictionary<int, List<int>> Invoke(int capacity)
            {
                return new Dictionary<int, List<int>>(capacity);
            }
        }
    }
}
