/*
 * Bundles the shift, start, width, lengths and cell array that the generic Utils span helpers
 * read, passed to them by ref.
 */
using System.Runtime.InteropServices;

namespace Morph.CSContracts.EditableDataset
{
    public partial class EditableDatasetModel
    {
        public static partial class Utils
        {
            [StructLayout(LayoutKind.Auto)]
            internal struct GetLenVars<T0>
            {
                public int shift;
                public int start;
                public T0[] cells;
                public int width;
                public int length;
                public int newLen;

            }

        }
    }
}
