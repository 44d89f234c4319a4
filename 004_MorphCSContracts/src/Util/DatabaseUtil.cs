/*
 * Prepares SQL query models before they run. If the column and expression types are not yet valid,
 * they are loaded from the data reader. Aggregated types are then derived from them, and HAVING
 * and compatibility checks run. Also matches expected column names against a table's actual
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.DataReaders;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;

namespace Morph.CSContracts.Util
{
  public static class DatabaseUtil
  {
    public static void PreprocessQueryModel(DataReaderBase dataReader, Query query, ParameterCollection parameters, CancellationToken token)
    {
      // Queries of any other type pass through unchanged.
      if (query.QueryType == QueryType.Sql)
      {
        SqlQueryModel model = query.Model;
        if (!model.AreColumnAndExpressionTypesValid)
        {
          var dbTableColumns = dataReader.GetColumns(model.FullTableName, token);
          // An empty column list is treated as a missing table or view.
          if (dbTableColumns.Count == 0)
          {
            throw new Exception(string.Format("Source table or view '{0}' does not exist", model.FullTableName));
          }
          var expressionTypes = dataReader.GetExpressionTypes(model, parameters, token);

          model.SetColumnAndExpressionTypes(dbTableColumns, expressionTypes);
          // Must come after SetColumnAndExpressionTypes, because the aggregated types are derived
          // from the model's newly set types.
          var aggregatedColumnTypes = DataReaderBase.GetAggregatedColumnTypes(model);
          model.SetAggregatedTypes(aggregatedColumnTypes);
        }
        else if (dataReader is SQLiteDataReader)
          ValidateMissingColumns(dataReader, model, token);

        var errors = new ErrorCollection();
        // HAVING errors are all reported, joined by CRLF, and are thrown before compatibility is
        // checked. Compatibility errors report only the first message.
        if (model.HavingConditionType == QueryConditionType.Conditions)
        {
          model.ValidateAggregationsForHaving(null, errors);
        }
        if (errors.Count > 0)
        {
          throw new Exception(errors.ConcatMessages("\r\n"));
        }

        model.ValidateCompatibility(errors);

        if (errors.Count > 0)
        {
          throw new Exception(errors[0].Message);
        }
      }
    }

    private static void ValidateMissingColumns(DataReaderBase dataReader, SqlQueryModel model, CancellationToken token, bool ignoreCase = false)
    {
      token.ThrowIfCancellationRequested();
      var cols = dataReader.GetColumns(model.FullTableName, token);
      DataConnectorHelpers.CheckForMissingColumns(cols, model.SelectedColumnNames, ignoreCase);
    }

    /// <summary>
    /// Returns one entry per expected name, keyed by that name as given, with the matching table
    /// column as the value. With ignoreCase, table columns ["ID","Name"] and expected ["id"] give
    /// {"id": ID}. Without ignoreCase, the same input throws and names "id" as missing.
    /// </summary>
    public static Dictionary<string, DbColumn> GetRequiredDbColumns(IEnumerable<DbColumn> dbTableColumns, IEnumerable<string> expectedDbColumns, bool ignoreCase)
    {
      if (ignoreCase)
      {
        if (!expectedDbColumns.IsUnique(true))
        {
          throw new Exception("There are columns with the same name in resulting database table. Please make all column names distinct.");
        }

        if (!dbTableColumns.Select(c => c.Name).IsUnique(true /* ignore case */))
        {
          throw new Exception("There are columns with the same name in selected database table. Please make all column names distinct.");
        }
      }

      // Without ignoreCase no duplicate check runs. Duplicate table names then make ToDictionary
      // throw ArgumentException, and so do duplicate expected names in the final ToDictionary.
      IEqualityComparer<string> comparer = ignoreCase ? (IEqualityComparer<string>)StringComparer.InvariantCultureIgnoreCase : EqualityComparer<string>.Default;
      var allDbTableColumns = dbTableColumns.ToDictionary(c => c.Name, c => c, comparer);
      var missingDbColumns = expectedDbColumns.Except(allDbTableColumns.Keys, comparer);
      if (missingDbColumns.Any())
      {
        throw new Exception(MessagesUtil.ItemNames(missingDbColumns.ToList(), "Field", "Fields", StringUtil.InQuotes) + " in database table don't match with the mapped fields");
      }

      return expectedDbColumns.ToDictionary(c => c, c => allDbTableColumns[c]);
    }
  }
}
