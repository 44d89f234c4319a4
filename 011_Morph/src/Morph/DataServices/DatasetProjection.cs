using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices
{
    /// <summary>
    /// A dataset seen through a vector of its rows: row i of the projection is row rows[i] of the
    /// source. Cells are read through the vector; the fields are built (once) only when asked for.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class DatasetProjection : IDataset
    {
        internal readonly int[] rows;
        internal readonly Dataset source;
        [NonSerialized]
        private Dataset projected;

        public DatasetProjection(int[] rows, Dataset source)
        {
            this.rows = rows;
            this.source = source;
        }

        private Dataset Projected(CancellationToken token)
        {
            Dataset result = projected;
            if (result == null)
            {
                result = new Dataset(DatasetModule.SelectRows(rows, token, source.Fields));
                projected = result;
            }
            return result;
        }

        public int Width => source.Width;

        public int Length => rows.Length;

        public Cell RefCell(int col, int row) => source.RefCell(col, rows[row]);

        public IField[] Fields => Array.ConvertAll(Projected(CancellationToken.None).Fields, f => (IField)f);

        public FSharpList<string> FieldNames => source.FieldNames;

        public FSharpOption<IField> FindField(string name)
        {
            FSharpOption<Field> found = Projected(CancellationToken.None).FindField(name);
            return found == null ? FSharpOption<IField>.None : FSharpOption<IField>.Some(found.Value);
        }

        public FSharpOption<ColumnProfile> GetProfile(string name, CancellationToken token) => Projected(token).GetProfile(name, token);

        public Field[] ToFields(CancellationToken token) => Projected(token).ToFields(token);

        public Field[] SelectFields(CancellationToken token, string[] names) => Projected(token).SelectFields(token, names);
    }
}
