using System.Collections.Generic;
using System.Diagnostics;

namespace Adapters
{
    internal static partial class ColumnFilterHelpers
    {
        internal sealed partial class FieldNameEnumerator
        {
            [DebuggerNonUserCode]
            public FieldNameEnumerator(Morph.FSContracts.Dataset @this, IEnumerator<Morph.FSContracts.Field> @enum, int state, string current)
            {
                this.@this = @this;
                this.@enum = @enum;
                this.state = state;
                this.current = current;
            }
        }
    }
}
