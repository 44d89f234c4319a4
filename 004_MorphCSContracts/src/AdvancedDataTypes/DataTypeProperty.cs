using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.AdvancedDataTypes;

/// <summary>
/// Describes one setting of a data type. CreatePropertyValue makes a matching value set to the
/// default.
/// </summary>
public abstract class DataTypePropertyBase
{
  public abstract DataTypePropertyValueBase CreatePropertyValue();

  private string _Name = string.Empty;

  public DataTypePropertyBase( string name )
  {
    SetNameOrThrow( name ?? throw new ArgumentNullException( nameof( name ) ) );
  }

  public string Name => _Name;

  private void SetNameOrThrow( string value )
  {
    _Name = value;
  }
}

/// <summary>
/// The stored value of one property. It is linked to the property by PropertyName and persisted as
/// an XML element.
/// </summary>
public abstract class DataTypePropertyValueBase : IXmlPersistable
{
  private string _PropertyName = string.Empty;

  protected DataTypePropertyValueBase()
  {}

  public string PropertyName { get => _PropertyName; set => _PropertyName = value; }

  public virtual void Read( XElement data )
  {
    PropertyName = XmlUtil.GetXAttributeValue( data, "PropertyName", true, false );
  }

  public virtual XElement Save( string name )
  {
    return new( name, XmlUtil.CreateAttribute( "PropertyName", PropertyName ) );
  }

  /// <summary>
  /// Shallow copy. All fields in these classes are strings, ints or bools, so the copy is
  /// independent.
  /// </summary>
  public DataTypePropertyValueBase Clone()
  {
    return (DataTypePropertyValueBase)MemberwiseClone();
  }

  public virtual bool Equals( DataTypePropertyValueBase? other )
  {
    if( other is null )
    {
      return false;
    }
    // Exact type check, so a flagged value never equals a plain one, even with the same name and
    // number.
    if( GetType() != other.GetType() )
    {
      return false;
    }
    if( PropertyName != other.PropertyName )
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// typeName is the class name the collection saves a value under (its type's Name), e.g.
  /// "IntegerPropertyValue"; the type is loaded from this class's namespace and assembly.
  /// </summary>
  public static DataTypePropertyValueBase Create( string typeName )
  {
    try
    {
      return (DataTypePropertyValueBase)Activator.CreateInstance( typeof( DataTypePropertyValueBase ).Assembly.GetName().Name!, typeof( DataTypePropertyValueBase ).Namespace + "." + typeName ).Unwrap();
    }
    catch( TypeLoadException e )
    {
      // Rethrows with the requested type name in the message.
      throw new TypeLoadException( "Type \"" + typeName + "\" could not be loaded.", e.InnerException );
    }
  }
}

public class IntegerProperty : DataTypePropertyBase
{
  private int _DefaultValue;
  private int _MinValue;
  private int _MaxValue;

  public IntegerProperty( string name, int defaultValue, int minValue, int maxValue = Int32.MaxValue ) : base( name )
  {
    // Bounds are checked before any field is set. E.g. default 10, min 1, max 8000 is accepted,
    // while default 0 with min 1 throws, as does a negative bound.
    if( minValue < 0 )
    {
      throw new ArgumentException( "The \"minValue\" must be greater or equal to zero." );
    }
    if( maxValue < 0 )
    {
      throw new ArgumentException( "The \"maxValue\" must be greater or equal to zero." );
    }
    if( defaultValue < minValue )
    {
      throw new ArgumentException( "\"defaultValue\" must be greater or equal to \"minValue\"." );
    }
    if( defaultValue > maxValue )
    {
      throw new ArgumentException( "\"defaultValue\" must be less or equal to \"maxValue\"." );
    }
    SetDefaultValueOrThrow( defaultValue );
    SetMinValueOrThrow( minValue );
    SetMaxValueOrThrow( maxValue );
  }

  /// <summary>
  /// The default value.
  /// </summary>
  public int DefaultValue => _DefaultValue;

  private void SetDefaultValueOrThrow( int value )
  {
    _DefaultValue = value;
  }

  /// <summary>
  /// The mininum integer possible to specify by user.
  /// </summary>
  public int MinValue => _MinValue;

  private void SetMinValueOrThrow( int value )
  {
    _MinValue = value;
  }

  /// <summary>
  /// The maximum integer possible to specify by user.
  /// Default: Int32.MaxValue.
  /// </summary>
  public int MaxValue => _MaxValue;

  void SetMaxValueOrThrow( int value )
  {
    _MaxValue = value;
  }

  public override DataTypePropertyValueBase CreatePropertyValue()
  {
    return new IntegerPropertyValue()
    {
      PropertyName = Name,
      Value = DefaultValue,
    };
  }
}

public class IntegerPropertyValue : DataTypePropertyValueBase
{
  private int _Value;

  public IntegerPropertyValue()
  {}

  public int Value { get => _Value; set => _Value = value; }

  public string GetSqlExpression()
  {
    // We don't check against MinValue, and MaxValue since we don't have access to that here.
    // But the UI control allows only correct values.
    // Instead, we check in the IntegerProperty ctr to make it a bit cleaner.
    return Value.ToString();
  }

  public override void Read( XElement data )
  {
    base.Read( data );
    // Name of the value corresponds to name of the XML attribute.
    Value = XmlUtil.GetXAttributeIntValue( data, nameof( Value ), 0 );
  }

  public override XElement Save( string name )
  {
    var data = base.Save( name );
    // Name of the value corresponds to name of the XML attribute.
    data.Add( XmlUtil.CreateAttribute( nameof( Value ), Value ) );
    return data;
  }

  public override bool Equals( DataTypePropertyValueBase? other )
  {
    if( !base.Equals( other ) )
    {
      return false;
    }
    if( other is not IntegerPropertyValue castedOther )
    {
      return false;
    }
    return Value == castedOther.Value;
  }
}

public class IntegerPropertyWithFlag : IntegerProperty
{
  public bool IsFlagCheckedByDefault;

  private string _FlagLabel = string.Empty;
  private string _FlagValue = string.Empty;

  public IntegerPropertyWithFlag( string name, string flagLabel, string flagValue, bool isFlagCheckedByDefault, int defaultValue, int minValue, int maxValue = Int32.MaxValue ) : base( name, defaultValue, minValue, maxValue )
  {
    SetFlagLabelOrThrow( flagLabel ?? throw new ArgumentNullException( nameof( flagLabel ) ) );
    SetFlagValueOrThrow( flagValue ?? throw new ArgumentNullException( nameof( flagValue ) ) );
    this.IsFlagCheckedByDefault = isFlagCheckedByDefault;
  }

  public string FlagLabel => _FlagLabel;

  private void SetFlagLabelOrThrow( string value )
  {
    _FlagLabel = value;
  }

  public string FlagValue => _FlagValue;

  private void SetFlagValueOrThrow( string value )
  {
    _FlagValue = value;
  }

  public override DataTypePropertyValueBase CreatePropertyValue()
  {
    return new IntegerPropertyWithFlagValue()
    {
      PropertyName = Name,
      Value = DefaultValue,
      Flag = IsFlagCheckedByDefault,
    };
  }
}

/// <summary>
/// A checked Flag makes the property's FlagValue stand in place of the number.
/// </summary>
public class IntegerPropertyWithFlagValue : DataTypePropertyValueBase
{
  private int _Value;

  // When it's true, we ignore Value (the one below).
  private bool _Flag;

  public IntegerPropertyWithFlagValue()
  {}

  public int Value { get => _Value; set => _Value = value; }

  public bool Flag { get => _Flag; set => _Flag = value; }

  public override void Read( XElement data )
  {
    base.Read( data );
    // Name of the value corresponds to name of the XML attribute.
    Flag = XmlUtil.GetXAttributeBoolValue( data, nameof( Flag ), false );
    // Value is only read when the flag is clear, mirroring Save. With the flag set, Value keeps
    // what it held before.
    if( !Flag )
    {
      Value = XmlUtil.GetXAttributeIntValue( data, nameof( Value ), 0 );
    }
  }

  /// <summary>
  /// Gets the sql expression so it can be used in sql statement.
  /// In case the Flag is true, will return flagValue, which should be "MAX", if sql dialect wants to use "MAX" like anywhere.
  /// In case the Flag is false, will return Value.
  /// </summary>
  /// <returns>The sql expression of this integer-desc-property-value.</returns>
  public string GetSqlExpression( string flagValue )
  {
    if( flagValue is null )
    {
      throw new ArgumentNullException( nameof( flagValue ) );
    }
    // We don't check against MinValue, and MaxValue since we don't have access to that here.
    // But the UI control allows only correct values.
    // Instead, we check in the IntegerProperty ctr to make it a bit cleaner.
    if( Flag )
    {
      return flagValue;
    }
    else
    {
      return Value.ToString();
    }
  }

  public override XElement Save( string name )
  {
    var data = base.Save( name );
    // Name of the value corresponds to name of the XML attribute.
    data.Add( XmlUtil.CreateAttribute( nameof( Flag ), Flag ) );
    // Name of the value corresponds to name of the XML attribute.
    if( !Flag )
    {
      data.Add( XmlUtil.CreateAttribute( nameof( Value ), Value ) );
    }
    return data;
  }

  public override bool Equals( DataTypePropertyValueBase? other )
  {
    if( !base.Equals( other ) )
    {
      return false;
    }
    if( other is not IntegerPropertyWithFlagValue castedOther )
    {
      return false;
    }
    return Flag == castedOther.Flag && ( Flag || Value == castedOther.Value );
  }
}
