using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// One row built value by value (system information, HTTP responses, parsed query strings):
    /// each named value becomes a field of one row, in the order the names were first added; a
    /// name added again takes the later value.
    /// </summary>
    public sealed class ProtoRecord
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, Cell> values = new Dictionary<string, Cell>();

        public void Add(string name, Cell value)
        {
            if (!values.ContainsKey(name))
                names.Add(name);
            values[name] = value;
        }

        /// <summary>Adds a text value; null is added as Nothing.</summary>
        public void Add(string name, string value)
        {
            Add(name, value == null ? Cell.Nothing : Cell.NewText(value));
        }

        /// <summary>The values as fields of one row.</summary>
        public Field[] ToFields()
        {
            return names.Select(name => new Field(name, new ConstantColumn(1, values[name]))).ToArray();
        }
    }
}
