using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A table: its fields side by side, each of the same length. Width counts the fields and
    /// Length the rows (0 for a dataset of no fields).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Dataset : IDataset
    {
        internal readonly Field[] fields;

        public Dataset(Field[] fields)
        {
            this.fields = fields ?? throw new ArgumentNullException(nameof(fields));
        }

        public Dataset(IEnumerable<Field> fields)
            : this(fields.ToArray())
        {
        }

        /// <summary>A dataset of the same fields.</summary>
        public Dataset(Dataset dataset)
            : this((Field[])dataset.fields.Clone())
        {
        }

        /// <summary>A dataset of no fields.</summary>
        public Dataset()
            : this(Array.Empty<Field>())
        {
        }

        public Field[] Fields => fields;

        public int Width => fields.Length;

        public int Length => fields.Length == 0 ? 0 : fields[0].Length;

        /// <summary>True when the dataset has no row (a dataset of no field has none).</summary>
        public bool IsEmpty => Length == 0;

        public FSharpList<string> FieldNames => ListModule.OfArray(Array.ConvertAll(fields, f => f.Name));

        /// <summary>The cell at column col (a field index) and row.</summary>
        public Cell RefCell(int col, int row) => fields[col][row];

        /// <summary>The first field of that name (ordinal comparison), or None.</summary>
        public FSharpOption<Field> FindField(string name)
        {
            foreach (var field in fields)
            {
                if (string.Equals(field.Name, name, StringComparison.Ordinal))
                {
                    return FSharpOption<Field>.Some(field);
                }
            }
            return FSharpOption<Field>.None;
        }

        /// <summary>The index of the first field of that name, or None.</summary>
        public FSharpOption<int> FindFieldIndex(string name)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (string.Equals(fields[i].Name, name, StringComparison.Ordinal))
                {
                    return FSharpOption<int>.Some(i);
                }
            }
            return FSharpOption<int>.None;
        }

        /// <summary>The index of the first field of that name; a missing name throws KeyNotFoundException.</summary>
        public int GetFieldIndex(string name)
        {
            FSharpOption<int> found = FindFieldIndex(name);
            if (found == null)
            {
                throw new KeyNotFoundException(string.Format("Column '{0}' not found", name));
            }
            return found.Value;
        }

        /// <summary>The field of that name; a missing name throws KeyNotFoundException.</summary>
        public Field GetField(string name)
        {
            FSharpOption<Field> found = FindField(name);
            if (found == null)
            {
                throw new KeyNotFoundException(string.Format("Column '{0}' not found", name));
            }
            return found.Value;
        }

        /// <summary>The profile of the named field's column, or None when no field has that name.</summary>
        public FSharpOption<ColumnProfile> GetProfile(string name, CancellationToken token)
        {
            FSharpOption<Field> found = FindField(name);
            if (found == null)
            {
                return FSharpOption<ColumnProfile>.None;
            }
            return FSharpOption<ColumnProfile>.Some(found.Value.GetProfile(token));
        }

        /// <summary>A copy of the fields array.</summary>
        public Field[] ToFields(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return (Field[])fields.Clone();
        }

        /// <summary>The named fields, in the order of names; a missing name throws.</summary>
        public Field[] SelectFields(CancellationToken token, string[] names)
        {
            var result = new Field[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                result[i] = GetField(names[i]);
            }
            return result;
        }

        IField[] IDataset.Fields => fields;

        FSharpOption<IField> IDataset.FindField(string name)
        {
            FSharpOption<Field> found = FindField(name);
            return found == null ? FSharpOption<IField>.None : FSharpOption<IField>.Some(found.Value);
        }
    }
}
