using Renmerix.CSContracts.AdvancedDataTypes;
using Renmerix.CSContracts.Errors;
using Renmerix.CSContracts.Parameters;
using Renmerix.CSContracts.Queries;
using Renmerix.CSContracts.Util;
using Renmerix.DataServices;
using Renmerix.FSContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Renmerix.CSContracts.DataConnectors.SqlDialects
{
		#region Base class
		/// <summary>
		///     Defines behaviors specific to a particular SQL database.
		///     Sometimes these differences are caused by SQL specifics,
		///     sometimes by underlying database software.
		/// </summary>
		public abstract class SqlDialectBase
		{
				public const string NULL_LITERAL = "NULL";

				#region Abstract or virtual members

				#region General props
				/// <summary>
				///     Indicates whether SQL engine supports such constructs as CREATE TABLE IF NOT EXISTS, see also http://en.wikipedia.org/wiki/IF_%28SQL%29
				/// </summary>
				public abstract bool IsCreateTableIfNotExistsSupported { get; }

				/// <summary>
				///		Indicates whether SQL engine supports DROP TABLE IF EXISTS command.
				/// </summary>
				public abstract bool IsDropTableIfExistsSupported { get; }

				/// <summary>
				///		Indicates whether SQL engine supports TRUNCATE command.
				/// </summary>
				public abstract bool IsTruncateSupported { get; }

				/// <summary>
				///     Indicates whether SQL engine supports prefixing DATE and DATETIME literals with the appropriate keywords, such as DATE '2015-12-31' instead of just '2015-12-31', etc.
				///     To clearly distinguish these from TEXT literals.
				/// </summary>
				public abstract bool IsDateTimeKeywordsSupported { get; }

				/// <summary>
				///     Indicates whether SQL engine requires prefixing DATE and DATETIME literals with the appropriate keywords, such as DATE '2015-12-31' instead of just '2015-12-31', etc.
				/// </summary>
				public abstract bool IsDateTimeKeywordsRequired { get; }

				/// <summary>
				///		Indicates whether SQL engine processes comparison operations with NULL-s differently than any other values (and as a consequence returns NULL as a matching result).
				///		For example, http://sqlite.org/lang_expr.html#execexpr
				/// </summary>
				public abstract bool IsNullAllowedInMatching { get; }

				/// <summary>
				///     Returns string literal that represents TRUE value in the SQL engine, for example, 'TRUE'.
				/// </summary>
				public abstract string TrueLiteral { get; }

				/// <summary>
				///     Returns string literal that represents FALSE value in the SQL engine, for example, 'FALSE'.
				/// </summary>
				public abstract string FalseLiteral { get; }

				/// <summary>
				/// 	Returns some symbol to be prepended to special symbols % and _ in LIKE expressions. Please note that LIKE syntax and escape symbols may vary in different RDBMSs, see also https://msdn.microsoft.com/en-us/library/ms179859.aspx.
				/// </summary>
				public abstract string LikeEscapeSymbol { get; }

				/// <summary>
				///		Returns a keyword to be used in CREATE TABLE commands to make a temporary table, if any.
				/// </summary>
				public abstract string TempTableKeyword { get; }

				/// <summary>
				///		Returns whether the default or the only implementation of SQL engine supports NOT NULL constraints on table column.
				/// </summary>
				public abstract bool IsNotNullColumnConstraintSupported { get; }

				/// <summary>
				///		Returns whether the default or the only implementation of SQL engine supports UNIQUE constraints on table column.
				/// </summary>
				public abstract bool IsUniqueColumnConstraintSupported { get; }

				/// <summary>
				///		Indicates whether SQL engine automatically aborts the containing transaction in case of any type of error.
				/// </summary>
				public abstract bool IsTransactionAbortedByError { get; }

				/// <summary>
				///		Indicates whether SQL engine supports SAVEpointS within transactions, and whether it supports the TO clause of the ROLLBACK TO [SAVEPOINT] command.
				/// </summary>
				public abstract bool IsRollbackToSavepointSupported { get; }

				/// <summary>
				///		Returns the keyword that prefixes DATETIME literals.
				/// </summary>
				public virtual string DateTimeLiteralKeyword
				{
						get { return "TIMESTAMP"; }
				}

				/// <summary>
				///		Returns the format used to write DATE literals.
				/// </summary>
				public virtual string DateLiteralFormat
				{
						get { return "yyyy-MM-dd"; }
				}

				/// <summary>
				///		Returns the format used to write DATETIME literals.
				/// </summary>
				public virtual string DateTimeLiteralFromat
				{
						get { return "yyyy-MM-dd HH:mm:ss"; }
				}

				/// <summary>
				///		Indicates whether SQL engine supports transactions.
				/// </summary>
				public virtual bool IsTransactionsSupported
				{
						get { return true; }
				}

				/// <summary>
				///		Indicates whether expressions must be referred to by their aliases in GROUP BY and HAVING clauses.
				/// </summary>
				public virtual bool IsExpressionAliasInGroupByAndHavingRequired
				{
						get { return false; }
				}
				#endregion		

				#region Wrappers for identifiers (e.g. table and column names)

				/// <summary>
				///     By default encloses an identifier in "double quotes", passing escapeDelimiters=true. Overrides in specific dialects may use different characters for quoting and may use different escape patterns, etc.
				/// </summary>
				public abstract string WrapName(string name);

				/// <summary>
				///		Throws an appropriate exception if passed parameter is not a valid identifier (for example, table, schema or column name). All schema's methods should pass string to this method to make sure that unescaped double quote characters won't cause run-time errors.
				/// </summary>
				public abstract void ValidateQuotedIdentifier(string identifier);
				#endregion

				#region Generated SQL commands	

				/// <summary>
				///     Generates an SQL query based on a query model. In the simplest case this returns everything following "SELECT". Can be overriden in specific subclasses to tailor the queyr if needed.
				/// </summary>		
				protected abstract string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters);
	
				/// <summary>
				/// 	Returns the most basic data type for a particular column in a table.
				/// </summary>
				public abstract DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType);
				#endregion

				#region Data types and native to generic types mappings

				/// <summary>
				/// 	Returns only the most basic data types supported by this dialect.
				/// </summary>
				protected abstract DataType[] _GetDataTypes();

				/// <summary>
				/// 	Returns the dialect-specific definition of an extended column type.
				/// </summary>
				protected abstract string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null);
				#endregion
				#endregion

				#region Shared infrastructure

				public SqlDialectBase()
				{
						// The type-name sets other than SystemSchemas are never created here, so
						// GetColumnType fails until a subclass assigns them.
						SystemSchemas = new HashSet<string>();
				}

				#region Type names
				protected HashSet<string> NumberTypes { get; set; }

				protected HashSet<string> DateTypes { get; set; }

				protected HashSet<string> TimestampTypes { get; set; }

				protected HashSet<string> TextTypes { get; set; }

				public HashSet<string> SystemSchemas { get; set; }
				#endregion

				#region Identifiers
				/// <summary>
				///     Core part of WrapName method.
				///     wraps identifier between open and close delimiter.
				/// </summary>
				public string WrapNameWith(string name, bool escapeDelimiters, string openDelimiter, string closeDelimiter = null)
				{
						// If no closing delimiter is given, the opening one is used for both
						// sides, as with "double quotes".
						if (closeDelimiter == null)
						{
								closeDelimiter = openDelimiter;
						}
						if (escapeDelimiters)
						{
								// Only the closing delimiter is doubled, which is the usual escape
								// inside quoted identifiers. For example, with [ and ], a name a]b
								// becomes [a]]b].
								name = name.Replace(closeDelimiter, closeDelimiter + closeDelimiter);
						}
						return openDelimiter + name + closeDelimiter;
				}

				/// <summary>
				///     <code>
				///		if (DbTable.Schema is null / empty)
				///			return WrapName(DbTable.Name);
				/// Else
				///			return WrapName(DbTable.Schema) + "." + WrapName(DbTable.Name);
				///		</code>
				/// </summary>
				public string WrapDbTableName(DbTable table)
				{
						// With no schema, the name is a single wrapped identifier. Otherwise the
						// result is "schema"."name", each part wrapped on its own so that a dot
						// inside a name is never read as a separator.
						string result = WrapName(table.Name);
						if (!String.IsNullOrEmpty(table.Schema))
						{
								result = WrapName(table.Schema) + "." + result;
						}
						return result;
				}

				/// <summary>
				///     Typically returns <code>WrapDbTableName(table) + "." + WrapName(columnName)</code>
				/// </summary>
				public string WrapColumnName(DbTable table, string columnName)
				{
						return WrapDbTableName(table) + "." + WrapName(columnName);
				}

				/// <summary>
				///		Attempts to parse a dot-separated name (schema and table name), quote them and return a representation of a table as a couple of strings.
				/// </summary>
				public DbTable ParseTableName(string tableName)
				{
						if (tableName == null) { throw new NullReferenceException("Schema.ParseTableName: tableName parameter is required and must not be null."); }
						if (string.IsNullOrWhiteSpace(tableName))
						{
								throw new Exception("Schema.ParseTableName: tableName parameter is required and must not be an empty or white space-only string");
						}
						// The name is split on every dot, so a name that itself contains a dot
						// cannot be given here, even inside quotes.
						string[] parts = tableName.Split('.');
						// This allows exactly "table" or "schema.table", with neither part blank.
						// For example, "a.b.c", ".t" and "s." all throw.
						if (parts.Length > 2 || string.IsNullOrWhiteSpace(parts[0]) || parts.Length > 1 && string.IsNullOrWhiteSpace(parts[1]))
						{
								throw new Exception(string.Format("Schema.ParseTableName: can't parse table points name \"{0}\",  two-part dot-separated name expected e.g. \"schema.tablename\".", tableName));
						}
						string left, right;

						for (int i = 0; i < parts.Length; i++)
						{
								// Both parts are validated before they are stored, so a DbTable
								// built here has already passed the dialect's identifier check.
								ValidateQuotedIdentifier(parts[i]);
						}

						if (parts.Length == 2)
						{
								left = parts[0];
								right = parts[1];
						}
						else
						{
								// A one-part name gets an empty schema, which WrapDbTableName
								// reads as no schema prefix.
								left = string.Empty;
								right = parts[0];
						}
						return new DbTable(left, right);
				}

				#endregion

				#region Values
				/// <summary>
				/// 	Escapes quotes and wraps text in quotes to turn it into an SQL string literal that can be inserted into the query.
				/// </summary>
				public virtual string TextLiteral(string text, bool escapeQuotes = true)
				{
						if (escapeQuotes)
						{
								// Each apostrophe is doubled, which is the standard way to escape
								// quotes in an SQL string, e.g. O'Brien becomes 'O''Brien'. The
								// literal may contain no other escaping.
								text = text.Replace("'", "''"); // "''"
						}
						return text.InQuotes();
				}

				/// <summary>
				/// 	Escapes special symbols % and _ in LIKE pattern to be used within expressions with LIKE syntax.
				/// </summary>
				public virtual string EscapeForLike(string text)
				{
						// Example with a backslash as the escape symbol: 50%_off becomes
						// 50\%\_off. The LIKE expression must declare the same escape character,
						// and an escape symbol already in the text is doubled first.
						return string.IsNullOrEmpty(LikeEscapeSymbol) ? text : text.Replace(LikeEscapeSymbol, LikeEscapeSymbol + LikeEscapeSymbol).Replace("%", LikeEscapeSymbol + "%").Replace("_", LikeEscapeSymbol + "_");
				}

				/// <summary>
				/// 	Generates expression that casts a DATE or DATETIME expression to a TEXT expression so that time of a datetime value dares to the SELECT result. http://scarydba.wordpress.com/2011/02/17/datetime-rounded-incorrectly-and-other-myths/ 
				/// </summary>
				public virtual string CastDateTimeWithTruncation(string expression)
				{
						return "(" + expression + ")";
				}

				/// <summary>
				/// 	Generates expression that casts a DATE or DATETIME expression to a TEXT expression so that time of a datetime value dares to the SELECT result. http://scarydba.wordpress.com/2011/02/17/datetime-rounded-incorrectly-and-other-myths/ 
				/// </summary>
				public virtual string CastDateTimeWithRounding(string expression)
				{
						// The rounding keeps 3 decimal places.
						return "ROUND((" + expression + "), 3)";
				}

				/// <summary>
				///		Casts literal value 'NULL' so that scalar subqueries in column list does NOT return the default data type of the corresponding literal value and instead return a specific type.
				/// </summary>
				public virtual string CastedNullLiteral(DbColumnType columnType)
				{
						throw new NotImplementedException("SqlDialect.CastedNullLiteral: implementation is not known for this SQL engine.");
				}

				/// <summary>
				///		Converts a text content of a cell into a string value suitable for insertion into SQL command. If the text value parses as a number then it's formatted using IValueFormatProvider, otherwise it's properly quoted and escaped
				/// </summary>
				protected string CellToLiteral(Cell cell)
				{
						// The numeric check must come before IsText, because IsText is true for
						// every kind that is not number, boolean, nothing or error.
						if (cell.IsNumber)
						{
								// Numbers are formatted with the invariant culture, so the decimal
								// separator is always "." whatever the machine locale is, e.g.
								// 1234.5 and not 1234,5.
								return ((Cell.Number)cell).Item.ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
						if (cell.IsBoolean)
						{
								if (!((Cell.Boolean)cell).Item)
								{
										return this.FalseLiteral;
								}
								return this.TrueLiteral;
						}
						if (cell.IsText) // .IsText returns true for any object that is not IsNumber, IsBoolean, IsNothing, IsError, so previous checks should go first.
						{
								return TextLiteral(cell.Content);
						}
						if (cell.IsNothing || cell.IsError)
						{
								return "NULL";
						}
						// if a new type of value is added to cell then program behavior should not silently continue.
						throw new Exception("SqlDialect.CellToLiteral: unexpected cell type");
				}

				/// <summary>
				/// 	Converts text content of a cell into string literals suitable for insertion into the query.
				/// </summary>
				public string CellToLiteral(Cell cell, DbColumnType columnType, bool castNullLiteral = false, bool textDatesMode = false)
				{
						string result;

						// will return NULL if value cannot be converted appropriately to the expected type, so that errors don't harm the exporting process
						switch (columnType)
						{
								case DbColumnType.Number:
										if (cell.IsNumber)
										{
												result = ((Cell.Number)cell).Item.ToString(System.Globalization.CultureInfo.InvariantCulture);
										}
										else if (cell.IsBoolean)
										{
												// A boolean going into a number column becomes 1 or
												// 0.
												result = (((Cell.Boolean)cell).Item ? 1 : 0).ToString();
										}
										else
										{
												result = null;
										}
										break;
								case DbColumnType.Date:
								case DbColumnType.DateTime:
										result = null;
										string unquoted = null;
										// Dates must be passed as TEXT of number according to column type if "Text dates mode" is activated, otherwise will be assumed to be dates.
										if (textDatesMode)
										{
												if (cell.IsNumber || cell.IsText) { unquoted = cell.Content; }
										}
										else
										{
												// Outside text-dates mode, only numeric cells are
												// treated as dates. Text in a date column becomes
												// NULL.
												if (cell.IsNumber) // DATES are stored as NUMBERS give the are not are not "input as text" by user
												{
														string format = (columnType == DbColumnType.Date ? this.DateLiteralFormat : this.DateTimeLiteralFromat);
														unquoted = ContractsUtil.FormatNumberAsDateUnsafe(cell, format);
												}
										} if (unquoted != null)
										{
												unquoted = unquoted.InQuotes();
												// Don't forget to execute something like "ALTER SESSION SET NLS_TIMESTAMP_FORMAT='YYYY-MM-DD HH24:MI:SS.FF9';" to configure sessions properly and get rid of microsoft Access.
												if (IsDateTimeKeywordsSupported)
												{
														// Example: for a date 2015-12-31 the result is DATE
														// '2015-12-31'. A DateTime value gets
														// DateTimeLiteralKeyword instead, TIMESTAMP
														// '2015-12-31 13:45:00' by default.
														if (columnType == DbColumnType.Date)
														{
																unquoted = "DATE " + unquoted;
														}
														else
														{
																unquoted = this.DateTimeLiteralKeyword + " " + unquoted;
														}
												}
												result = unquoted;
										}
										break;
								case DbColumnType.Boolean:
										if (cell.IsBoolean)
										{
												// Only true boolean cells map to the dialect's TRUE
												// and FALSE literals. Numbers such as 1 in a boolean
												// column become NULL.
												result = ((Cell.Boolean)cell).Item ? this.TrueLiteral : this.FalseLiteral;
										}
										else
										{
												result = null;
										}
										break;
								case DbColumnType.Other:
								default:
										// interprets value as text, unless it is NULL or ERROR
										if (cell.IsNothing || cell.IsError)
										{
												result = null;
										}
										else
										{
												result = this.TextLiteral(cell.Content);
										}
										break;
						}
						if (result == null)
						{
								// If a literal is needed for NULL then the server dialect selects a literal that close to its native data type, different dialects and engines may use different NULL literals for the same types.
								result = castNullLiteral ? CastedNullLiteral(columnType) : "NULL";
						}
						return result;
				}

				/// <summary>
				/// 	Converts text value of a cell into string literals suitable for insertion into the query.
				/// </summary>
				public string StringToLiteral(string value, DbColumnType columnType, bool escapeQuotesInText)
				{
						switch (columnType)
						{
								case DbColumnType.Number:
										// Number and boolean values are returned verbatim, with no
										// validation or quoting. The caller has to supply valid
										// SQL tokens.
										return value;
								case DbColumnType.Date:
								case DbColumnType.DateTime:
										// Date values are quoted as given and not reformatted.
										// IsDateTimeKeywordsRequired decides whether DATE or
										// TIMESTAMP goes in front.
										value = value.InQuotes();
										// Don't forget to execute something like "ALTER SESSION SET NLS_TIMESTAMP_FORMAT='YYYY-MM-DD HH24:MI:SS.FF9';" to configure sessions properly and get rid of microsoft Access.
										if (IsDateTimeKeywordsRequired)
										{
												if (columnType == DbColumnType.Date)
												{
														value = "DATE " + value;
												}
												else
												{
														value = this.DateTimeLiteralKeyword + " " + value;
												}
										}
										return value;
								case DbColumnType.Boolean:
										return value;
								case DbColumnType.Other:
								case DbColumnType.Text:
										// escapeQuotesInText set to false suits text that is
										// already escaped. Escaping it a second time would double
										// its apostrophes again.
										return this.TextLiteral(value, escapeQuotesInText);
								default:
										// Anything outside the listed column types throws here,
										// unlike CellToLiteral, which treats it as Other.
										throw new UnsupportedEnumValueException(columnType);
						}
				}

				/// <summary>
				/// 	Converts value of a parameter to an SQL string suitable for insertion into the query replacing the corresponding parameterized expression,  according to the rules of SQL engine of the current database.
				/// In case of DATE and DATETIME parameters, '$param' is inserted without a keyword e.g. DATE '$param', the usual rules of converting numbers and text are applied, including multi-file mode and HTML codes. This mode is only suitable for fully manual editing of queries.
				/// </summary>
				public string ParameterValueToLiteralValue(ParameterBase parameter)
				{
						// the safe hack of escaping apostrophes used throughout the rest of  SqlConnector is not applied for parameters: they are considered configured appropriately by the user

						if (parameter == null) { throw new ArgumentNullException("SqlDialect.ParameterValueToLiteralValue: parameter argument value must not be null"); }
						if (!parameter.IsEvaluated)
						{
								throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" is not evaluated yet.");
						}
						// Text values are returned exactly as evaluated, with no quoting or
						// escaping. The surrounding query text must already supply quotes where
						// they are needed.
						if (parameter.IsEvaluatedText)
						{
								return parameter.EvaluatedTextValue;
						}
						if (parameter.IsEvaluatedNumber)
						{
								// A numeric date parameter is written with DateLiteralFormat only,
								// with no quotes and no DATE keyword, e.g. 2015-12-31. The time
								// part is dropped.
								if (parameter is DateParameter)
								{
										return parameter.EvaluatedDateValue.ToString(this.DateLiteralFormat);
								}
								return parameter.EvaluatedDecimalNumberValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
						if (parameter.IsEvaluatedBoolean)
						{
								if (!parameter.EvaluatedBooleanValue)
										return FalseLiteral;
								else
										return TrueLiteral;
						}
						// An empty result inserts nothing at all, so the placeholder simply
						// vanishes from the SQL. It is not written as NULL.
						if (parameter.IsEvaluatedNothing)
						{
								return string.Empty;
						}
						if (parameter.IsEvaluatedError)
						{
								throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" returns error " + parameter.EvaluatedErrorValue + ".");
						}
						// Any other result kind is rejected so that a new value type cannot pass
						// through unnoticed.
						throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" returned value of unsupported type \"" + parameter.Result.Value.GetType().FullName + "\"");
				}

				/// <summary>
				/// 	Converts value of a parameter to an SQL string suitable for insertion into the query replacing the corresponding parameterized expression,  according to the rules of SQL engine of the current database and the supplied DbColumnType.
				/// In case of DATE and DATETIME parameters, '$param' is inserted without a keyword e.g. DATE '$param', the usual rules of converting numbers and text are applied, including multi-file mode and HTML codes. This mode is only suitable for fully manual editing of queries.
				/// </summary>
				public string ParameterValueToLiteralValue(ParameterBase parameter, DbColumnType columnType)
				{
						// the safe hack of escaping apostrophes used throughout the rest of  SqlConnector is not applied for parameters: they are considered configured appropriately by the user

						if (parameter == null) { throw new ArgumentNullException("SqlDialect.ParameterValueToLiteral: parameter argument value must not be null"); }
						if (!parameter.IsEvaluated)
						{
								throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" is not evaluated yet.");
						}
						if (columnType == DbColumnType.Date || columnType == DbColumnType.DateTime)
						{
								// For date columns, text is passed through verbatim and date
								// values are formatted without quotes. Number, boolean and empty
								// results throw instead of falling back to the untyped conversion.
								if (parameter.IsEvaluatedText)
								{
										return parameter.EvaluatedTextValue;
								}
								else if (parameter.IsEvaluatedDate)
								{
										// Date columns use the date-only format, e.g. 2015-12-31.
										// DateTime columns use the seconds format, e.g. 2015-12-31
										// 13:45:00.
										string format = (columnType == DbColumnType.Date ? this.DateLiteralFormat : this.DateTimeLiteralFromat);
										return parameter.EvaluatedDateValue.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
								}
								else
								{
										throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" returned value of unsupported type for a DATE or DATETIME columns: either Text or Date values are expected.");
								}
						}
						return ParameterValueToLiteralValue(parameter);
				}

				/// <summary>
				/// 	Converts value of a parameter to an SQL string suitable for insertion into the query replacing the corresponding parameterized expression,  according to the rules of SQL engine of the current database and the supplied DbColumnType.
				/// In case of DATE and DATETIME parameters, the numeric values of cells are converted to text, HTML codes are removed, and their values are inserted within quotes according to the rules of the corresponding DBMS version.
				/// </summary>
				public string ParameterValueToLiteral(ParameterBase parameter, DbColumnType columnType)
				{
						// the safe hack of escaping apostrophes used throughout the rest of  SqlConnector is not applied for parameters: they are considered configured appropriately by the user

						if (parameter == null) { throw new ArgumentNullException("SqlDialect.ParameterValueToLiteral: parameter argument value must not be null."); }
						if (!parameter.IsEvaluated)
						{
								throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" is not evaluated yet.");
						}
						// Error results are rejected before any type handling, so an error value
						// never turns into a NULL literal here.
						if (parameter.IsEvaluatedError)
						{
								throw new Exception("SqlDialect.ParameterValueToLiteralValue: parameter \"" + parameter.Name + "\" returns error " + parameter.EvaluatedErrorValue + ".");
						}
						if (columnType == DbColumnType.Date || columnType == DbColumnType.DateTime)
						{
								if (parameter.IsEvaluatedText)
								{
										return StringToLiteral(parameter.EvaluatedTextValue, columnType, escapeQuotesInText: true);
								}
								else if (parameter.IsEvaluatedNumber && parameter is TextParameter)
								{
										decimal evaluatedDecimalNumberValue = parameter.EvaluatedDecimalNumberValue;
										// A whole, positive number that is not an OA date is
										// treated as text, e.g. 20151231 becomes '20151231', and
										// the server is left to parse it. Other numbers fall
										// through to CellToLiteral below.
										if (!ContractsUtil.IsOADate(evaluatedDecimalNumberValue) && evaluatedDecimalNumberValue.IsWholeNumber() && evaluatedDecimalNumberValue > 0)
										{
												return StringToLiteral(evaluatedDecimalNumberValue.ToString(System.Globalization.CultureInfo.InvariantCulture), columnType, escapeQuotesInText: true);
										}
								}
						}
						else
						{
								// support for literal references to other parameters, including parameters of datetime type
								if (parameter is DateParameter)
								{
										switch (columnType)
										{
												case DbColumnType.Text:
												case DbColumnType.Other:
														return this.TextLiteral(((DateParameter)parameter).EvaluatedValueToString());
												default:
														return NULL_LITERAL;
										}
								}
						}
						// All remaining cases go through the typed cell conversion. Values that do
						// not fit the column type become NULL rather than raising an error.
						return CellToLiteral(parameter.Result.Value, columnType);
				}

				/// <summary>
				/// 	A template that can be used implementing IsNullAllowedInMatching == false for SQL engines that assume NULL equals to NULL.
				/// </summary>
				public virtual string GenerateNullSafeComparison(string expression1, string expression2)
				{
						return string.Join(string.Empty, new string[] { "((", expression1, " = ", expression2, " OR (", expression1, " IS NULL AND ", expression2, " IS NULL)))" });
				}

				/// <summary>
				/// 	Generates an SQL command for a select item of type = Expression.
				/// </summary>
				public string GenerateExpression(SqlQueryModel model, SqlSelectItem selectItem)
				{
						if (selectItem.Type != SqlSelectItemType.Expression)
						{
								throw new ArgumentException("Internal error: expected a select item containing an expression. Please report this error tho the developers.");
						}

						var expression = model.Expressions.FindByKey(selectItem.Name);
						if (expression == null)
						{
								throw new Exception(string.Format("The query refers to undefined subexpression #SQL:{0}", selectItem.Name));
						}
						return expression.Expression;
				}

				/// <summary>
				/// 	Generate a column name or expression for a SELECT item, adding appropriate aggregation functions if needed.
				/// </summary>
				public string GenerateAggregationExpression(SqlQueryModel model, SqlSelectItem selectItem)
				{
						if (selectItem.Aggregation == SqlAggregationType.None)
						{
								throw new Exception(
										(selectItem.Type == SqlSelectItemType.Column
												? "Internal error: expected a select item with a valid aggregation type for the column:"
												: "Internal error: expected a select item with a valid aggregation type for the expression:")
										+ " " + WrapName(selectItem.Name) + "."
								);
						}
						if (selectItem.Type == SqlSelectItemType.Column)
						{
								return GenerateAggregationExpression(WrapName(selectItem.Name), selectItem.Aggregation);
						}
						if (selectItem.Type == SqlSelectItemType.Expression)
						{
								return GenerateAggregationExpression(GenerateExpression(model, selectItem), selectItem.Aggregation);
						}
						// unexpected enum value
						throw new UnsupportedEnumValueException(selectItem.Type);
				}

				/// <summary>
				/// 	Generate a column name or expression for a SELECT item, adding appropriate aggregation functions if needed.
				/// </summary>
				public virtual string GenerateAggregationExpression(string aggregatedExpression, SqlAggregationType aggregationType)
				{
						switch (aggregationType)
						{
								case SqlAggregationType.None:
										return aggregatedExpression;
								case SqlAggregationType.Count:
										return "COUNT(" + aggregatedExpression + ")";
								case SqlAggregationType.CountDistinct:
										return "COUNT(DISTINCT " + aggregatedExpression + ")";
								case SqlAggregationType.Sum:
										return "SUM(" + aggregatedExpression + ")";
								case SqlAggregationType.Avg:
										return "AVG(" + aggregatedExpression + ")";
								case SqlAggregationType.Min:
										return "MIN(" + aggregatedExpression + ")";
								case SqlAggregationType.Max:
										return "MAX(" + aggregatedExpression + ")";
								default:
										throw new UnsupportedEnumValueException(aggregationType);
						}
				}

				/// <summary>
				/// 	Generates a core of an SQL SELECT query: a list of columns and expressions to be included in the result set, renamed if they have aliases. Used by subclasses in their implementation of _GenerateSql method.
				/// </summary>
				public string GenerateColumnExpression(SqlQueryModel model, SqlSelectItem selectItem)
				{
						// Aggregated items always get AS plus the alias, because the aggregate has
						// no name of its own.
						if (selectItem.Aggregation != SqlAggregationType.None)
						{
								return GenerateAggregationExpression(model, selectItem) + " AS " + WrapName(selectItem.Name);
						}
						// A plain column is written without AS, so its result name is the column
						// name itself.
						if (selectItem.Type == SqlSelectItemType.Column)
						{
								return WrapName(selectItem.Name);
						}
						if (selectItem.Type == SqlSelectItemType.Expression)
						{
								return GenerateExpression(model, selectItem) + " AS " + WrapName(selectItem.Name);
						}
						// Unexpected enum value
						throw new UnsupportedEnumValueException(selectItem.Type);
				}

				/// <summary>
				/// 	Does nothing by default; on some SQL engines it should add a BEGIN and END around multiple SQL statements.
				/// </summary>
				public virtual void WrapMultipleSqlStatementsIfRequired(StringBuilder sb)
				{

				}

				/// <summary>
				/// 	Generates a full SQL query using the provided model and with all parameters inserted, or parameters not inserted.
				/// Applies row limits from model and query settings.
				/// </summary>
				public string GenerateSql(Query query, ParameterCollection parameters, bool insertParameters)
				{
						// Model-based queries are built from the model. Other queries keep their
						// stored statement text and only get parameter substitution.
						if (query.QueryType == QueryType.Query)
						{
								return GenerateSql(parameters, query.Model, insertParameters);
						}
						// handling old style query statements, insert parameters manually
						if (insertParameters)
						{
								return InsertParameters(parameters, query.Statement);
						}
						return query.Statement;

				}

				/// <summary>
				/// 	Generates a full SQL query passing all properties out of parameters.
				/// </summary>
				public string GenerateSql(ParameterCollection parameters, SqlQueryModel model, bool insertParameters)
				{
						// check for and handle some special cases first
						if (model.SelectItems.Count == 0)
						{
								return string.Empty;
						}
						// The row limit is validated only when a limit is set, and only the first
						// error is reported.
						if (!model.SelectAllRows)
						{
								ErrorCollection errors = new ErrorCollection();
								model.ValidateRows(errors, parameters);
								if (errors.Any())
								{
										throw new Exception(errors.First().Message);
								}
						}
						var sql = _GenerateSql(model, parameters, insertParameters);
						// Parameters are replaced after the dialect has built the text, so
						// placeholders written by _GenerateSql are substituted as well.
						if (insertParameters)
						{
								sql = InsertParameters(parameters, sql);
						}
						return sql;
				}

				/// <summary>
				/// 	Replaces all parameterized expressions within a blob of text (an entire SQL query) with their values converted by the ParameterValueToLiteralValue() method. 
				/// </summary>
				public string InsertParameters(ParameterCollection parameters, string sql)
				{
						// Every placeholder is replaced through ParameterValueToLiteralValue.
						// Parameter values are therefore pasted in raw and never escaped.
						return parameters.InsertInText(sql, false, ParameterValueToLiteralValue);
				}

				/// <summary>
				///		Wraps the main table name (with schema) to use in SELECT, INSERT and other clauses.
				/// </summary>
				protected string GetTableName(SqlQueryModel model)
				{
						string result = string.Empty;
						if (!String.IsNullOrWhiteSpace(model.Schema))
						{
								result = result + WrapName(model.Schema) + ".";
						}
						result += WrapName(model.TableName);
						return result;
				}

				/// <summary>
				/// 	Returns a FROM clause for an SQL SELECT statement as a string starting with a single space.
				/// </summary>
				protected string GetFrom(SqlQueryModel model)
				{
						return " FROM " + GetTableName(model);
				}

				/// <summary>
				/// Returns a string that starts with SELECT this operator SELECT. 
				/// </summary>
				protected string GetSelect(SqlQueryModel model)
				{
						var result = "SELECT ";
						if (model.UseDistinct)
						{
								result = result + "DISTINCT ";
						}
						return result;
				}

				/// <summary>
				/// 	Returns a string for a SELECT list of SQL command.
				/// </summary>
				protected string GetSelectColumns(SqlQueryModel model)
				{
						if (model.SelectItems.Any())
						{
								string result = "";
								// columns with aliases serve as an excellent way to generate safe headers for output files.
								// Also, synthetic column names are generated in case no alias is supplied by user.
								// Also, the same database column may be used more than once, when needed.

								foreach (SqlSelectItem item in model.SelectItems)
								{
										// A separator is added only once something has been
										// written. This relies on GenerateColumnExpression never
										// returning blank text.
										if (!string.IsNullOrWhiteSpace(result))
										{
												result += ", ";
										}
										result += GenerateColumnExpression(model, item);
								}
								return result;
						}
						return string.Empty;
				}

				/// <summary>
				/// 	A version of GetSelectColumn that supports SELECT * corrected by providing an shorthand notation for scanning additional columns, for example, 
				/// 	to support WHERE x IN (select y ...) queries. 
				/// </summary>	
				protected string GetSelectColumns(SqlQueryModel model, string additionalColumns)
				{
						if (string.IsNullOrEmpty(additionalColumns))
						{
								return GetSelectColumns(model);
						}
						// either original select columns are present in the model, or model selects star and we need to generate a substitute for SELECT *
						return (model.SelectItems.Any() ? GetSelectColumns(model) : GetTableName(model) + ".* ") + ", " + additionalColumns;
				}
		
				/// <summary>
				/// 	Returns a WHERE expression for SQL SELECT, DELETE, UPDATE commands or the corresponding subqueries. For the root-level expression returns empty string if there are no WHERE conditions.	
				/// </summary>
				public string GetWhereConditions(SqlQueryModel model, ParameterCollection parameters, bool insertParameters, bool indentFirstLevel)
				{
						// Custom conditions are returned exactly as typed, with no parameter
						// substitution at this step.
						if (model.WhereConditionType == ConditionMode.Custom)
						{
								return model.Where;
						}
						SqlConditionTreeGenerator conditionGenerator = new SqlConditionTreeGenerator(this, model, false, parameters, insertParameters, indentFirstLevel);
						return conditionGenerator.GenerateConditions();
				}

				/// <summary>
				/// 	Returns a WHERE expression for SQL SELECT, DELETE, UPDATE commands or the corresponding subqueries. For the root-level expression returns empty string if there are no WHERE conditions.	
				/// </summary>
				public string GetWhere(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
				{
						// we simply delegate this method to a more universal method GetWhereConditions, that version constructs both WHERE conditions and sub-queries to be used with IN and EXISTS operators.
						var result = GetWhereConditions(model, parameters, insertParameters, indentFirstLevel: true);

						// for the root-levek expression returns empty string if there are no WHERE conditions
						if (string.IsNullOrEmpty(result))
						{
								return string.Empty;
						}
						return " WHERE " + result;
				}

				/// <summary>
				/// 	Returns a GROUP BY expression for an SQL SELECT command.
				/// </summary>
				protected string GetGroupBy(SqlQueryModel model)
				{
						// can only group by columns without aggregation functions, and expressions
						if (!model.SelectItems.Any(p => p.Aggregation != SqlAggregationType.None))
						{
								return string.Empty;
						}
						IEnumerable<SqlSelectItem> groupByItems = model.SelectItems.Where(p => p.Aggregation == SqlAggregationType.None);
						if (groupByItems.Any())
						{
								string result = string.Empty;
								foreach (SqlSelectItem item in groupByItems)
								{
										if (!string.IsNullOrEmpty(result)) { result += ", "; }
										// group by column or expression name:
										result += "";
										switch (item.Type)
										{
												case SqlSelectItemType.Column:
														// group by the column itself
														result += WrapName(item.Name);
														break;
												case SqlSelectItemType.Expression:
														// Some engines group by the alias and others by the
														// repeated expression. The property picks between
														// them per dialect.
														if (IsExpressionAliasInGroupByAndHavingRequired)
														{
																// group by the expression alias 
																result += WrapName(item.Name);
														}
														else
														{
																// RDBMS supports grouping by an expression, not its alias, possibly because this RDBMS does not support grouping by aliases
																result += GenerateExpression(model, item);
														}
														break;
												default:
														throw new UnsupportedEnumValueException(item.Type);
										}
								}
								return " GROUP BY " + result;
						}
						return string.Empty;
				}

				/// <summary>
				/// 	Returns a HAVING expression for an SQL SELECT command.
				/// </summary>
				public string GetHavingConditions(SqlQueryModel model, ParameterCollection parameters, bool insertParameters, bool indentFirstLevel)
				{
						if (model.HavingConditionType == ConditionMode.Custom)
						{
								return model.Having;
						}
						SqlConditionTreeGenerator conditionGenerator = new SqlConditionTreeGenerator(this, model, true, parameters, insertParameters, indentFirstLevel);
						return conditionGenerator.GenerateConditions();
				}

				/// <summary>
				/// 	Returns a HAVING expression for an SQL SELECT command.
				/// </summary>
				public string GetHaving(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
				{
						var result = GetHavingConditions(model, parameters, insertParameters, indentFirstLevel: true);
						if (string.IsNullOrEmpty(result))
						{
								return string.Empty;
						}
						return " HAVING " + result;
				}

				/// <summary>
				/// Returns an ORDER BY expression for an SQL SELECT command with a text prefix, " ORDER BY ".
				/// </summary>
				protected string GetOrderByColumns(SqlQueryModel model)
				{
						// Sorting always refers to the item's alias or column name, so aggregated
						// and expression items can be sorted by name.
						IEnumerable<SqlSelectItem> orderByCoulmns = model.SelectItems.Where(p => p.SortOrder != SqlSortOrder.None);
						if (orderByCoulmns.Any())
						{
								string result = string.Empty;
								foreach (SqlSelectItem orderByCoulmn in orderByCoulmns)
								{
										if (!string.IsNullOrEmpty(result)) { result += ", "; }
										result += "";
										// Any sort order other than Ascending is written as DESC.
										result = result + WrapName(orderByCoulmn.Name) + " " + (orderByCoulmn.SortOrder == SqlSortOrder.Ascending ? "ASC" : "DESC");
								}
								return " ORDER BY " + result;
						}
						return string.Empty;
				}

				/// <summary>
				/// 	Returns the number of rows, if not all rows are required, and null otherwise. Evaluates a parameter if the limit is a parameterized expression.
				/// </summary>
				protected string GetRowsLimit(SqlQueryModel model, ParameterCollection parameters)
				{
						// null means no LIMIT clause is added.
						if (model.SelectAllRows)
						{
								return null;
						}
						int? limit = model.Rows.GetIntValue(parameters);
						// A limit of 0 means no limit, the same as all rows. A limit that
						// evaluates to null gives an empty string, and GetLimit then appends "
						// LIMIT " with no number.
						if (limit.HasValue && limit.Value == 0)
						{
								// 0 rows is equivalent to All rows for most file formats, so no row limits are to be added. 
								// In the future, other uses may appear, for example, select 0 rows to extract the table structure only.
								return null;
						}
						return limit.ToString();
				}

				/// <summary>
				/// Returns a LIMIT expression for an SQL SELECT command.
				/// </summary>
				protected string GetLimit(SqlQueryModel model, ParameterCollection parameters)
				{
						string limit = GetRowsLimit(model, parameters);
						if (limit != null)
						{
								return " LIMIT " + limit;
						}
						return string.Empty;
				}
		
				/// <summary>
				///		Generates a SELECT command that returns the selected columns of those rows of the target table that have matching rows in the second table.
				/// </summary>
				public string GenerateSelectWhereExistsCommand(DbTable targetTable, DbTable secondTable, IList<string> columnsToSelect, Dictionary<string, DbColumn> columnsToMatch, bool matchNulls)
				{
						string wrappedFirstTableName = WrapDbTableName(targetTable);
						string wrappedSecondTableName = WrapDbTableName(secondTable);
						StringBuilder command = new StringBuilder("SELECT ");
						command.Append(string.Join(", ", columnsToSelect.Select(WrapName)));
						command.Append(" FROM ");
						command.Append(wrappedFirstTableName);

						// The outer table is aliased t1, and that alias is passed as the qualifier
						// for the target-side columns in the subquery. Renaming one without the
						// other breaks the correlation.
						command.AppendLine(" t1 WHERE EXISTS (");

						command.Append(GenerateSubqueryForExistsCondition("t1", wrappedSecondTableName, columnsToMatch, matchNulls));
						command.Append(')'); // end of SELECT top level query
						return command.ToString();
				}	

				/// <summary>
				/// 	Generates a subquery for an SQL EXISTS condition that matches rows of the target table with rows of the second table.
				/// </summary>
				protected string GenerateSubqueryForExistsCondition(string wrappedTargetTableName, string wrappedSecondTableName, Dictionary<string, DbColumn> columnsToMatch, bool matchNulls)
				{
						// Null-safe matching relies on GenerateNullSafeComparison, so it is
						// refused up front for dialects that report IsNullAllowedInMatching as
						// false. It is never silently downgraded to plain equality.
						if (matchNulls && !this.IsNullAllowedInMatching)
						{
								throw new Exception(string.Format("\"{0}\" SQL dialect does not support matching NULLs in comparisons. Please enable the corresponding option \"Matching rows\" when exporting to move forward.", GetType().Name));
						}
						StringBuilder subquery = new StringBuilder();
						// The second table gets a fixed alias so that its columns can be qualified
						// apart from the outer table, even when both tables share a name.
						string wrappedSourceSecondTableName = WrapName("RENMERIX_EXISTS_NEEDLE");
						subquery.Append("SELECT 1 FROM " + wrappedSecondTableName + " " + wrappedSourceSecondTableName + " WHERE ");
						bool first = true;
						string columnName;
						// The dictionary key is the column name in the second table, and
						// Value.Name is the column name in the target table. The two may differ.
						foreach (var column in columnsToMatch)
						{
								// will be needed for Oracle dialect...
								columnName = wrappedSourceSecondTableName + "." + WrapName(column.Key); // for Oracle it would need to explicitly convert Clob to Varchar... CAST((CAST ... AS varchar2(1024))
								// This type check applies only to the PostgreSQL dialect. The
								// column from the second table is cast to text there before it is
								// compared.
								if (column.Value.NativeType == "ntext" && this is PostgreSqlDialect)
								{
										columnName += "::text";
								}
								// The first condition gets no leading AND. Every later condition
								// is joined with AND, so all columns must match.
								if (first)
								{
										first = false;
								}
								else
								{
										subquery.Append(" AND ");
								}
								subquery.Append('(');
								// With matchNulls, each pair of columns becomes "(a = b OR (a IS
								// NULL AND b IS NULL))". Two NULLs then count as a match instead
								// of yielding NULL.
								if (matchNulls)
								{
										// some SQL engines - SQLite 3 http://www.sqlite.org/nulls.html and Sybase (http://msdn.microsoft.com/en-us/library/aa243800%28v=sql.80%29.aspx, "Anything compared to NULL is NULL" see also "Equality (=) and inequality (<> or !=)") "propagate" NULL value so that expression "1 * NULL" of "NULL = NULL" practically returns NULL and no records are matched in case of empty or NULL values.
										subquery.Append(GenerateNullSafeComparison(wrappedTargetTableName + "." + WrapName(column.Value.Name), columnName));
								}
								else
								{
										subquery.Append(wrappedTargetTableName + "." + WrapName(column.Value.Name));
										subquery.Append(" = ");
										// AppendLine puts a line break after each plain equality.
										// It only affects layout, because SQL treats the break as
										// whitespace.
										subquery.AppendLine(columnName);
								}
								subquery.Append(')');
						}
						return subquery.ToString();
				}

				/// <summary>
				///		Generates an SQL command that creates the new table, uses appropriate commands only for the supported commands, and accepts a bunch of columns with pairs of column name + data type.
				/// </summary>
				public string GenerateCreateTableCommand(DbTableDefinition tableDefinition, bool ifNotExists, bool temporary = false)
				{
						// IF NOT EXISTS is rejected for engines that lack it, rather than being
						// dropped silently.
						if (ifNotExists && !this.IsCreateTableIfNotExistsSupported)
						{
								throw new ArgumentException("IF NOT EXISTS can't be used for this RDBMS because it does not support the IF NOT EXISTS clause. Pass ifExists=false instead.", string.Format("\"{0}\" SQL dialect does not supports IF NOT EXISTS clause of CREATE TABLE command.", GetType().Name));
						}
						StringBuilder command = new StringBuilder("CREATE ");
						if (temporary)
						{
								command.Append(this.TempTableKeyword);
								command.Append(' ');
						}
						command.Append("TABLE ");
						if (ifNotExists)
						{
								command.Append("IF NOT EXISTS ");
						}
						command.Append(WrapDbTableName(tableDefinition.Name));
						command.Append(' ');
						var columnNamesAndTypes = tableDefinition.Columns.Select(a =>
						{
								// The names are checked as the Select runs, and the Join below
								// forces that to happen before the command is returned.
								ValidateQuotedIdentifier(a.Item1);
								// The type text is written as it is, so it must already be a valid
								// type for this dialect, e.g. "VARCHAR(50) NOT NULL".
								return WrapName(a.Item1) + ' ' + a.Item2;
						});
						command.Append('(');
						command.Append(string.Join(", ", columnNamesAndTypes));
						command.Append(')'); // close the columns and types list of CREATE TABLE command
						return command.ToString();
				}

				/// <summary>
				///		Generates a CREATE VIEW command based on the specified table name, source table, and a list of column names.
				/// </summary>
				public string GenerateCreateViewCommand(DbTable view, DbTable sourceTable, List<string> columns)
				{
						SqlQueryModel model = new SqlQueryModel();
						model.Schema = sourceTable.Schema;
						model.TableName = sourceTable.Name;
						model.SelectItems.AddRange(columns.Select(column => new SqlSelectItem { Name = column }));
						// The view is built from the plain SELECT of the listed columns, with an
						// empty parameter collection and no substitution.
						return "CREATE OR REPLACE VIEW " + WrapDbTableName(view) + " AS " + GenerateSql(new ParameterCollection(), model, false);
				}

				/// <summary>
				///		Generates an SQL command that drops the table with ifExists support.
				/// </summary>
				public virtual string GenerateDropTableCommand(DbTable table, bool ifExists)
				{
						// IF EXISTS is rejected for engines that lack it, as with CREATE TABLE.
						if (ifExists && !this.IsDropTableIfExistsSupported)
						{
								throw new ArgumentException("IF EXISTS can't be used for DROP TABLE command for this RDBMS because it does not support the IF EXISTS clause. Pass ifExists=false instead.", String.Format("\"{0}\" SQL dialect does not supports IF EXISTS clause of DROP TABLE command.", GetType().Name));
						}
						StringBuilder command = new StringBuilder("DROP TABLE ");
						if (ifExists)
						{
								command.Append("IF EXISTS ");
						}
						command.Append(WrapDbTableName(table));
						command.Append(' ');
						return command.ToString();
				}

				/// <summary>
				///		Generates an SQL command that drops the view with the specified prefixing the syntactic requirements of the engine of this dialect.
				/// </summary>
				public string GeneratedDropViewCommand(DbTable view)
				{
						return "DROP VIEW " + WrapDbTableName(view);
				}

				/// <summary>
				///		Generates a series of SQL COMMENT ON COLUMN commands with prefixing the syntactic requirements of the engine of this dialect, for example, PostgreSQL and Oracle.
				/// </summary>
				public virtual string GenerateAddCommentsToColumnsCommand(DbTable table, Dictionary<string, string> comments)
				{
						StringBuilder command = new StringBuilder();
						// Every column gets its own statement ending in ";". The comment text is
						// escaped as a literal, while the key is wrapped as a column name.
						foreach (var item in comments)
						{
								command.Append("COMMENT ON COLUMN ");
								command.Append(WrapColumnName(table, item.Key));
								command.Append(" IS ");
								command.Append(TextLiteral(item.Value));
								command.AppendLine(";");
						}
						return command.ToString();
				}

				/// <summary>
				/// 	Generates an INSERT INTO command, including the table name, column literal list and joins them together.
				/// </summary>
				public string GenerateInsertRowCommand(DbTable table, params string[] literals)
				{
						return "INSERT INTO " + WrapDbTableName(table) + " VALUES (" + string.Join(", ", literals) + ")";
				}

				/// <summary>
				/// 	Generates a command with multiple VALUES inserted at once. This command also supports explicit column names in the destination table for flexibility and thorough matching insert columns to the destination table columns.
				/// </summary>
				public virtual string GenerateInsertCommand(InsertCommandData insertData, int firstRow, int lastRow)
				{
						return _GenerateInsertCommandWithMultipleValueRows(insertData, firstRow, lastRow);
				}

				/// <summary>
				/// 	Generates a command with multiple VALUES inserted at once. This command also supports explicit column names in the destination table for flexibility and thorough matching insert columns to the destination table columns.
				/// </summary>
				protected virtual string _GenerateInsertCommandWithMultipleValueRows(InsertCommandData insertData, int firstRow, int lastRow)
				{
						// Both row bounds are inclusive, e.g. firstRow 0 and lastRow 2 give three
						// VALUES rows. An inverted range throws instead of yielding no rows.
						if (firstRow > lastRow)
						{
								throw new ArgumentException("GenerateInsertCommand: first row index must not be greater than last record index.");
						}
						var sb = new StringBuilder();
						for (int i = firstRow; i <= lastRow; i++)
						{
								if (i > firstRow)
								{
										sb.Append(", ");
								}
								sb.Append('(');
								_GenerateInsertCommandRowValues(insertData, i, sb);
								sb.Append(')');
						}
						return "INSERT INTO " + insertData.QuotedTableName + " (" + insertData.QuotedColumnList + ") VALUES " + sb.ToString();
				}

				/// <summary>
				/// 	Generates a command with multiple INSERT SELECT commands linked together with the UNION ALL operator.
				/// </summary>
				protected virtual string _GenerateInsertCommandWithUnion(
						InsertCommandData insertData,
						int firstRow, int lastRow, 
						bool castNullLiterals,
						string selectSuffix)
				{
						if (firstRow > lastRow)
						{
								throw new ArgumentException("GenerateInsertCommand: first row index must not be greater than last record index.");
						}
						// Blank or whitespace suffixes become null, so the null check below skips
						// them. Otherwise the suffix is padded with one space on each side, e.g.
						// "FROM DUAL" becomes " FROM DUAL ", so it cannot run into the last
						// literal or the following UNION ALL.
						string suffix = !string.IsNullOrWhiteSpace(selectSuffix) ? " " + selectSuffix + " " : null;
						var sb = new StringBuilder();
						for (int i = firstRow; i <= lastRow; i++)
						{
								if (i > firstRow)
								{
										// Each row becomes its own SELECT, and UNION ALL rather
										// than UNION keeps duplicate rows. Plain UNION would
										// silently drop identical rows from the insert.
										sb.Append(" UNION ALL ");
								}
								sb.Append("SELECT ");
								// castNullLiterals is passed through so that NULLs in a SELECT
								// list can carry a type. A bare NULL in a UNION branch has no type
								// of its own.
								_GenerateInsertCommandRowValues(insertData, i, sb, castNullLiterals);
								if (suffix != null)
								{
										// add table/dual for Oracle etc.
										sb.Append(suffix);
								}
						}
						return "INSERT INTO " + insertData.QuotedTableName + " (" + insertData.QuotedColumnList + ") " + sb.ToString();
				}

				/// <summary>
				/// 	Generates a partial SQL command containing the value literals for a row. This method ignores DataRecord.RecordState but handles DBNulls properly.
				/// </summary>
				protected void _GenerateInsertCommandRowValues(InsertCommandData insertData, int rowNo, StringBuilder sb, bool castNullLiterals = false)
				{
						Dataset dataset = insertData.Dataset;
						var columnList = insertData.ColumnList;
						// the dataset is guaranteed to have the same number of columns as the list of all records, check in the calling context
						for (int i = 0; i < columnList.Length; i++)
						{
								if (i > 0)
								{
										sb.Append(", ");
								}
								// ColumnList holds the dataset column index and type for each
								// target column. Its order must match QuotedColumnList.
								var cell = dataset.RefCell(columnList[i].Index, rowNo);
								sb.Append(CellToLiteral(cell, columnList[i].Type, castNullLiterals));
						}
						return;
				}

				/// <summary>
				/// 	Generates an UPDATE SQL command using the specific DbDataRecords to supply UPDATE [SET ...][WHERE ...] values. Fields with DbNulls are included in the command as appropriately NULLed column literals.
				/// </summary>
				public string GenerateUpdateCommand(DbTable targetTable, Dataset dataset, DbColumnType[] dbColumnTypes, int rowIndex,
						IList<ValueTuple<string, int>> valuesToMatch,
						IList<ValueTuple<string, int>> valuesToUpdate)
				{
						// Both lists must be non-empty. Without a SET item the command would not
						// parse, and without a match item it would update every row.
						if (valuesToMatch.Count == 0)
						{
								throw new ArgumentException("SqlDialect.GenerateUpdateCommand: at least 1 column to match and 1 column to update are required.", "valuesToMatch");
						}
						if (valuesToUpdate.Count == 0)
						{
								throw new ArgumentException("SqlDialect.GenerateUpdateCommand: at least 1 column to match and 1 column to update are required.", "valuesToUpdate");
						}
						StringBuilder result = new StringBuilder("UPDATE ");
						result.Append(WrapDbTableName(targetTable));
						result.Append(" SET ");
						ValueTuple<string, int> col;
						for (int j = 0; j < valuesToUpdate.Count; j++)
						{
								col = valuesToUpdate[j];
								if (j > 0)
								{
										result.Append(", ");
								}
								result.Append(WrapName(col.Item1));
								result.Append(" = ");
								// Values are indexed through col.Item2, the dataset column, so
								// dbColumnTypes must be indexed by dataset column and not by
								// position in the list.
								result.Append(CellToLiteral(dataset.RefCell(col.Item2, rowIndex), dbColumnTypes[col.Item2]));
						}
						result.Append(" WHERE ");
						for (int j = 0; j < valuesToMatch.Count; j++)
						{
								col = valuesToMatch[j];
								if (j > 0)
								{
										result.Append(" AND ");
								}
								result.Append(WrapName(col.Item1));
								Cell cell = dataset.RefCell(col.Item2, rowIndex);
								// importantly, NULLs created by CellToLiteral can't be used without IS to match NULLs!! See IsNullAllowedInMatching
								if (cell.IsNothing)
								{
										// NULLs must be handled differently, since NULL != NULL in all known SQL engines, see http://en.wikipedia.org/wiki/NULL#SQL_NULL
										result.Append(" IS ");
										result.Append(NULL_LITERAL);
								}
								else
								{
										result.Append(" = ");
										result.Append(CellToLiteral(cell, dbColumnTypes[col.Item2]));
								}
						}
						return result.ToString();
				}

				/// <summary>
				/// 	Generates an UPDATE SQL command using a DataRow to supply values after UPDATE and after WHERE clauses of the command.	
				/// </summary>	
				public string GenerateUpdateCommand(DbTable targetTable, (string name, DbColumnType type, Cell value)[] valuesToMatch, (string name, DbColumnType type, Cell value)[] valuesToUpdate)
				{
						// Both lists must be non-empty, as in the sibling overloads.
						if (valuesToMatch.Length == 0)
						{
								throw new ArgumentException("SqlDialect.GenerateUpdateCommand: at least 1 column to match and 1 column to update are required.", "valuesToMatch");
						}
						if (valuesToUpdate.Length == 0)
						{
								throw new ArgumentException("SqlDialect.GenerateUpdateCommand: at least 1 column to match and 1 column to update are required.", "valuesToUpdate");
						}
						StringBuilder result = new StringBuilder("UPDATE ");
						result.Append(WrapDbTableName(targetTable));
						result.Append(" SET ");
						int j;
						for (j = 0; j < valuesToUpdate.Length; j++)
						{
								var col = valuesToUpdate[j];
								if (j > 0)
								{
										result.Append(", ");
								}
								result.Append(WrapName(col.name));
								result.Append(" = ");
								result.Append(CellToLiteral(col.value, col.type));
						}
						result.Append(" WHERE ");
						for (j = 0; j < valuesToMatch.Length; j++)
						{
								var col = valuesToMatch[j];
								if (j > 0)
								{
										result.Append(" AND ");
								}
								result.Append(this.WrapName(col.name));
								// importantly, NULLs created by CellToLiteral can't be used without IS to match NULLs!! See  IsNullAllowedInMatching
								if (col.value.IsNothing)
								{
										// NULLs must be handled differently, since NULL != NULL in all known SQL engines, see http://en.wikipedia.org/wiki/NULL#SQL_NULL
										result.Append(" IS ");
										result.Append(NULL_LITERAL);
								}
								else
								{
										result.Append(" = ");
										result.Append(CellToLiteral(col.value, col.type));
								}
						}
						return result.ToString();
				}

				/// <summary>
				/// 	Generates and UPDATE SQL command using the specified text values.
				/// </summary>
				public string GenerateUpdateCommand(DbTable targetTable, ValueTuple<string, string>[] valuesToMatch, ValueTuple<string, string>[] valuesToUpdate)
				{
						StringBuilder result = new StringBuilder();
						GenerateUpdateCommand(result, targetTable, valuesToMatch, valuesToUpdate);
						return result.ToString();
				}

				/// <summary>
				/// 	Creates an SQL command for UPDATE operator.
				/// </summary>
				public void GenerateUpdateCommand(StringBuilder sb, DbTable targetTable, IList<ValueTuple<string, string>> valuesToMatch, IList<ValueTuple<string, string>> valuesToUpdate)
				{
						if (valuesToMatch.Count == 0)
						{
								throw new ArgumentException("SqlDialect.GenerateUpdateCommand: at least 1 column to match and 1 column to update are required.", "valuesToMatch");
						}
						if (valuesToUpdate.Count == 0)
						{
								throw new ArgumentException("SqlDialect.GenerateUpdateCommand: at least 1 column to match and 1 column to update are required.", "valuesToUpdate");
						}
						sb.Append("UPDATE ");
						sb.Append(WrapDbTableName(targetTable));
						sb.Append(" SET ");
						for (int j = 0; j < valuesToUpdate.Count; j++)
						{
								var col = valuesToUpdate[j];
								if (j > 0)
								{
										sb.Append(", ");
								}
								sb.Append(WrapName(col.Item1));
								sb.Append(" = ");
								// The values are written as given, so they must already be SQL
								// literals.
								sb.Append(col.Item2);
						}
						sb.Append(" WHERE ");
						for (int j = 0; j < valuesToMatch.Count; j++)
						{
								var col = valuesToMatch[j];
								if (j > 0)
								{
										sb.Append(" AND ");
								}
								sb.Append(WrapName(col.Item1));
								// This compares the text of the literal, so only an exact "NULL"
								// token is matched with IS NULL. A quoted text literal such as
								// 'NULL' still arrives with its quotes and is compared with "=".
								if (col.Item2 == "NULL")
								{
										// SQL can't handle NULLs properly without the IS NULL syntax: NULL=ANYTHING never matches!
										// NULL is always a token literal here, never text!
										sb.Append(" IS ");
										sb.Append(NULL_LITERAL);
								}
								else
								{
										sb.Append(" = ");
										sb.Append(col.Item2);
								}
						}
				}		
				
				/// <summary>
				/// 	Generates an SQL DELETE WHERE command for SQLConnector, based on this class static methods.
				/// </summary>
				public string GenerateDeleteCommand(SqlQueryModel model, ParameterCollection parameters)
				{
						DbTable table = new DbTable(model.Schema, model.TableName);
						string whereText = GetWhere(model, parameters, insertParameters: true);
						// A DELETE with no WHERE text is refused, so a model without conditions
						// can never delete every row.
						if (string.IsNullOrWhiteSpace(whereText))
						{
								throw new Exception("Not enough information to generate a safe and correct SQL DELETE command: 0 columns are added to the WHERE condition.");
						}
						string sql = string.Format("DELETE FROM {0}{1}", WrapDbTableName(table), whereText);
						return InsertParameters(parameters, sql);
				}

				/// <summary>
				///		Generates a command to delete rows from a table, the command is to be combined with other parameters passed to low-level adapters.
				/// </summary>
				public virtual string GenerateDeleteAllCommand(DbTable table)
				{
						return "DELETE FROM " + this.WrapDbTableName(table);
				}

				/// <summary>
				/// 	Generates a DELETE command suitable for any SQL engine that contains only single condition or a potentially complex nested chain of conditions for SQL EXISTS subquery. Subqueries are generated using GenerateSubqueryForExistsCondition. 
				/// 	@section Cross-database delete rows that are match rows of another table.
				/// </summary>
				public string GenerateDeleteWhereExistsCommand(DbTable targetTable, DbTable secondTable, Dictionary<string, DbColumn> columnsToMatch, bool matchNulls)
				{
						string wrappedFirstTableName = WrapDbTableName(targetTable);
						string wrappedSecondTableName = WrapDbTableName(secondTable);
						StringBuilder command = new StringBuilder("DELETE FROM ");
						command.Append(wrappedFirstTableName);
						command.AppendLine(" WHERE EXISTS (");
						// Here the full wrapped table name, not an alias, qualifies the target
						// columns, because DELETE FROM has no alias in this command.
						command.Append(GenerateSubqueryForExistsCondition(wrappedTargetTableName: wrappedFirstTableName, wrappedSecondTableName: wrappedSecondTableName, columnsToMatch: columnsToMatch, matchNulls: matchNulls));
						command.Append(')'); // end of DELETE subquery
						return command.ToString();
				}

				/// <summary>
				///		Generates a command to trim the table by deleting all its content and most of its metadata.
				/// </summary>
				public virtual string GenerateTruncateTableCommand(DbTable table)
				{
						if (!this.IsTruncateSupported)
						{
								throw new NotSupportedException(string.Format("TRUNCATE TABLE command is not supported according to the SQL Dialect of this driver: {0}", this.GetType().Name));
						}
						// The base class uses TRUNCATE only when the dialect reports it as
						// supported. Otherwise it throws and does not fall back to DELETE.
						return string.Format("TRUNCATE TABLE {0}", this.WrapDbTableName(table));
				}

				/// <summary>
				/// 	Generates the VACCUM command for an SQL database if supported.
				/// </summary>
				public virtual string GenerateVacuumCommand(string tableName = null)
				{
						// The base version ignores tableName and always returns a bare VACUUM.
						return "VACUUM";
				}
				#endregion

				#region Mapping between data types and column types
				/// <summary>
				/// 	Maps a square-bracketed data type definitions (an element of the column part of a table DML) to a CC ColumnType.
				/// </summary>
				public virtual DbColumnType GetColumnType(string columnType)
				{
						// The pattern is greedy, so for "decimal(32,6)" group 1 is "decimal" and
						// group 2 is "32,6". A type with no parentheses is passed on whole with a
						// null size.
						var r = new Regex(@"(.*)[(](.*)[)]", RegexOptions.IgnoreCase);
						var m = r.Match(columnType);
						if (!m.Success)
						{
								// example: integer
								return this.GetColumnType(columnType, null);
						}
						// column type could be something like "decimal(32,6)", then we need to throw away the size and return 
						// example: decimal(32,6)
						return this.GetColumnType(m.Groups[1].Value.Trim(), m.Groups[2].Value);
				}

				/// <summary>
				/// 	Maps a string returned by db connection for a data type stored in DbDataRecord to a CC ControlType. Supports ntext(x) type that is in use for PostgreSQL (7.x?) tables. Default implementation uses collections of NumberTypes, TextTypes, DateTypes, TimestampTypes.
				/// </summary>
				public virtual DbColumnType GetColumnType(string dataType, string columnSize)
				{
						// The comparison is made in upper case, so the type sets must hold
						// upper-case names. The sets are never filled in this constructor, so each
						// dialect has to supply them.
						string dt = dataType.ToUpper();

						// boolean checking code should go first to gain speed. 
						// NB BIT(n)=BIT(1)!!! but BIT default = BOOLEAN for SQL Server. In any case, it does not make sense to allow BIT values other than 0 and 1 for SQL Boolean fields in any SQL dialects
						if (
								dt == "BOOL"
								||
								dt == "BOOLEAN"
								||
								// BIT with size 1 or without size
								(dt == "BIT" && (columnSize == "1" || string.IsNullOrWhiteSpace(columnSize)))
						)
						{
								return DbColumnType.Boolean;
						}

						if (this.NumberTypes.Contains(dt))
						{
								return DbColumnType.Number;
						}
						if (this.TextTypes.Contains(dt))
						{
								return DbColumnType.Text;
						}
						if (this.DateTypes.Contains(dt))
						{
								return DbColumnType.Date;
						}
						if (this.TimestampTypes.Contains(dt))
						{
								return DbColumnType.DateTime;
						}
						return DbColumnType.Other;
				}

				/// <summary>
				/// 	Gets the table column type used for insert command, based on the corrected type and if supplied the type mapping is used if existd, otherwise getTableColumnDefaultType(...).
				/// </summary>	
				public string GetTableColumnType(ColumnType columnType, DataTypesMapItem dataTypes)
				{
						string result = null;
						if (dataTypes != null)
						{
								// Number and Date use their mapped type when it is not empty.
								// Every other case, including an empty mapping, takes TypeText,
								// and only a null TypeText falls back to the default type.
								if (columnType == ColumnType.Number && !string.IsNullOrEmpty(dataTypes.TypeNumber))
								{
										result = dataTypes.TypeNumber;
								}
								else if (columnType == ColumnType.Date && !string.IsNullOrEmpty(dataTypes.TypeDate))
								{
										result = dataTypes.TypeDate;
								}
								else
								{
										// DbColumnType.Text
										result = dataTypes.TypeText;
								}
						}
						if (result == null)
						{
								result = GetTableColumnDefaultType(columnType).GetSqlExpression();
						}
						return result;
				}
		
				#region Data types
				protected DataType[] DataTypes;

				/// <summary>
				///		Maps between an alias and a fully defined data type.
				/// </summary>
				protected Dictionary<string, DataType> DataTypesDict;

				private void EnsureDataTypes()
				{
						// The types are sorted by BuiltInAlias once and cached, so every caller of
						// GetDataTypes sees the same ordered array. LazyInitializer runs the
						// factory only while the field is still null, and the dictionary below is
						// built from this sorted array. That is why the two steps must stay in
						// this order.
						DataTypes = LazyInitializer.EnsureInitialized(ref DataTypes, () => _GetDataTypes().OrderBy(dt => dt.BuiltInAlias).ToArray());
						// ToDictionary throws if two data types share a BuiltInAlias, so a
						// dialect's _GetDataTypes must return unique aliases. The dictionary is
						// keyed with the default string comparer, so alias lookups are
						// case-sensitive.
						DataTypesDict = LazyInitializer.EnsureInitialized(ref DataTypesDict, () => DataTypes.ToDictionary(a => a.BuiltInAlias));
				}

				/// <summary>
				///		Returns all supported data types for the corresponding SQL dialect / DBMS engine: starting with base types and ending with types compatible with databases on that engine. for readers types that support "matching", converting databases are returned only if they can safely hold the data read by those readers, for support of INSERTing to other databases they must be acceptable as output types.
				/// </summary>
				public DataType[] GetDataTypes()
				{
						EnsureDataTypes();
						return DataTypes;
				}

				/// <summary>
				///		Returns a dictionary that maps between an alias and a fully defined data type.
				/// </summary>
				public Dictionary<string, DataType> GetDataTypesDict()
				{
						EnsureDataTypes();
						return DataTypesDict;
				}

				/// <summary>
				/// 	Attempts to lookup a data type by its alias, never throws and exception, and returns false in this case.
				/// </summary>
				public bool TryGetDataType(string dataTypeName, out DataType dataType)
				{
						return GetDataTypesDict().TryGetValue(dataTypeName, out dataType);
				}

				/// <summary>
				/// 	Declares an array of supported aggregation functions for different types of columns depending on application specifics and ability of SQL engines to process them properly.
				/// </summary>
				public SqlAggregationType[] GetSupportedAggregations(DbColumnType dbColumnType)
				{
						switch (dbColumnType)
						{
								// Other is given the numeric set, SUM and AVG included, while text
								// and date columns get only count, MIN and MAX.
								case DbColumnType.Other:
								case DbColumnType.Number:
										return new SqlAggregationType[] {
											SqlAggregationType.Avg,
											SqlAggregationType.Count,
											SqlAggregationType.CountDistinct,
											SqlAggregationType.Max,
											SqlAggregationType.Min,
											SqlAggregationType.Sum
										};
								case DbColumnType.Text:
								case DbColumnType.Date:
								case DbColumnType.DateTime:
										return new SqlAggregationType[] {
											SqlAggregationType.Count,
											SqlAggregationType.CountDistinct,
											SqlAggregationType.Max,
											SqlAggregationType.Min
										};
								// Boolean columns get only the two count aggregations.
								case DbColumnType.Boolean:
										// MS Access, typically, does not support MIN and MAX functions for boolean columns.
										return new SqlAggregationType[] {
											SqlAggregationType.Count,
											SqlAggregationType.CountDistinct
										};
								default:
										throw new UnsupportedEnumValueException(dbColumnType);
						}
				}
				#endregion

				public string GetExtendedColumnType(

						DbColumnTypeExtended columnType,
						int? charMaxLength = null,
						int? precision = null,
						int? scale = null,
						int? datetimePrecision = null,
						bool notNull = false)
				{
						// the length of character types is ignored for BigQuery
						bool charMaxLenghtMandatory = !((Object)this is BigQueryDialect);


						// Fixed-size types accept no size arguments at all, so any value passed
						// for them shows a mistake in the caller.
						if (columnType == DbColumnTypeExtended.INTEGER || columnType == DbColumnTypeExtended.BIGINT || columnType == DbColumnTypeExtended.REAL || columnType == DbColumnTypeExtended.DOUBLE_PRECISION || columnType == DbColumnTypeExtended.BOOLEAN || columnType == DbColumnTypeExtended.GUID)
						{
								if (charMaxLength != null || precision != null || scale != null || datetimePrecision != null)
								{
										throw new Exception("Serious logic error in program: datatype parameters must be null for data type " + columnType.ToString());
								}
						}
						else if (columnType == DbColumnTypeExtended.DECIMAL)
						{
								// precision MUST be specified but since some SQL engines don't maintain information schema views properly we ignore these problems 
								if (precision == null && scale != null)
								{
										throw new Exception("Scale is allowed only when precision is not null, for data type " + columnType.ToString());
								}
								if (charMaxLength != null || datetimePrecision != null)
								{
										throw new Exception("Serious logic error in program: datatype parameters must be null for data type " + columnType.ToString());
								}
						}
						else if (columnType == DbColumnTypeExtended.CHAR || columnType == DbColumnTypeExtended.VARCHAR || columnType == DbColumnTypeExtended.NVARCHAR)
						{
								if (charMaxLength == null && charMaxLenghtMandatory)
								{
										throw new Exception("The length must be specified for data type " + columnType.ToString());
								}
								if (precision != null || scale != null || datetimePrecision != null)
								{
										throw new Exception("Serious logic error in program: datatype parameters must be null for data type " + columnType.ToString());
								}
								// ignore char_max_length for BQ
								if (!charMaxLenghtMandatory)
								{
										charMaxLength = null;
								}
						}
						else if (columnType == DbColumnTypeExtended.DATE)
						{
								if (charMaxLength != null || precision != null || scale != null || datetimePrecision != null)
								{
										throw new Exception("Serious logic error in program: datatype parameters must be null for data type " + columnType.ToString());
								}
						}
						else if (columnType == DbColumnTypeExtended.DATETIME)
						{
								if (charMaxLength != null || precision != null || scale != null)
								{
										throw new Exception("Serious logic error in program: datatype parameters must be null for data type " + columnType.ToString());
								}
								if (datetimePrecision != null)
								{
										// Fractional-second precision is limited to 0 through 12
										// digits.
										if (datetimePrecision.Value < 0 || datetimePrecision.Value > 12)
										{
												throw new Exception("Validity check: " + columnType.ToString() + " fractional part \"datetime_precision\" value must be between 0 and 12, but was: " + datetimePrecision.Value.ToString());
										}
								}
						}


						// call extensible template method
						string extended = this._GetExtendedColumnType(columnType, charMaxLength, precision, scale, datetimePrecision);

						// add NOT NULL constraints if needed
						if (notNull)
						{
								// NOT NULL is added after the dialect's type text, e.g.
								// "VARCHAR(50) NOT NULL".
								extended += " NOT NULL";
						}

						// return the result to the caller
						return extended;
				}
				#endregion

				#region Prompt for data


				/// <summary>
				/// 	Provides unified default behavior for error messages and warnings, by using the unified wording used in all NET connectors, deriving Renmerix.CSContracts.Util, LogUtil.
				/// </summary>
				public string GetDisplayName()
				{
						return ContractsUtil.GetDisplayName(this.GetType());
				}
				#endregion

				#endregion
		}
		#endregion
}
