using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;

namespace Morph.DataDrivers.Common
{
    /// <summary>What an import driver gives back: the columns it read and the warnings it met on the way.</summary>
    public class ImportResult
    {
        private readonly Field[] fields;

        /// <summary>A result without columns, rows or warnings.</summary>
        public static readonly ImportResult Empty = new ImportResult(Array.Empty<Field>());

        public ImportResult(Field[] fields)
            : this(fields, Array.Empty<string>())
        {
        }

        public ImportResult(Field[] fields, IEnumerable<string> warnings)
            : this(fields, warnings, false)
        {
        }

        public ImportResult(Field[] fields, bool hasMoreRowsInSourceFile)
            : this(fields, Array.Empty<string>(), hasMoreRowsInSourceFile)
        {
        }

        public ImportResult(Field[] fields, IEnumerable<string> warnings, bool hasMoreRowsInSourceFile)
        {
            this.fields = fields ?? throw new ArgumentNullException(nameof(fields));
            WarningsArray = warnings?.ToArray() ?? Array.Empty<string>();
            HasMoreRowsInSourceFile = hasMoreRowsInSourceFile;
        }

        public string[] WarningsArray { get; }

        /// <summary>True when a row limit stopped the import before the end of the source.</summary>
        public bool HasMoreRowsInSourceFile { get; }

        public bool HasFields => fields.Length > 0;

        /// <summary>The columns of the one dataset the import made.</summary>
        public Field[] SingleDataset()
        {
            return fields;
        }
    }
}
