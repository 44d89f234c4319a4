using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices {

public static partial class FieldModule
{
  internal sealed partial class IndexedCellMapper<a> : FSharpFunc<int, a>
  {
    /// <summary>
    /// Calls fn with the row index and the field's cell at that row, as mapToArrayI promises.
    /// </summary>
    public override a Invoke(int index)
    {
      return FSharpFunc<int, Cell>.InvokeFast(fn, index, field.Column.GetItem(index));
    }
  }
}
}
