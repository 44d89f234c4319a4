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

        public ImportResult(Field[] fields)
            : this(fields, Array.Empty<string>())
        {
        }

        public ImportResult(Field[] fields, IEnumerable<string> warnings)
        {
            this.fields = fields ?? throw new ArgumentNullException(nameof(fields));
            WarningsArray = warnings?.ToArray() ?? Array.Empty<string>();
        }

        public string[] WarningsArray { get; }

        /// <summary>The columns of the one dataset the import made.</summary>
        public Field[] SingleDataset()
        {
            return fields;
        }
    }
}
