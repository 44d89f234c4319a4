using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices
{
    public static partial class DatasetModule
    {
        /// <summary>A dataset of the fields.</summary>
        public static Dataset New(Field[] fields) => new Dataset(fields);

        /// <summary>The index of the field of that name; None when there is none.</summary>
        public static FSharpOption<int> FindFieldIndex(string name, Field[] fields)
        {
            int index = IndexOf(name, fields);
            return index < 0 ? FSharpOption<int>.None : FSharpOption<int>.Some(index);
        }

        /// <summary>Throws, naming the column, when a name is not among the fields.</summary>
        public static void CheckNames(IEnumerable<string> names, Field[] fields)
        {
            foreach (string name in names)
            {
                if (IndexOf(name, fields) < 0)
                {
                    throw ColumnNotFound(name);
                }
            }
        }

        /// <summary>The named fields in the order of names; a missing name throws.</summary>
        public static Field[] TrySelectOrderedFields(IEnumerable<string> names, Field[] fields) => SelectFields(names, fields);

        /// <summary>The fields without those named (names that are not there are ignored).</summary>
        public static Field[] RemoveFields(IEnumerable<string> names, Field[] fields)
        {
            HashSet<string> removed = new HashSet<string>(names, StringComparer.Ordinal);
            return fields.Where(field => !removed.Contains(field.Name)).ToArray();
        }

        /// <summary>The fields with field put first.</summary>
        public static Field[] PrependField(Field[] fields, Field field) => new[] { field }.Concat(fields).ToArray();

        /// <summary>The cells of one row, in field order.</summary>
        public static Cell[] GetRow(int row, Field[] fields) => Array.ConvertAll(fields, field => field[row]);

        /// <summary>The cell of the first row of the named column; Nothing when it has no rows.</summary>
        public static Cell GetFirstValue(string name, Field[] fields)
        {
            Field field = SelectField(name, fields);
            return field.Length == 0 ? Cell.Nothing : field[0];
        }

        /// <summary>True when every field has the length of the first.</summary>
        public static bool assertColumnLengths(Field[] fields) => fields.All(field => field.Length == fields[0].Length);

        /// <summary>Runs the computations in parallel and puts their fields side by side, in list order.</summary>
        public static Field[] RunSynchronously(FSharpList<FSharpAsync<Field[]>> computations)
        {
            Field[][] results = FSharpAsync.RunSynchronously(FSharpAsync.Parallel(computations), FSharpOption<int>.None, FSharpOption<CancellationToken>.None);
            return results.SelectMany(fields => fields).ToArray();
        }

        /// <summary>
        /// The rows of the datasets one below the other, in order. Columns are matched by name: the
        /// result has every name once, in the order it first appears; a dataset without a column
        /// gives Nothing in its rows. Each column keeps the MetaColumn of its first field. A name that
        /// stands more than once in a dataset (columns a driver left unnamed) is a column per
        /// occurrence, matched by its occurrence, so none of them is lost.
        /// </summary>
        public static Field[] appendMany(CancellationToken token, IEnumerable<Field[]> datasets)
        {
            Field[][] parts = datasets.ToArray();
            (string, int)[][] keys = parts.Select(NameOccurrences).ToArray();
            List<Field> firstFields = new List<Field>();
            List<(string, int)> firstKeys = new List<(string, int)>();
            HashSet<(string, int)> names = new HashSet<(string, int)>();
            for (int p = 0; p < parts.Length; p++)
            {
                for (int f = 0; f < parts[p].Length; f++)
                {
                    if (names.Add(keys[p][f]))
                    {
                        firstFields.Add(parts[p][f]);
                        firstKeys.Add(keys[p][f]);
                    }
                }
            }
            return firstFields.Select((first, k) =>
            {
                List<Cell> cells = new List<Cell>();
                for (int p = 0; p < parts.Length; p++)
                {
                    Field[] part = parts[p];
                    token.ThrowIfCancellationRequested();
                    int index = Array.IndexOf(keys[p], firstKeys[k]);
                    int rows = length(part);
                    for (int row = 0; row < rows; row++)
                    {
                        cells.Add(index < 0 ? Cell.Nothing : part[index][row]);
                    }
                }
                return new Field(first, Compression.compressCells(token, cells.ToArray()));
            }).ToArray();
        }

        /// <summary>Each field's name with how many fields of that name stand before it.</summary>
        private static (string, int)[] NameOccurrences(Field[] fields)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
            return fields.Select(field =>
            {
                counts.TryGetValue(field.Name, out int count);
                counts[field.Name] = count + 1;
                return (field.Name, count);
            }).ToArray();
        }
    }
}
