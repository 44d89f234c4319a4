/*
 * Extracts chosen properties from a text column of JSON objects into new columns. The options turn
 * an action into (column name, path) pairs and reject paths with array selectors or paths that do
 * not end in a property. Execute parses each row, walks the root object along a PathIndex built
 * from the paths and passes each matched value to PropertyColumnBuilder. That builder keeps one
 * proto column per distinct path and requires at most one value per path per row, with FinishRow
 * closing each row. After the last row the built fields are renamed, sanitized against the other
 * columns, passed to the involved-fields callback and placed according to the position rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.DataDrivers.Common.Converters;
using Morph.DataDrivers.Json.JsonPath;
using Morph.FSContracts;


namespace Morph.DataDrivers.Json;

public struct JsonExtractPropertiesDriverOptions
{
  /// <summary>
  /// Paths may repeat across pairs. The builder stores each distinct path once.
  /// </summary>
  public (String newColumnName, String jsonPath)[] PropertiesToExtract;
  public ColumnPositionRule InsertPosition;
  public Boolean FailOnMissingPath;

  public JsonExtractPropertiesDriverOptions(ExtractJsonPropertiesAction action)
  {
    this.InsertPosition = action.InsertPosition;
    // Building the list validates every path, so constructing options throws on a bad path.
    this.PropertiesToExtract = GetPropertiesListFromAction(action);
    // Any option other than Fail records an error cell instead of stopping.
    this.FailOnMissingPath = (action.PathNotFoundOption == JsonPathNotFoundOption.Fail);
  }

  private static (String, String)[] GetPropertiesListFromAction(ExtractJsonPropertiesAction a)
  {
    // In Explicit mode the user-supplied column names are kept as given.
    if (a.ColumnNamesMode == ExtractJsonColumnNamesMode.Explicit)
    {
      var columnNames = a.ColumnNames
        .Select(c => (c.ColumnName, c.JsonPath))
        .ToArray();
      // In Explicit mode the paths are still validated, and the derived property name is discarded.
      Array.ForEach(columnNames, (jsonPathNameTuple) =>
      {
        JsonExtractPropertiesDriver.ValidateJsonPath(jsonPathNameTuple.Item2, out var propertyName);
      });
      return columnNames;
    }

    if (a.ColumnNamesMode == ExtractJsonColumnNamesMode.PropertyName)
    {
      return a.ColumnNames
        .Select(c =>
        {
          JsonExtractPropertiesDriver.ValidateJsonPath(c.JsonPath, out String propertyName);
          // In PropertyName mode the column is named after the last property in the path.
          var jsonPathNameTuple = (propertyName, c.JsonPath);
          return jsonPathNameTuple;
        })
        .ToArray();
    }
    // Any other names mode is rejected.
    throw new UnsupportedEnumValueException(a.ColumnNamesMode);
  }
}

public class JsonExtractPropertiesDriver
{
  private readonly Dataset dataset;
  private readonly JsonExtractPropertiesDriverOptions options;
  private readonly String columnName;
  private readonly Field inputFieldJsonStrings;
  /// <summary>
  /// Built from every configured path and shared by all rows. It steers the walk through each
  /// parsed object.
  /// </summary>
  private readonly PathIndex pathIndex;
  private readonly PropertyColumnBuilder jsonExtractPropertiesSubDriver;
  /// <summary>
  /// Applied to the new fields before insertion, with its result replacing them.
  /// </summary>
  private readonly Func<Field[], Field[]> addInvolvedFields;

  public JsonExtractPropertiesDriver(
    Dataset dataset,
    String columnName,
    JsonExtractPropertiesDriverOptions options,
    Func<Field[], Field[]> registerInvolvedField
  )
  {
    if (dataset == null)
    {
      throw new ArgumentNullException(nameof(dataset));
    }
    StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));
    if (registerInvolvedField == null)
    {
      throw new ArgumentNullException(nameof(registerInvolvedField));
    }
    this.dataset = dataset;
    this.columnName = columnName;
    this.options = options;
    this.addInvolvedFields = registerInvolvedField;
    // The source column is looked up once. Execute reads its cells by index.
    this.inputFieldJsonStrings = this.dataset.GetField(columnName);
    
    var addedColumns = Array.ConvertAll(options.PropertiesToExtract, a => a.jsonPath);
    // Duplicate paths are passed through unchanged.
    this.pathIndex = new PathIndex(addedColumns.ToList());
    
    this.jsonExtractPropertiesSubDriver = new PropertyColumnBuilder(
      options.PropertiesToExtract,
      options.FailOnMissingPath
    );
  }

  /// <summary>
  /// Scans the column's JSON to list candidate paths and keeps only property paths, as decided by
  /// IsPropertyPath.
  /// </summary>
  public static String[] GetJsonPaths(Dataset dataset, String columnName, CancellationToken cancellationToken)
  {
    if (dataset == null)
    {
      throw new ArgumentNullException(nameof(dataset));
    }
    StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));

    ViewOptions jsonTreeParsingOptions = new ViewOptions(false, false, false);
    return Array.ConvertAll(
      Array.FindAll(
        JsonPathExtractor.GetJsonPaths(dataset, columnName, jsonTreeParsingOptions, cancellationToken),
        IsPropertyPath
        ),
        a => a.JsonPath);
  }

  internal static bool IsPropertyPath(JsonPathInfo info)
  {
    // A path counts only if its type is Property and it contains no "[*]" wildcard. Any path
    // containing "[*]" is dropped.
    return info.JsonPathType == JsonPathType.Property && !info.JsonPath.Contains(@"[*]");
  }

  /// <summary>
  /// Runs three checks in order: the path is not blank, it has no array selector, and it ends in a
  /// property. The out value is that last property's name.
  /// </summary>
  public static void ValidateJsonPath(string jsonPath, out string propertyName)
  {
    // Assigned first because the out parameter must be set on every path, including those that
    // throw.
    propertyName = null;

    if (String.IsNullOrWhiteSpace(jsonPath))
    {
      throw new Exception("Json path can't be empty");
    }

    var jsonPathParsed = Morph.DataDrivers.Json.JsonPath.SimpleJsonPath.Parse(jsonPath);

    if (jsonPathParsed.HasArraySelector)
    {
      throw new Exception("Json path must be without array selector element: " + jsonPath);
    }

    if (!jsonPathParsed.TryGetLastPropertyName(out propertyName))
    {
        throw new Exception("The specified json path ended not by property: " + jsonPath);
    }
  }
    
    
  public Field[] Execute(CancellationToken cancellationToken)
  {
    // Rows are processed in order. Each successful row adds exactly one entry to every proto
    // column through FinishRow.
    for (Int32 i = 0; i < inputFieldJsonStrings.Length; i++)
    {
      cancellationToken.ThrowIfCancellationRequested();
      try
      {
        // A cell that is not text fails its row, including a Nothing cell.
        if (!(inputFieldJsonStrings[i] is Cell.Text jsonString))
        {
          throw new Exception("Can't cast data to string type");
        }
        ProcessOneJsonInput(jsonString.Item, pathIndex);
      }
      catch (Exception e) when (e is not OperationCanceledException)
      {
        throw new JsonSplitArrayException(i, e);
      }
    }
    // Fields are only built after every row has succeeded, so one bad row aborts the whole
    // extraction.
    Field[] retFields = jsonExtractPropertiesSubDriver.BuildFields();
    // New names are checked against the dataset's fields minus the source column.
    retFields = Sanitizer.sanitizeNewFieldNames(DatasetModule.RemoveField(columnName, dataset.Fields), retFields);
    retFields = addInvolvedFields(retFields);
    Field[] result = InsertFieldsIntoDataset(dataset, retFields, columnName, options.InsertPosition);
    
    return result;
  }

  private void ProcessOneJsonInput(String jsonString, PathIndex index)
  {
    // The string is trimmed and must hold exactly one JSON value.
    var rootElement = JsonElementHelpers.ParseJson(jsonString, true);
    // The PathIndex node under the empty name is the starting point for the walk from the root
    // object.
    ProcessOneJsonToken(rootElement, index.GetNode(String.Empty));
    // Closing the row fills gaps for paths that were not found, keeping every column at one entry
    // per row.
    jsonExtractPropertiesSubDriver.FinishRow();
  }

  private void ProcessOneJsonToken(JsonElement jsonElement, FileGroup node)
  {
    // A row whose JSON is an array or a scalar fails here.
    if (jsonElement.ValueKind != JsonValueKind.Object)
    {
      throw new Exception("Can only support extracting properties from main json objects");
    }
    ProcessJsonValue(jsonElement, node);
  }
  
  private static Field[] InsertFieldsIntoDataset(Dataset dataset, Field[] newFields, String columnName, ColumnPositionRule insertionRule)
  {
    switch (insertionRule.Position)
    {
      case ColumnPosition.Rightmost:
        // Rightmost and Leftmost differ only in the order of arguments to AppendFields. Both drop
        // the source column first.
        return DatasetModule.AppendFields(newFields, DatasetModule.RemoveField(columnName, dataset.Fields));
      case ColumnPosition.Leftmost:
      {
        var fieldsWithoutCurrent = DatasetModule.RemoveField(columnName, dataset.Fields);
        return DatasetModule.AppendFields(fieldsWithoutCurrent, newFields);
      }
      case ColumnPosition.AfterColumn:
      {
        // When the anchor is the source column itself, the insert uses the source column's index
        // in the full field list.
        if (insertionRule.AfterColumnName == columnName)
        {
          var index = dataset.FindFieldIndex(columnName).Value;
          return DatasetModule.InsertFields(newFields, index, false, dataset.Fields);
        }
        else
        {
          var fieldsWithoutCurrent = DatasetModule.RemoveField(columnName, dataset.Fields);
          // Otherwise the anchor is looked up in the list with the source column removed, so
          // indexes match the list being inserted into.
          var indexAfter = DatasetModule.FindFieldIndex(insertionRule.AfterColumnName, fieldsWithoutCurrent);
          if (indexAfter.IsNone())
          {
            throw new Exception($"Can't insert fields into dataset after column {insertionRule.AfterColumnName.ColumnName()} because the dataset doesn't have a column with that name");
          }
          return DatasetModule.InsertFields(newFields, indexAfter.Value, true, fieldsWithoutCurrent);
        }
      }
      default:
        throw new UnsupportedEnumValueException(insertionRule.Position);
    }
  }
  
  private void ProcessJsonValue(JsonElement element, FileGroup node)
  {
    // Arrays lead to ProcessJsonArray, which always throws. Objects are walked only if the node
    // has plain items. Other combinations are ignored, so a scalar where children were expected
    // leaves those paths missing for FinishRow.
    if (element.ValueKind == JsonValueKind.Array && node.HasSpecialItems())
    {
      ProcessJsonArray(element, pathIndex.GetNode(node.GetSuffixedName()));
    }

    if (element.ValueKind == JsonValueKind.Object && node.HasPlainItems())
    {
      ProcessJsonObject(element, node);
    }
  }

  private void ProcessJsonArray(JsonElement element, FileGroup node)
  {
    // Any array reached on an indexed path fails the row, and the message names the node.
    throw new SystemFailureException(
      "This action does not support json lines containing array " + node.GetBaseName() +
      ". Everything has to be represented as objects or strings."
    );
  }

  private void ProcessJsonObject(JsonElement jsonElement, FileGroup node)
  {
    foreach (var jsonObject in jsonElement.EnumerateObject())
    {
      // Properties with no matching child node are skipped, so unrelated parts of the object are
      // never read.
      var childNode = pathIndex.TryGetChild(node.GetBaseName(), jsonObject.Name);
      if (childNode != null)
      {
        // A node can be both flagged and have items, when one configured path is a prefix of
        // another. In that case the value is captured and its children are also walked.
        if (childNode.CheckFlagged())
        {
          // The builder's dictionary is keyed by the configured path strings, so this base name
          // has to match one of them or the lookup throws.
          this.jsonExtractPropertiesSubDriver.AddValue(childNode.GetBaseName(), jsonObject.Value);
        }
        if (childNode.HasAnyItems())
        {
          ProcessJsonValue(jsonObject.Value, childNode);
        }
      }
    }
  }

  private sealed class PropertyColumnBuilder
  {
    private readonly (String newColumnName, String jsonPath)[] propertiesToExtract;
    private readonly Dictionary<String, ProtoColumn> columnsByPath;
    private readonly ProtoColumn[] protoColumns;
    private readonly Boolean failOnMissingPath;
    /// <summary>
    /// Counts finished rows. After row r is finished, every column has length r, and a column that
    /// has taken this row's value has length r + 1.
    /// </summary>
    private Int32 arrayOrdinal;

    public PropertyColumnBuilder(
      (String newColumnName, String jsonPath)[] propertiesToExtract,
      Boolean failOnMissingPath
      )
    {
      if (propertiesToExtract == null)
      {
        throw new ArgumentNullException(nameof(propertiesToExtract));
      }
      this.propertiesToExtract = propertiesToExtract;
      this.failOnMissingPath = failOnMissingPath;

      this.columnsByPath = new Dictionary<String, ProtoColumn>();
      for (Int32 i = 0; i < propertiesToExtract.Length; i++)
      {
        var jsonPropertyOuterPath = propertiesToExtract[i].jsonPath;
        // Duplicate paths share one proto column, and BuildFields later gives each duplicate pair
        // a field over the same column.
        if (this.columnsByPath.ContainsKey(jsonPropertyOuterPath))
        {
          continue;
        }
        var column = new ProtoColumn(jsonPropertyOuterPath);
        this.columnsByPath.Add(jsonPropertyOuterPath, column);
      }
      this.protoColumns = this.columnsByPath.Values.ToArray();
    }

    public void AddValue(String jsonPath, JsonElement value)
    {
      var col = columnsByPath[jsonPath];
      // Detects a second match in the same row. For example, with arrayOrdinal 3, a column of
      // length 4 already holds this row's value, so this throws.
      if (col.Length == this.arrayOrdinal + 1)
      {
        throw new SystemFailureException(
          "Each json line has to have one and only json path to each specified property. " +
          "There are more than one property values found by json path " + StringUtil.InDoubleQuotes(jsonPath)
        );
      }
      // Objects and arrays are stored as indented JSON text. Scalars go through
      // JsonValueConverter.
      if (value.IsContainerElement())
      {
        col.Add(JsonElementHelpers.GetJson(value, true));
      }
      else
      {
        JsonValueConverter.AddJsonElement(col, value, false);
      }
    }

    public void FinishRow()
    {
      for (Int32 protoColumnIndex = 0; protoColumnIndex < protoColumns.Length; protoColumnIndex++)
      {
        var protoColumn = protoColumns[protoColumnIndex];
        // A length of arrayOrdinal + 1 means the path was found in this row.
        if (protoColumn.Length == this.arrayOrdinal + 1)
        {
          continue;
        }

        if (this.failOnMissingPath)
        {
          // Recovers the path for the message by finding the dictionary entry that owns this
          // column.
          var missingPropertyOrigin = columnsByPath
            .First(a => a.Value == protoColumns[protoColumnIndex])
            .Key;
          throw new Exception(
            "Missing json property " + missingPropertyOrigin
          );
        }
        else
        {
          // An error cell keeps the column aligned with the rows when missing paths are tolerated.
          protoColumn.AddError("Missing json property in one of json objects or arrays");
        }
      }
      this.arrayOrdinal++;
    }

    public Field[] BuildFields()
    {
      // Fields come back named by path, which lets each pair look up its column by jsonPath. The
      // paths are unique because the constructor deduplicated them.
      var rawOutputFields = DatasetModule.FromProtoColumns(this.protoColumns)
        .ToDictionary(a => a.Name, a => a);

      var fields = Array.ConvertAll(propertiesToExtract, a =>
      {
        Field automaticField = rawOutputFields[a.jsonPath];
        // Each requested pair becomes a field with its chosen name over the shared column, in the
        // order the properties were configured.
        return new Field(a.newColumnName, automaticField.Column);
      });
      return fields;
    }
  }
}
