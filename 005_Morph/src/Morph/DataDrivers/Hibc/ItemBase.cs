using System;
using System.IO;
using System.Threading;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// One block of a dataset file: a named, typed piece of content (a column, file metadata, custom metadata...),
    /// with the warnings met while it was read.
    /// </summary>
    public abstract class ItemBase
    {
        protected ItemBase(string name, object content)
            : this(name, content, null)
        {
        }

        protected ItemBase(string name, object content, string[] warnings)
        {
            Name = name;
            Content = content;
            Warnings = warnings ?? Array.Empty<string>();
        }

        /// <summary>The name the block is stored under (a column name for a column).</summary>
        public string Name { get; }

        /// <summary>The type the block is stored under.</summary>
        public abstract string Type { get; }

        public object Content { get; }

        public string[] Warnings { get; }

        /// <summary>The columns the item stands for: the wrapped field, or none.</summary>
        public virtual Field[] ToFields()
        {
            return Content is Field field ? new[] { field } : Array.Empty<Field>();
        }

        /// <summary>Writes the item's content and gives the number of bytes written; an item with no writer of its own refuses.</summary>
        public virtual int Write(BinaryWriter bw, CancellationToken token)
        {
            throw new NotSupportedException($"Items of type '{Type}' are written by their writer.");
        }

        public override string ToString() => $"{Type}: {Name}";
    }
}
