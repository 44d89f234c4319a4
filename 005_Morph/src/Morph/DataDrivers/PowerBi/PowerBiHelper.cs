/*
 * Static helpers that check and normalize Power BI object names before use. Each Prepare method
 * throws ArgumentException for a null, empty or whitespace-only name and otherwise returns the
 * name with trailing whitespace removed, because TrimEnd with an empty character array trims
 * whitespace. Leading whitespace is kept. GetQualifiedColumnName builds a quoted 'Table'[Column]
 * reference with the needed escaping.
 */
using System;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.PowerBi
{
	public static class PowerBiHelper
	{
		public static string PrepareDatasetName(string datasetName)
		{
			if(string.IsNullOrWhiteSpace(datasetName))
			{
				throw new ArgumentException("Dataset name must not be empty. If it is empty Power BI will take first available table name.", "datasetName");
			}
			return datasetName.TrimEnd(System.Array.Empty<char>());
		}

		public static string PrepareTableName(string tableName)
		{
			if(string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentException("Table name must not be empty. If it is empty PowerBI takes first available table name.", "tableName");
			}
			return tableName.TrimEnd(System.Array.Empty<char>());
		}

		public static string PrepareDataflowName(string dataflowName)
		{
			if(string.IsNullOrWhiteSpace(dataflowName))
			{
				throw new ArgumentException("Table name must not be empty. If it is empty Power BI will take first available table name.", "dataflowName");
			}
			return dataflowName.TrimEnd(System.Array.Empty<char>());
		}

		public static string PrepareReportName(string reportName)
		{
			if(string.IsNullOrWhiteSpace(reportName))
			{
				throw new ArgumentException("Report name must not be empty. If it is empty Power BI will take first available report or create a new one named ‘My Report’.", "reportName");
			}
			return reportName.TrimEnd(System.Array.Empty<char>());
		}

		public static string GetQualifiedColumnName(string tableName, string columnName)
		{
			StringUtil.EnsureNonEmptyStringArgument(tableName, "tableName");
			StringUtil.EnsureNonEmptyStringArgument(columnName, "columnName");

			// Escape quotes in table names and closing brackets in column names, as recommended by Microsoft Documentation: https://docs.microsoft.com/en-us/analysis-services/multidimensional-models/mdx/mdx-query-identifiers
			tableName = tableName.Replace("\'", "\'\'");
			columnName = columnName.Replace("]", "]]");

			// For table O'Brien and column Net]Amount the result is 'O''Brien'[Net]]Amount].
			return $"{'\''}{tableName}{'\''}[{columnName}]";
		}
	}
}
