/*
 * Handles items of type "EMPTY" by returning an EmptyItem with the given name, without reading the
 * stream or using the length. The supported type is taken from an EmptyItem instance.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Morph.DataDrivers.Hibc
{
    public class EmptyItemParser : ParserBase
    {
        private string SupportedType = new EmptyItem(null).Type;

        public EmptyItemParser()
        {

        }

        public override bool CanParse(string type)
        {
            return type.Equals(SupportedType);
        }

        public override ItemBase Parse(BinaryReader reader, string name, int length, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return new EmptyItem(name);
        }
    }
}
