using Morph.FSContracts;

namespace Morph.DataServices {

public static partial class FieldModule
{
  /// <summary>
  /// The most rows a field of the data model holds: the capacity at which the model's packed
  /// index vector builder (016 CompressedBitProtoArray, whose capacity and growth stop at its
  /// MaxSize) stops. Importers check a source's row count against it before reading.
  /// </summary>
  public static int MaxRows => CompressedBitProtoArray.MaxSize;
}

}
