namespace Morph.CSContracts
{
	using System.Linq;
	using System.Collections.Generic;
	using Morph.FSContracts;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Entities;
	using Morph.CSContracts.Entities.Transformations;

	/// <summary>
	/// Cross-cutting validation routines shared by all other validator objects.
	/// </summary>
	public static class ValidationUtil
	{
		public const string MsgInvalidColumnName = @"Column name cannot contain square brackets.";

		#region ValidateColumnName()
		/// <summary>
		/// Ensures that the name of the column is a valid column name.
		/// For example, a valid column name cannot contain square brackets.
		/// </summary>
		/// <param name="res">The collection of errors to which are added any errors resulting from validating the column name.</param>
		/// <param name="columnName">The name of the column to validate.</param>
		/// <param name="columnDisplayName">A short string used to refer to the column within any error messages.</param>
		/// <returns>True if the column name is valid, false otherwise.</returns>
		public static bool ValidateColumnName(ErrorCollection res, string columnName, string columnDisplayName)
		{
			// Only one error is added per call, whatever makes the name invalid.
			if (!ContractsUtil.IsValidColumnName(columnName))
			{
				res.AddError(new InvalidColumnNameError(columnDisplayName));
				return false;
			}
			return true;
		}
		#endregion

		#region ValidateRequiredStringProperty()
		/// <summary>
		/// Ensures that the string has a value (not empty, and not all whitespace chars, unless allowWhiteSpace parameter == true).
		/// </summary>
		/// <param name="res">The collection of errors to which are added any errors resulting from validating the property value. This parameter cannot be null.</param>
		/// <param name="value">The string value to check to make sure it isn't empty or all whitespace.</param>
		/// <param name="propertyName">The full name of the string property (used within any error messages).</param>
		/// <param name="allowWhiteSpace">If true, strings containing all whitespace are considered non-empty.</param>
		/// <returns>True if the string has a value (not empty, and not all whitespace, unless allowWhiteSpace parameter == true), false otherwise.</returns>
		public static bool ValidateRequiredStringProperty(ErrorCollection res, string value, string propertyName, bool allowWhiteSpace = false)
		{
			// With allowWhiteSpace, "  " passes and only null or "" fail; without it,
			// whitespace-only strings also fail.
			bool isValid = allowWhiteSpace ? (!string.IsNullOrEmpty(value)) : (!string.IsNullOrWhiteSpace(value));
			if (!isValid)
			{
				res.AddError(new MissingPropertyValueError(propertyName));
			}
			return isValid;
		}
		#endregion

		#region ValidateColumnExistence()
		/// <summary>
		/// Ensures that the column exists in the dataset.
		/// </summary>
		/// <param name="res">The collection of errors to which are added any errors resulting from validating column existence. This parameter cannot be null.</param>
		/// <param name="dataset">The dataset from which to check for column existence.</param>
		/// <param name="columnName">The name of the column for which to check existence.</param>
		/// <param name="tableName">The name of the table that the column is expected to exist in (may be null).</param>
		/// <returns>True if the column exists in the dataset, false otherwise.</returns>
		public static bool ValidateColumnExistence(ErrorCollection res, Dataset dataset, string columnName, string tableName = null)
		{
			// A null or empty column name counts as existing here; pair this with
			// ValidateRequiredStringProperty when the name is mandatory.
			if (!string.IsNullOrEmpty(columnName) && !ContractsUtil.ColumnExists(columnName, dataset))
			{
				res.AddError(new MissingColumnError(columnName, tableName));
				return false;
			}
			return true;
		}
		#endregion
		#region ValidateColumnsExistence()
		/// <summary>
		/// Ensures that all columns exist in the dataset.
		/// </summary>
		/// <param name="res">The collection of errors to which are added any errors resulting from validating column existence. This parameter cannot be null.</param>
		/// <param name="dataset">The dataset from which to check for column existence.</param>
		/// <param name="columnNames">The names of columns for which to check existence.</param>
		/// <param name="tableName">The name of the table that the columns are expected to exist in (may be null).</param>
		/// <returns>True if all columns exist in the dataset, false otherwise.</returns>
		public static bool ValidateColumnsExistence(ErrorCollection res, Dataset dataset, IEnumerable<string> columnNames, string tableName = null)
		{
			bool isValid = true;
			// An empty sequence adds no error and returns true; null or empty names inside it also
			// pass, because ValidateColumnExistence skips them.
			foreach (string colName in columnNames)
			{
				if (!ValidateColumnExistence(res, dataset, colName, tableName))
				{
					isValid = false;
					// Stops at the first missing column, so at most one MissingColumnError is
					// added per call even when several columns are missing.
					break;
				}
			}
			return isValid;
		}
		#endregion

		#region ValidateDuplicateNames()
		/// <summary>
		/// Ensures that none of the given names are duplicates of each other.
		/// </summary>
		/// <param name="res">The collection of errors to which are added any errors resulting from validating the names, cannot be null.</param>
		/// <param name="names">The names of the items to validate for duplication (cannot be null).</param>
		/// <param name="namesDescription">A description of the items whose names are being verified (the plural form will be used in any error messages, and this param cannot be null).</param>
		/// <returns>True if none of the names were duplicated, false otherwise.</returns>
		public static bool ValidateDuplicateNames(ErrorCollection res, IEnumerable<string> names, string namesDescription="names", bool ignoreCase=false)
		{
			// ignoreCase decides whether "Name" and "name" count as a duplicate pair.
			var duplicates = Util.GetDuplicateStrings(names, ignoreCase);
			if (duplicates.AnyFast())
			{
				// The verb agrees with the count: one duplicate gives "this is", several give
				// "these are", followed by the duplicates joined with ", ".
				string duplicatesStr = string.Format("The {0} should be unique, but {1} duplicated: {2}.", namesDescription, duplicates.Count == 1 ? "this is" : "these are", duplicates.FormatStrings(", "));
				// Unlike the other checks, this adds a plain message string rather than a typed
				// error object.
				res.Add(duplicatesStr);
				return false;
			}
			return true;
		}
		#endregion ValidateDuplicateNames

		#region ValidateCyclicalDependencies()
		/// <summary>
		/// Ensures that the transformations in the given project do not introduce any cyclical dependencies.
		/// </summary>
		/// <param name="res">The collection of errors to which are added any errors resulting from validating cyclic dependencies. This parameter cannot be null.</param>
		/// <param name="proj">The migration project whose transformations are to be validated.</param>
		public static void ValidateCyclicalDependencies(ErrorCollection res, Project proj)
		{
			foreach (TransformationBase trans in proj.Transformations)
			{
				// Only transformations with a second input table are checked; those without one
				// can add no dependency and are skipped.
				if (trans.SecondInput != null && trans.SecondInput.Table != null)
				{
					// Both branches below assign this, so the initial value is never read.
					bool isCyclical = true;
					// A derive-table transformation is checked against its SourceTable instead of
					// the second input's table.
					if (trans is DeriveTableTransformation)
					{
						DeriveTableTransformation dt = (DeriveTableTransformation)trans;
						isCyclical = MorphUtil.IsTableCyclicallyDependent(trans.Table, dt.SourceTable);
					}
					else
					{
						isCyclical = MorphUtil.IsTableCyclicallyDependent(trans.Table, trans.SecondInput.Table);
					}
					// The error is recorded only when the helper's result is true;
					// ArePropertiesValid is also cleared so the transformation itself carries the
					// failure.
					if (isCyclical)
					{
						trans.ArePropertiesValid = false;
						res.AddError(new CyclicalDependencyError(trans.DisplayNameAndLocation));
					}
				}
			}
		}
		#endregion
	}
}
