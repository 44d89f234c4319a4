using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Catalog
{
    /// <summary>
    /// What a catalog call hands back to the action that made it: a Dataset of new fields, or
    /// Transparent, which keeps the action's input as it is; both carry the call's warnings.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class RetrievalResult
    {
        public static class Tags
        {
            public const int Dataset = 0;
            public const int Transparent = 1;
        }

        internal RetrievalResult()
        {
        }

        public abstract int Tag { get; }

        public bool IsDataset => Tag == Tags.Dataset;

        public bool IsTransparent => Tag == Tags.Transparent;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static RetrievalResult NewDataset(Field[] data, string[] warnings) => new Dataset(data, warnings);

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static RetrievalResult NewTransparent(string[] warnings) => new Transparent(warnings);

        /// <summary>
        /// A Dataset of one row: one field per (name, cell) pair, in the given order.
        /// </summary>
        public static RetrievalResult SingleRowDataset(IEnumerable<(string, Cell)> columns, string[] warnings)
        {
            var fields = new List<Field>();
            foreach (var (name, cell) in columns)
            {
                fields.Add(new Field(name, new ConstantColumn(1, cell)));
            }
            return NewDataset(fields.ToArray(), warnings);
        }

        [Serializable]
        public sealed class Dataset : RetrievalResult
        {
            internal readonly Field[] data;
            internal readonly string[] warnings;

            internal Dataset(Field[] data, string[] warnings)
            {
                this.data = data;
                this.warnings = warnings;
            }

            public override int Tag => Tags.Dataset;

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Field[] Data => data;

            [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
            public string[] Warnings => warnings;
        }

        [Serializable]
        public sealed class Transparent : RetrievalResult
        {
            internal readonly string[] warnings;

            internal Transparent(string[] warnings)
            {
                this.warnings = warnings;
            }

            public override int Tag => Tags.Transparent;

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public string[] Warnings => warnings;
        }
    }
}
