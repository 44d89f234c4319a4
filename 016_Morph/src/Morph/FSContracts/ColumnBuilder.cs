using System;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Builds a column from cells added one row at a time; the cells are kept compressed as a
    /// ProtoColumn keeps them, so ToColumn gives a compressed column with an exact vocabulary.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ColumnBuilder
    {
        internal readonly ProtoColumn proto;

        public ColumnBuilder(string name)
        {
            proto = new ProtoColumn(name);
        }

        /// <summary>A builder whose column keeps the given column metadata.</summary>
        public ColumnBuilder(string name, MetaColumn metaColumn)
        {
            proto = new ProtoColumn(name, metaColumn);
        }

        /// <summary>A builder of no name, presized for capacity rows.</summary>
        public ColumnBuilder(int capacity)
        {
            proto = new ProtoColumn(string.Empty, new MetaColumn(string.Empty), FSharpOption<int>.Some(capacity));
        }

        public string Name => proto.Name;

        /// <summary>Rows added so far.</summary>
        public int Length => proto.Length;

        public void Add(Cell cell) => proto.Add(cell);

        public void AddNothing() => proto.AddNothing();

        /// <summary>Adds every row of the column, in order, after the rows already added.</summary>
        public void AddColumn(CancellationToken token, ColumnBase column)
        {
            int length = column.Length;
            for (int i = 0; i < length; i++)
            {
                if ((i & 0xFFFF) == 0)
                    token.ThrowIfCancellationRequested();
                proto.Add(column.GetItem(i));
            }
        }

        /// <summary>Adds count rows of Nothing, to line the column up with longer ones.</summary>
        public void Offset(int count) => proto.Offset(count);

        public ColumnBase ToColumn() => proto.ToColumn();

        public Field ToField() => proto.ToField();
    }
}
