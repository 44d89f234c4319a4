using System.Threading;
using Morph.FSContracts;

namespace Morph.DataServices {

public static partial class FieldModule
{
  /// <summary>
  /// The field with its column compressed (Compression.compressColumn): a constant or compressed
  /// column stays as it is; with detectConstant, a column whose rows all hold one cell becomes a
  /// constant column. Name and MetaColumn are kept.
  /// </summary>
  public static Field Compress(bool detectConstant, CancellationToken token, Field field)
  {
    return new Field(field.Name, Compression.compressColumn(detectConstant, token, field.Column), field.MetaColumn);
  }

  /// <summary>
  /// Every row of the field as a new cell array, which the caller may change.
  /// </summary>
  public static Cell[] DecompressField(Field field)
  {
    return Compression.decompress(CancellationToken.None, field.Column);
  }
}

}
