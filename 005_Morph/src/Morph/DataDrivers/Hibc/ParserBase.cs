/*
 * Contract for item parsers: CanParse accepts or rejects a type string, and Parse builds an item
 * from a reader.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Morph.DataDrivers.Hibc
{
    public abstract class ParserBase
    {
        public abstract bool CanParse(string type);
        public abstract ItemBase Parse(BinaryReader reader, string name, int length, CancellationToken token);
    }
}
