// Stand-in for the SpssLib package: see SpssReader.cs.
using System.Collections.Generic;

namespace SpssLib.DataReader
{
    /// <summary>One case (row) of an SPSS file: a double or null (system missing) for a numeric variable, a string for a text one.</summary>
    public class Record
    {
        private readonly object[] values;

        internal Record(object[] values)
        {
            this.values = values;
        }

        public object this[int index] => values[index];

        public int Count => values.Length;

        public IReadOnlyList<object> GetValues() => values;
    }
}
