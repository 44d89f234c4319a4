using System;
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

        public ColumnBase ToColumn() => proto.ToColumn();

        public Field ToField() => proto.ToField();
    }
}
