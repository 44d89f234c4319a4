using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MorphFSDataServices = Morph.DataServices.FieldModule;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;

/// <summary>
/// Helps SQL-based database data drivers to implement UPDATE TABLE function.
/// </summary>
internal sealed class DbUpdateContext
{
  #region Instance Fields

  /// <summary>
  /// Dataset to upload to the databasetable.
  /// </summary>
  public readonly Dataset SourceDataset;

  /// <summary>
  /// Target database table information.
  /// </summary>
  public readonly DbTable Table;

  /// <summary>
  /// <c>True</c> if the process is to allow existing table columns with different column types.
  /// </summary>
  public readonly bool ContinueOnTypeMismatch;

  /// <summary>
  /// <c>True</c> if empty/NULL values should be updated in the database table.
  /// </summary>
  public readonly bool SkipEmptyValues;

  /// <summary>
  /// Mappings for match database table columns wtih data columns in the <see cref="SourceDataset"/>.
  /// </summary>
  public readonly DbColumnMapping[] MatchingColumnMappings;

  /// <summary>
  /// Column names and literal values for matching on top of the columns
  /// mappings from <see cref="MatchingColumnMappings"/>.
  /// </summary>
  public readonly Dictionary<DbColumn, string> LiteralsByColumn;

  /// <summary>
  /// Mappings for database table columns to data columns in the <see cref="SourceDataset"/>.
  /// </summary>
  public readonly DbColumnMapping[] ColumnMappings;

  /// <summary>
  /// These counts are fixed at construction and size the arrays and lists built for each row.
  /// </summary>
  private readonly int matchColumns;
  private readonly int matchingValues;
  private readonly int matchingColumnsAndValues;
  private readonly int updateColumns;
  /// <summary>
  /// These are the name and literal pairs of the fixed match values. They are identical for every
  /// row, so they are built once.
  /// </summary>
  private readonly (string, string)[] dbMatchNamesAndLiterals;
  #endregion

  #region Construction

  /// <summary>
  /// Initializes a new instance of the <see cref="DbUpdateContext"/> class.  
  /// </summary>
  /// <param name="ds">Value for the <see cref="SourceDataset"/> property.</param>
  /// <param name="dt">Value for the <see cref="Table"/> property.</param>
  /// <param name="mdcs">Value for the <see cref="MatchingColumnMappings"/> property.</param>
  /// <param name="mvals">Value for the <see cref="LiteralsByColumn"/> property.</param>
  /// <param name="ucs">Value for the <see cref="ColumnMappings"/> property.</param>
  /// <param name="atm">Value for the <see cref="ContinueOnTypeMismatch"/> property.</param>
  /// <param name="ue">Value for the <see cref="SkipEmptyValues"/> property.</param>
  /// <exception cref="ArgumentNullException">
  /// Any of these arguments is <c>null</c>:
  /// <paramref name="ds"/>,
  /// <paramref name="dt"/>,
  /// <paramref name="mdcs"/>,
  /// <paramref name="mvals"/>,
  /// <paramref name="ucs"/>.
  /// </exception>
  private DbUpdateContext(
    Dataset ds,
    DbTable dt,
    DbColumnMapping[] mdcs,
    Dictionary<DbColumn, string> mvals,
    DbColumnMapping[] ucs,
    bool atm,
    bool ue)
  {
    // Sanity checks.
    if (ds == null)
    {
      throw new ArgumentNullException("ds");
    }
    if (dt == null)
    {
      throw new ArgumentNullException("dt");
    }
    if (mdcs == null)
    {
      throw new ArgumentNullException("mdcs");
    }
    if (mvals == null)
    {
      throw new ArgumentNullException("mvals");
    }
    if (ucs == null)
    {
      throw new ArgumentNullException("ucs");
    }
    // Keep arguments.
    this.SourceDataset = ds;
    this.Table = dt;
    this.MatchingColumnMappings = mdcs;
    this.LiteralsByColumn = mvals;
    this.ColumnMappings = ucs;
    this.ContinueOnTypeMismatch = atm;
    this.SkipEmptyValues = ue;
    // Key counts.
    this.matchColumns = mdcs.Length;
    this.matchingValues = mvals.Count;
    // This sets the size of the BuildRowLiterals result. Mapped columns come first, then the fixed
    // literals. Example: 2 mappings and 1 literal give 3 pairs, with the literal at index 2.
    this.matchingColumnsAndValues = mdcs.Length + mvals.Count;
    this.updateColumns = ucs.Length;
    // Order follows the dictionary's enumeration and decides the positions after the mapped
    // columns.
    dbMatchNamesAndLiterals = mvals.Select(kvp => (kvp.Key.Name, kvp.Value)).ToArray();
  }
  /// <summary>
  /// Initializes a new instance of the <see cref="DbUpdateContext"/> class.        
  /// </summary>
  /// <param name="ds">Value for the <see cref="SourceDataset"/> property.</param>
  /// <param name="dr">Data reader created before calling this method.</param>
  /// <param name="act">Action for update a database table with data from external data sources.</param>
  /// <param name="pc">Parameters used to evaluate the action settings.</param>
  /// <param name="ct">Cancellation token.</param>
  /// <exception cref="ArgumentNullException">
  /// Any of these arguments is <c>null</c>:
  /// <paramref name="ds"/>,
  /// <paramref name="dr"/>,
  /// <paramref name="act"/>,
  /// <paramref name="pc"/>.
  /// </exception>
  public static async Task<DbUpdateContext> PrepareAsync(
    Dataset ds,
    DataReaderBase dr,
    UpdateDbAction act,
    ParameterCollection pc,
    CancellationToken ct)
  {
    // Sanity checks.
    if (ds == null)
    {
      throw new ArgumentNullException("ds");
    }
    if (dr == null)
    {
      throw new ArgumentNullException("dr");
    }
    if (act == null)
    {
      throw new ArgumentNullException("act");
    }
    if (pc == null)
    {
      throw new ArgumentNullException("pc");
    }
    // The table name may come from parameters, so it is evaluated first and then parsed by the
    // dialect.
    string tableName = act.TableName.GetTextValue(pc, null, false);
    DbTable table = dr.SqlDialect.ParseTableName(tableName);

    // Table columns      
    List<DbColumn> columns = await ColumnMapper.GetColumnsByUnqualifiedTableNameAsync(dr, table, ct);

    // Mappings of table columns to dataset columns.
    DbColumnMapping[] matchMaps = ColumnMapper.MatchColumnsWithExplicitMapping(
      ds, columns, act.MatchingColumns.ColumnMappings);

    //Dictionary of matching DB Column and their literal values
    Dictionary<DbColumn, string> matchMappings = GetMatchingColumnsLiterals(
      act.MatchingColumns, columns, dr.SqlDialect, pc);

    DbColumnMapping[] colMaps = ColumnMapper.MatchColumnsWithExplicitMapping(
      ds, columns, act.ColumnMappings);

    // Where needed validate the type name
    ColumnMapper.ValidateDbColumnTypesForMatching(matchMaps);

    // Only the match mappings are checked against the data here. The update mappings are not
    // checked in this method.
    ValidateDbColumnTypesWithData(ds, matchMaps, ct);
    ValidateMatchingAndUpdateColumns(ds, matchMaps, colMaps, ct);
    // Uniqueness matters only when rows are matched through dataset columns.
    if (matchMaps.Length != 0)
    {
      ValidateMatchingColumnsAreUnique(ds, act.MatchingColumns.ColumnNames, ct);
    }
    else if (ds.Length > 1)
    {
      // Without mapped match columns, every row would use the same criteria, so only a dataset of
      // at most one row is accepted.
      throw new Exception(StringResolver.Lookup(-1523323154));
    }

    // Return result.
    return new DbUpdateContext(
      ds: ds,
      dt: table,
      mdcs: matchMaps,
      mvals: matchMappings,
      ucs: colMaps,
      atm: act.ColumnTypeMismatchOption == UpdateDbColumnTypeMismatchOption.FailBatch,
      ue: act.EmptyValueHandlingOption == UpdateDbEmptyValueHandlingOption.UpdateNonEmpty);
  }

  private static Dictionary<DbColumn, string> GetMatchingColumnsLiterals(
    MatchingDbColumnCollection matchingDbColumnCollection, 
    List<DbColumn> dbColumns,
    SqlDialectBase dialect,
    ParameterCollection pc)
  {
    //Match only columns with a table value or from a paramter.
    IEnumerable < MatchingDbColumn > filteredMatchingColumns = 
      matchingDbColumnCollection.Where(br => br.ColumnNameOrValue.Type != TypifiedTextType.List);

    IEnumerable<string> dbMatchingColumnsNames = 
      filteredMatchingColumns.Select(br => br.DbColumnName);

    // The lookup is case-insensitive and keyed by the names used below.
    Dictionary<string, DbColumn> requiredDict = 
      ColumnMapper.GetRequiredDbColumns(dbColumns, dbMatchingColumnsNames, ignoreCase: true);

    Dictionary<DbColumn, string> valuesDict = new Dictionary<DbColumn, string>();

    foreach (MatchingDbColumn matchingColumn in filteredMatchingColumns)
    {
      DbColumn cl = requiredDict[matchingColumn.DbColumnName];
      string literal;

      //Is a text value.
      if (matchingColumn.ColumnNameOrValue.Type == TypifiedTextType.Text)
      {
        // Text values are converted to literals for the column's type.
        literal = LiteralsGenerator.StringToLiteral(dialect, matchingColumn.ColumnNameOrValue.Value, cl.DataType, true);
      }
      //Is a param.
      else if (matchingColumn.ColumnNameOrValue.Type == TypifiedTextType.Parameter)
      {
        ParameterBase pb = pc.GetEvaluatedByName(matchingColumn.ColumnNameOrValue.Value);
        // The parameter is validated against the column type before its literal is built.
        DbColumnValueValidator.ValidateParameter(pb, cl.DataType, true, true);
        literal = LiteralsGenerator.ParameterToLiteral(dialect, pb, cl.DataType);
      }
      else
      {
        throw new Exception("Unknown TypifiedTextType format: " + matchingColumn.ColumnNameOrValue.Type);
      }

      // Add throws if two entries resolve to the same table column.
      valuesDict.Add(cl, literal);
    }
    return valuesDict;
  }

  /// <summary>
  /// Checks that table columns used both for matching and for updating are fed
  /// from different dataset columns that share no values.
  /// </summary>
  /// <param name="ds">
  /// Dataset.
  /// </param>
  /// <param name="matchMaps">
  /// Map of matching table columns to dataset fields.
  /// </param>
  /// <param name="updateMaps">
  /// Map of updated table columns to dataset fields.
  /// </param>
  /// <param name="ct">Cancellation token.</param>
  private static void ValidateMatchingAndUpdateColumns(
    Dataset ds,
    DbColumnMapping[] matchMaps,
    DbColumnMapping[] updateMaps,
    CancellationToken ct)
  {
    ct.ThrowIfCancellationRequested();

    // ToDictionary throws if the same table column is mapped for update more than once.
    Dictionary<DbColumn, string> updateFieldsByColumn = updateMaps.ToDictionary(m => m.DbColumn, m => m.FieldName);

    IEnumerable<(DbColumn, string, string)> sharedColumns = matchMaps
      .Where(m => updateFieldsByColumn.ContainsKey(m.DbColumn))
      .Select(m => (m.DbColumn, m.FieldName, updateFieldsByColumn[m.DbColumn]));

    // The query is lazy and is evaluated again by the foreach below.
    if (!sharedColumns.Any())
    {
      return;
    }

    foreach (var (dbColumn, matchField, updateField) in sharedColumns)
    {
      ct.ThrowIfCancellationRequested();
      // A column cannot be matched and updated from the same field, because it would be set to the
      // value it was matched on.
      if (matchField == updateField)
      {
        throw new Exception(
          StringResolver.Lookup(-1523323387) + StringUtil.InQuotes(dbColumn.Name) +
          StringResolver.Lookup(-1523323409) + ContractsUtil.ColumnName(matchField) +
          StringResolver.Lookup(-1523323433));
      }
      // Any value common to both fields is rejected. The first such value is shown in the message.
      Cell[] commonValues = MorphFSDataServices.intersect(ct, ds.GetField(matchField), ds.GetField(updateField));
      if (ArrayHelpers.HasItems(commonValues))
      {
        throw new Exception(
          StringResolver.Lookup(-1523323498) + ContractsUtil.ColumnName(matchField) +
          StringResolver.Lookup(-1523323517) + ContractsUtil.ColumnName(updateField) +
          " " +
          StringResolver.Lookup(-1523323529) + commonValues.First().ToString() +
          StringResolver.Lookup(-1523323572) +
          StringResolver.Lookup(-1523323581) +
          StringResolver.Lookup(-1523323696) + StringUtil.InQuotes(dbColumn.Name));
      }
    }
  }

  /// <summary>
  /// Checks if data can fit into DB columns.
  /// </summary>
  /// <param name="ds">
  /// DS.
  /// </param>
  /// <param name="dbColumnMaps">
  /// DB-column map.
  /// </param>
  /// <param name="ct"></param>
  /// <exception cref="Exception">Thrown if target table column cannot accommodate data.</exception>
  private static void ValidateDbColumnTypesWithData(
    Dataset ds,
    DbColumnMapping[] dbColumnMaps,
    CancellationToken ct)
  {
    // Extract arrays for faster method call.
    Field[] fields = Array.ConvertAll(dbColumnMaps, m => ds.Fields[m.FieldIndex]);
    // fields and colTypes are aligned by index with dbColumnMaps.
    DbColumnType[] colTypes = Array.ConvertAll(dbColumnMaps, m => m.DbColumnType);

    // Call common check method.
    DbColumnValueValidator.ValidateFields(fields, colTypes, true, true, ct);

  }

  /// <summary>
  /// Checks that none of the dataset columns to be matched occurs more than once.    
  /// </summary>
  private static void ValidateMatchingColumnsAreUnique(
Dataset ds,
IEnumerable<string> dbColumns,
CancellationToken ct)
  {
    Field[] existingFields = DatasetModule.TrySelectFields(dbColumns, ds.Fields);
    // Duplicates are rows that repeat the values of the matching fields.
    Field[] duplicates = KeepDuplicates.execute(ct, KeepDuplicateFields.NewSpecific(existingFields), ds);
    if (DatasetModule.length(duplicates) > 0)
    {
      string[] fieldsFound = Array.ConvertAll(DatasetModule.TrySelectFields(dbColumns, duplicates), b=> b[0].ToString());
      throw new Exception(
        $"Duplicate columns found in dataset: {string.Join(", ", $"{StringUtil.InDoubleQuotes(fieldsFound)}")}" +
        $" Match rows feature requires unique column names.");
    }
  }

  /// <summary>
  /// Calculates SQL expressions for database table columns that are used to match rows,
  /// from column values of the dataset fields with <see cref="MatchingColumnMappings"/>
  /// followed by the literals from <see cref="LiteralsByColumn"/>.
  /// </summary>
  /// <param name="i">
  /// Row index starting from 0.
  /// </param>
  /// <param name="dialect">
  /// SQL dialect used to convert dataset cells to literals.
  /// </param>
  /// <returns>
  /// Database column matching expressions.
  /// </returns>
  public (string, string)[] BuildRowLiterals(int i, SqlDialectBase dialect)
  {
    (string, string)[] result = new (string, string)[this.matchingColumnsAndValues];
    // Mapped columns fill positions 0 to matchColumns - 1, in mapping order.
    for (int j = 0; j < this.MatchingColumnMappings.Length; j++)
    {
      // t is a field index. RefCell takes the field first and then the row.
      int t = this.MatchingColumnMappings[j].FieldIndex;
      string s = dialect.CellToLiteral(
        this.SourceDataset.RefCell(t, i),
        this.MatchingColumnMappings[j].DbColumnType);
      result[j] = (this.MatchingColumnMappings[j].DbColumnName, s);
    }
    // The fixed literals follow the mapped ones, starting at offset matchColumns.
    Array.Copy(dbMatchNamesAndLiterals, 0, result, this.matchColumns, this.dbMatchNamesAndLiterals.Length);
    return result;
  }

  /// <summary>
  /// Calculates SQL expressions for database table columns that should be updated 
  /// from column values of the dataset fields with <see cref="ColumnMappings"/>.
  /// </summary>
  /// <param name="i">
  /// Row index starting from 0.
  /// </param>
  /// <param name="dialect">
  /// SQL dialect used to convert dataset cells to literals.
  /// </param>
  /// <param name="optimize">
  /// Whether to optimize nulls out of the assignment or set to null explicitly.
  /// </param>
  /// <returns>
  /// Database column update expressions.
  /// </returns>
  public List<(string, string)> BuildNonEmptyLiterals(int i, SqlDialectBase dialect, bool optimize)
  {
    var result = new List<(string, string)>(this.updateColumns);
    for (int j = 0; j < this.ColumnMappings.Length; j++)
    {
      int t = this.ColumnMappings[j].FieldIndex;
      Cell cell = this.SourceDataset.RefCell(t, i);
      // Empty cells are dropped only when optimize is set. Otherwise they are written as explicit
      // literals. The result can have fewer than updateColumns pairs, or none.
      bool optimizeThis = optimize && cell.IsNothing;
      if (!optimizeThis)
      {
        string s = dialect.CellToLiteral(
          cell,
          this.ColumnMappings[j].DbColumnType);
        result.Add((this.ColumnMappings[j].DbColumnName, s));
      }
    }
    return result;
  }

  #endregion
}
