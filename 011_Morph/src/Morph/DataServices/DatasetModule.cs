using System;
using Morph.FSContracts;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.DataServices
{
    /// <summary>
    /// Functions over the fields of a dataset. As in F# pipelines, the fields worked on come last:
    /// AppendFields(newFields, fields) gives fields followed by newFields. Names compare ordinally.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class DatasetModule
    {
        /// <summary>The dataset of no fields.</summary>
        public static Dataset empty { get; } = new Dataset();

        /// <summary>Rows of the fields: the first field's length, 0 for no fields.</summary>
        public static int length(Field[] fields) => fields.Length == 0 ? 0 : fields[0].Length;

        private static int IndexOf(string name, Field[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (string.Equals(fields[i].Name, name, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }

        private static Exception ColumnNotFound(string name) => new KeyNotFoundException(string.Format("Column '{0}' not found", name));

        /// <summary>The field of that name; a missing name throws.</summary>
        public static Field SelectField(string name, Field[] fields)
        {
            int index = IndexOf(name, fields);
            if (index < 0)
            {
                throw ColumnNotFound(name);
            }
            return fields[index];
        }

        /// <summary>The field of that name; a missing name throws, naming the column.</summary>
        public static Field TrySelectField(string name, Field[] fields) => SelectField(name, fields);

        /// <summary>The named fields in the order of names; a missing name throws.</summary>
        public static Field[] SelectFields(IEnumerable<string> names, Field[] fields)
            => names.Select(name => SelectField(name, fields)).ToArray();

        /// <summary>The named fields that exist, in the order of names; missing names are left out.</summary>
        public static Field[] TrySelectFields(IEnumerable<string> names, Field[] fields)
        {
            var result = new List<Field>();
            foreach (string name in names)
            {
                int index = IndexOf(name, fields);
                if (index >= 0)
                {
                    result.Add(fields[index]);
                }
            }
            return result.ToArray();
        }

        /// <summary>The fields without the one of that name (unchanged when there is none).</summary>
        public static Field[] RemoveField(string name, Field[] fields)
            => fields.Where(f => !string.Equals(f.Name, name, StringComparison.Ordinal)).ToArray();

        /// <summary>fields followed by field.</summary>
        public static Field[] AppendField(Field field, Field[] fields) => AppendFields(new[] { field }, fields);

        /// <summary>fields followed by newFields.</summary>
        public static Field[] AppendFields(Field[] newFields, Field[] fields)
        {
            var result = new Field[fields.Length + newFields.Length];
            Array.Copy(fields, result, fields.Length);
            Array.Copy(newFields, 0, result, fields.Length, newFields.Length);
            return result;
        }

        /// <summary>
        /// newFields placed at the position of the field at index: that field is dropped, or kept
        /// before them when keepOriginal.
        /// </summary>
        public static Field[] InsertFields(Field[] newFields, int index, bool keepOriginal, Field[] fields)
        {
            var result = new List<Field>(fields.Length + newFields.Length);
            for (int i = 0; i < fields.Length; i++)
            {
                if (i == index)
                {
                    if (keepOriginal)
                    {
                        result.Add(fields[i]);
                    }
                    result.AddRange(newFields);
                }
                else
                {
                    result.Add(fields[i]);
                }
            }
            if (index >= fields.Length)
            {
                result.AddRange(newFields);
            }
            return result.ToArray();
        }

        /// <summary>The fields with the one of field's name replaced by field, in its place; a missing name throws.</summary>
        public static Field[] ReplaceField(Field field, Field[] fields)
        {
            int index = IndexOf(field.Name, fields);
            if (index < 0)
            {
                throw ColumnNotFound(field.Name);
            }
            var result = (Field[])fields.Clone();
            result[index] = field;
            return result;
        }

        /// <summary>
        /// fields with each field of the same name as one of replaced taken from replaced; every
        /// other field keeps its place and content.
        /// </summary>
        public static Field[] ReplaceFieldsIn(Field[] fields, Field[] replaced)
        {
            var result = (Field[])fields.Clone();
            foreach (Field field in replaced)
            {
                int index = IndexOf(field.Name, result);
                if (index >= 0)
                {
                    result[index] = field;
                }
            }
            return result;
        }

        /// <summary>The fields the proto columns built so far.</summary>
        public static Field[] FromProtoColumns(IProtoColumn[] columns) => Array.ConvertAll(columns, c => c.ToField());

        /// <summary>
        /// A hash of the cells of one row across the fields; equal rows hash alike, so rows with
        /// other hashes differ.
        /// </summary>
        public static int GetRowHash(int row, Field[] fields)
        {
            int hash = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                hash = (hash << 1) + fields[i][row].GetHashCode() + 631 * i;
            }
            return hash;
        }
    }
}
