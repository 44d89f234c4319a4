using System.Collections.Generic;
using System.Threading;
using Morph.FSContracts;

namespace Morph.DataServices {

public static partial class FieldModule
{
  /// <summary>
  /// The distinct cells that stand in both fields (cells compare structurally), in the order of
  /// their first row in field1.
  /// </summary>
  public static Cell[] intersect(CancellationToken token, Field field1, Field field2)
  {
    HashSet<Cell> inSecond = new HashSet<Cell>();
    for (int i = 0; i < field2.Length; i++)
    {
      if ((i & 0xFFFF) == 0) token.ThrowIfCancellationRequested();
      inSecond.Add(field2[i]);
    }
    HashSet<Cell> seen = new HashSet<Cell>();
    List<Cell> result = new List<Cell>();
    for (int i = 0; i < field1.Length; i++)
    {
      if ((i & 0xFFFF) == 0) token.ThrowIfCancellationRequested();
      Cell cell = field1[i];
      if (inSecond.Contains(cell) && seen.Add(cell))
      {
        result.Add(cell);
      }
    }
    return result.ToArray();
  }
}

}
