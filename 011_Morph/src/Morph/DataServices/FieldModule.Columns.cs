using Morph.FSContracts;

namespace Morph.DataServices {

public static partial class FieldModule
{
  /// <summary>
  /// A field of no rows with the name and MetaColumn of field.
  /// </summary>
  internal static Field createZeroLengthColumnFromField(Field field)
  {
    return new Field(field.Name, ConstantColumn.createEmpty(0), field.MetaColumn);
  }
}
}
