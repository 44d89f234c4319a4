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

  /// <summary>
  /// A field named name of length rows, every one of them Nothing.
  /// </summary>
  public static Field zeroCreate(int length, string name)
  {
    return new Field(name, ConstantColumn.createEmpty(length));
  }

  /// <summary>
  /// A field of no rows named name.
  /// </summary>
  public static Field createZeroLengthColumn(string name)
  {
    return zeroCreate(0, name);
  }

  /// <summary>
  /// A new Field over the same Column and MetaColumn as field (see cloneMany).
  /// </summary>
  public static Field clone(Field field)
  {
    return new Field(field.Name, field.Column, field.MetaColumn);
  }
}
}
