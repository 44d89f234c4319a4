/*
 * Describes SQL data types and turns a chosen type plus its parameter values into the type text
 * for a SQL statement. DataType holds a type name, up to two ordered parameter descriptors and an
 * optional composite format, and its static helpers build the common length, precision, scale and
 * fractional-second shapes. DataTypeDefinition looks a type up by name through an ISqlDialect and
 * checks that the supplied or requested parameters match the type's descriptors position by
 * position before storing the pairing. GetSqlExpression then renders each value against the
 * descriptor at the same index, and either appends the results in parentheses after the name or
 * substitutes them into the type's format.
 */
using Morph.CSContracts.Database.SqlDialects;

namespace Morph.CSContracts.AdvancedDataTypes;

/// <summary>
/// Describes one SQL type: its name, its ordered parameter descriptors and an optional composite
/// format whose placeholders {0} and {1} receive the rendered parameter values.
/// </summary>
public class DataType
{
  private readonly string _Name = string.Empty;

  /// <summary>
  /// Descriptors in the order in which values are matched and rendered; empty for a type without
  /// parameters.
  /// </summary>
  private readonly DataTypePropertyBase[] _Props = [];

  /// <summary>
  /// When null, GetSqlExpression writes Name(values); otherwise this string is passed to
  /// String.Format with the rendered values.
  /// </summary>
  private readonly string? _Format;

  /// <summary>
  /// Builds a type with no parameters and no format.
  /// </summary>
  public DataType( string name )
  {
    if( string.IsNullOrEmpty( name ) )
    {
      throw new ArgumentException( "Parameter 'name' is null or empty.", nameof( name ) );
    }
    _Name = name;
  }

  public DataType( string name, params DataTypePropertyBase[] props ) : this( name, null, props )
  {}

  /// <summary>
  /// Accepts zero, one or two descriptors, and a third makes it throw. The array is stored as
  /// given, not copied.
  /// </summary>
  public DataType( string name, string? format, params DataTypePropertyBase[] props )
  {
    if( string.IsNullOrEmpty( name ) )
    {
      throw new ArgumentException( "Parameter 'name' is null or empty.", nameof( name ) );
    }
    if( props is null )
    {
      throw new ArgumentNullException( nameof( props ) );
    }
    if( props.Length > 2 )
    {
      throw new ArgumentException( "At the moment, only datatypes with a maximum of two properties are supported.", nameof( props ) );
    }
    _Name = name;
    _Props = props;
    _Format = format;
  }

  public string Name => _Name;

  public DataTypePropertyBase[] Props => _Props;

  public string? Format => _Format;

  public override string ToString()
  {
    return Name;
  }

  /// <summary>
  /// Single Length parameter with a minimum of 1; a defaultValue below 1 makes the IntegerProperty
  /// constructor throw.
  /// </summary>
  public static DataType CreateWithLength( string name, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, new IntegerProperty( "Length", defaultValue, 1, maxValue ) );
  }

  public static DataType CreateWithLength( string name, string format, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, format, new IntegerProperty( "Length", defaultValue, 1, maxValue ) );
  }

  /// <summary>
  /// Length plus a flag: flagLabel names the option, flagValue is the text emitted in place of the
  /// number when the flag is set, and the flag starts unset.
  /// </summary>
  public static DataType CreateWithLengthAndFlag( string name, string flagLabel, string flagValue, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, new IntegerPropertyWithFlag( "Length", flagLabel, flagValue, false, defaultValue, 1, maxValue ) );
  }

  public static DataType CreateWithPrecision( string name, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, new IntegerProperty( "Precision", defaultValue, 1, maxValue ) );
  }

  /// <summary>
  /// Precision with a flag labelled MAX that starts set and whose FlagValue is string.Empty, so a
  /// set flag renders an empty parameter.
  /// </summary>
  public static DataType CreateWithPrecisionAndDefaultFlag( string name, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, new IntegerPropertyWithFlag( "Precision", "MAX", string.Empty, true, defaultValue, 1, maxValue ) );
  }

  /// <summary>
  /// Two parameters rendered in order, e.g. precision 10 and scale 2 give NAME(10, 2) in the legacy
  /// layout; scale may be 0, but precision must be at least 1.
  /// </summary>
  public static DataType CreateWithPrecisionAndScale( string name, int precisionDefaultValue, int scaleDefaultValue, int precisionMaxValue = -1, int scaleMaxValue = -1 )
  {
    return new DataType( name, new IntegerProperty( "Precision", precisionDefaultValue, 1, precisionMaxValue ), new IntegerProperty( "Scale", scaleDefaultValue, 0, scaleMaxValue ) );
  }

  /// <summary>
  /// Fractional-second precision has a minimum of 0, unlike Length and Precision.
  /// </summary>
  public static DataType CreateWithFractionalSeconds( string name, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, new IntegerProperty( "Fractional Second Precision", defaultValue, 0, maxValue ) );
  }

  public static DataType CreateWithFractionalSeconds( string name, string format, int defaultValue, int maxValue = -1 )
  {
    return new DataType( name, format, new IntegerProperty( "Fractional Second Precision", defaultValue, 0, maxValue ) );
  }
}

/// <summary>
/// Pairs a DataType found in a dialect with concrete parameter values; instances come only from the
/// static Create methods, which check the pairing first.
/// </summary>
public class DataTypeDefinition
{
  private readonly DataType _DataType;
  private readonly DataTypePropertyValueCollection _PropertyValues;

  /// <summary>
  /// A null collection becomes an empty one; a non-null collection is stored by reference, so later
  /// changes to it show up here.
  /// </summary>
  private DataTypeDefinition( DataType dataType, DataTypePropertyValueCollection? propertyValues )
  {
    if( dataType is null )
    {
      throw new ArgumentNullException( nameof( dataType ) );
    }
    _DataType = dataType;
    _PropertyValues = propertyValues ?? [];
  }

  /// <summary>
  /// Collects the optional first value and any further values into a new collection in argument
  /// order, which has to match the order of DataType.Props.
  /// </summary>
  private DataTypeDefinition( DataType dataType, DataTypePropertyValueBase? propertyValue, params DataTypePropertyValueBase[] propertyValues )
  {
    if( dataType is null )
    {
      throw new ArgumentNullException( nameof( dataType ) );
    }
    DataTypePropertyValueCollection dataTypePropertyValues = [];
    if( propertyValue is not null )
    {
      dataTypePropertyValues.Add( propertyValue );
    }
    if( propertyValues is not null )
    {
      dataTypePropertyValues.AddRange( propertyValues );
    }
    _DataType = dataType;
    _PropertyValues = dataTypePropertyValues;
  }

  public DataType DataType => _DataType;

  public DataTypePropertyValueCollection PropertyValues => _PropertyValues;

  /// <summary>
  /// Values are matched to descriptors by index, not by PropertyName, e.g. two values for a
  /// one-parameter type fail on the count check.
  /// </summary>
  private static bool CheckPropertyValues( DataType dataType, IList<DataTypePropertyValueBase>? propertyValues )
  {
    if( dataType.Props.Length == 0 )
    {
      if( propertyValues is null || propertyValues.Count == 0 )
      {
        return true;
      }
    }
    if( dataType.Props.Length != propertyValues.Count )
    {
      return false;
    }
    for( int i = 0; i < dataType.Props.Length; i++ )
    {
      DataTypePropertyBase property = dataType.Props[ i ];
      DataTypePropertyValueBase propertyValue = propertyValues[ i ];
      // IntegerPropertyWithFlag derives from IntegerProperty, so its case has to come first; in
      // the other order a flagged descriptor would be checked as a plain integer.
      switch( property )
      {
        case IntegerPropertyWithFlag:
          if( propertyValue is not IntegerPropertyWithFlagValue )
          {
            return false;
          }
          break;
        case IntegerProperty:
          if( propertyValue is not IntegerPropertyValue )
          {
            return false;
          }
          break;
        default:
          throw new SystemException( "Unhandled property type \"" + property.GetType().Name + "\"." );
      }
    }
    return true;
  }

  /// <summary>
  /// Used when the caller already has values: the type must exist in the dialect and accept those
  /// values, and the two messages tell which check failed.
  /// </summary>
  private static DataType GetDataTypeOrThrow( ISqlDialect dialect, string dataTypeName, IList<DataTypePropertyValueBase>? propertyValues )
  {
    if( dialect.TryGetDataType( dataTypeName, out DataType? result ) )
    {
      if( CheckPropertyValues( result, propertyValues ) )
      {
        return result;
      }
      throw new Exception( $"The sql data type \"{dataTypeName}\" for dialect \"{dialect.GetDisplayName()}\" was not found with the exact number and type of properties, we were looking for." );
    }
    throw new Exception( $"The sql data type \"{dataTypeName}\" for dialect \"{dialect.GetDisplayName()}\" was not found." );
  }

  /// <summary>
  /// Used when values are built here. It compares exact runtime types, so an
  /// IntegerPropertyWithFlag descriptor does not match typeof(IntegerProperty), and the reverse
  /// also fails.
  /// </summary>
  private static DataType GetDataTypeOrThrow( ISqlDialect dialect, string dataTypeName, Type[] propertyTypes )
  {
    if( dialect.TryGetDataType( dataTypeName, out DataType? result ) )
    {
      bool match = true;
      if( result.Props.Length != propertyTypes.Length )
      {
        match = false;
      }
      else
      {
        for( int i = 0; i < propertyTypes.Length; i++ )
        {
          if( result.Props[ i ].GetType() != propertyTypes[ i ] )
          {
            match = false;
            break;
          }
        }
      }
      if( match )
      {
        return result;
      }
      throw new Exception( $"The sql data type \"{dataTypeName}\" for dialect \"{dialect.GetDisplayName()}\" was found but not with the exact number and type of properties we were looking for." );
    }
    throw new Exception( $"The sql data type \"{dataTypeName}\" for dialect \"{dialect.GetDisplayName()}\" was not found." );
  }

  public static DataTypeDefinition Create( ISqlDialect dialect, AdvancedColumn column )
  {
    return Create( dialect, column.DataTypeName!, column.PropertyValues );
  }

  public static DataTypeDefinition Create( ISqlDialect dialect, string dataTypeName, DataTypePropertyValueCollection propertyValues )
  {
    DataType dataType = GetDataTypeOrThrow( dialect, dataTypeName, propertyValues );
    return new DataTypeDefinition( dataType, propertyValues );
  }

  /// <summary>
  /// Matches only a type without descriptors; the cast selects the collection constructor, which
  /// substitutes an empty collection.
  /// </summary>
  public static DataTypeDefinition Create( ISqlDialect dialect, string dataTypeName )
  {
    DataType dataType = GetDataTypeOrThrow( dialect, dataTypeName, Array.Empty<Type>() );
    return new DataTypeDefinition( dataType, (DataTypePropertyValueCollection?)null );
  }

  public static DataTypeDefinition CreateWithIntParameter( ISqlDialect dialect, string dataTypeName, int paramValue )
  {
    // Each value takes its PropertyName from the matched descriptor, so the stored name follows
    // the dialect's definition of the type.
    DataType dataType = GetDataTypeOrThrow( dialect, dataTypeName, [ typeof( IntegerProperty ) ] );
    IntegerPropertyValue propertyValue = new()
    {
      PropertyName = dataType.Props[ 0 ].Name,
      Value = paramValue,
    };
    return new DataTypeDefinition( dataType, propertyValue );
  }

  public static DataTypeDefinition CreateWithIntParameters( ISqlDialect dialect, string dataTypeName, int paramValue1, int paramValue2 )
  {
    DataType dataType = GetDataTypeOrThrow( dialect, dataTypeName, [ typeof( IntegerProperty ), typeof( IntegerProperty ) ] );
    IntegerPropertyValue propertyValue1 = new()
    {
      PropertyName = dataType.Props[ 0 ].Name,
      Value = paramValue1,
    };
    IntegerPropertyValue propertyValue2 = new()
    {
      PropertyName = dataType.Props[ 1 ].Name,
      Value = paramValue2,
    };
    return new DataTypeDefinition( dataType, propertyValue1, propertyValue2 );
  }

  public static DataTypeDefinition CreateWithIntParameterWithFlag( ISqlDialect dialect, string dataTypeName, int paramValue )
  {
    // Supplies an explicit number and leaves the flag unset, so GetSqlExpression renders the
    // number.
    DataType dataType = GetDataTypeOrThrow( dialect, dataTypeName, [ typeof( IntegerPropertyWithFlag ) ] );
    IntegerPropertyWithFlagValue propertyValue = new()
    {
      PropertyName = dataType.Props[ 0 ].Name,
      Value = paramValue,
      Flag = false,
    };
    return new DataTypeDefinition( dataType, propertyValue );
  }

  /// <summary>
  /// Sets only the flag. The number falls back to the descriptor's DefaultValue, and that number is
  /// what gets rendered when flag is false.
  /// </summary>
  public static DataTypeDefinition CreateWithIntParameterWithFlag( ISqlDialect dialect, string dataTypeName, bool flag )
  {
    DataType dataType = GetDataTypeOrThrow( dialect, dataTypeName, [ typeof( IntegerPropertyWithFlag ) ] );
    IntegerPropertyWithFlag property1 = (IntegerPropertyWithFlag)dataType.Props[ 0 ];
    IntegerPropertyWithFlagValue propertyValue = new()
    {
      PropertyName = property1.Name,
      Value = property1.DefaultValue,
      Flag = flag,
    };
    return new DataTypeDefinition( dataType, propertyValue );
  }

  /// <summary>
  /// The kind of the value and the kind of the descriptor must agree, and a flagged value needs the
  /// descriptor's FlagValue to render when its flag is set.
  /// </summary>
  private static string GetSqlExpression( DataTypePropertyBase property, DataTypePropertyValueBase propertyValue )
  {
    switch( propertyValue )
    {
      case IntegerPropertyWithFlagValue propertyWithFlagValue when property is IntegerPropertyWithFlag propertyWithFlag:
        return propertyWithFlagValue.GetSqlExpression( propertyWithFlag.FlagValue );
      case IntegerPropertyValue intPropertyValue when property is IntegerProperty:
        return intPropertyValue.GetSqlExpression();
      default:
        throw new Exception( $"Property value \"{propertyValue.GetType().Name}\" type does not match property \"{property.GetType().Name}\" type." );
    }
  }

  public string GetSqlExpression()
  {
    if( DataType.Format is null )
    {
      return GetSqlExpression_LegacyFormat();
    }
    else
    {
      return GetSqlExpression_NewFormat();
    }
  }

  private string GetSqlExpression_LegacyFormat()
  {
    System.Text.StringBuilder sb = new();
    sb.Append( DataType.Name );
    // Example: NAME with one value 50 gives NAME(50). With no values, or when every rendered value
    // is empty, only the name is returned.
    if( PropertyValues.Count > 0 )
    {
      string[] parValues = PropertyValues.Select( Aux ).ToArray();
      // We don't want to have empty parameters.
      if( parValues.Any( p => p.Length > 0 ) )
      {
        sb.Append( '(' );
        sb.Append( String.Join( ", ", parValues ) );
        sb.Append( ')' );
      }
    }
    return sb.ToString();
  }

  private string GetSqlExpression_NewFormat()
  {
    // Values fill the placeholders by position, e.g. format X({0}) with a Length of 10 gives
    // X(10); a placeholder index beyond the value count makes String.Format throw FormatException.
    string[] parValues = PropertyValues.Select( Aux ).ToArray();
    return String.Format( DataType.Format!, parValues );
  }

  /// <summary>
  /// Matches the Select overload that passes each element's index, so the value at position i is
  /// rendered against Props[i].
  /// </summary>
  private string Aux( DataTypePropertyValueBase propertyValue, Int32 index )
  {
    return GetSqlExpression( DataType.Props[ index ], propertyValue );
  }
}
