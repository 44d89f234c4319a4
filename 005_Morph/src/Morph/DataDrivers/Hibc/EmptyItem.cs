/*
 * Represents a named item with no content and the type string "EMPTY". Writing it emits no bytes
 * and returns 0 after checking cancellation.
 */
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Hibc
{
    public class EmptyItem : ItemBase
    {
        public EmptyItem(string name) : base(name, null)
        {
        }

        public override string Type
        {
            get { return "EMPTY"; }
        }

        public override int Write(BinaryWriter bw, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return 0;
        }
    }
}
