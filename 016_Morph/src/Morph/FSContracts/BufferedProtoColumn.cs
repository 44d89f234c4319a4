using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A column builder (made by the drivers' BufferedProtoColumnsFactory): values added as they are go to the
    /// <see cref="ProtoColumn"/> beneath it; a raw text value added through <see cref="AddCustom"/> is handed to the
    /// factory's <see cref="BufferedProtoColumnProcessor"/>, which decides what cell it becomes.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public sealed class BufferedProtoColumn : IProtoColumn
    {
        private readonly ProtoColumn column;
        private readonly BufferedProtoColumnProcessor processor;

        public BufferedProtoColumn(ProtoColumn column, BufferedProtoColumnProcessor processor)
        {
            this.column = column;
            this.processor = processor;
        }

        public string Name => column.Name;

        public MetaColumn MetaColumn => column.MetaColumn;

        /// <summary>Rows added so far.</summary>
        public int Length => column.Length;

        public void Add(decimal value) => column.Add(value);

        public void Add(long value) => column.Add(value);

        public void Add(string value) => column.Add(value);

        public void Add(bool value) => column.Add(value);

        public void AddError(string message) => column.AddError(message);

        public void AddNothing() => column.AddNothing();

        /// <summary>Adds count rows of Nothing, to line the column up with longer ones.</summary>
        public void Offset(int count) => column.Offset(count);

        /// <summary>Adds a raw text value as the factory's processor reads it.</summary>
        public void AddCustom(string value) => processor.AddCustom(column, value);

        public Field ToField() => column.ToField();
    }
}
