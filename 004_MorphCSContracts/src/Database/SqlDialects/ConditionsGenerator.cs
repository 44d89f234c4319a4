/*
 * Turns the WHERE or HAVING condition tree of a query model into one SQL text, using the given
 * dialect for quoting, literals and casts. The constructor checks the model and copies what it
 * needs into fields. Generate then walks the tree recursively: groups join their items with AND or
 * OR, and each token dispatches on its concrete type to an overload. That overload combines the
 * column side, rendered by the ConditionBase overload, with the value side, rendered by the
 * ConditionValue overload. The insert flag fixed at construction decides whether parameters stay
 * as braced names or are evaluated into literals.
 */
using SqlConditionType = Morph.CSContracts.QueryConditionType;
using Morph.CSContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Morph.FSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Parameters;
using static Morph.CSContracts.Util.StringUtil;
using static Morph.CSContracts.Util.ContractsUtil;
using static Morph.CSContracts.Util.DateTimeUtil;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// Generates SQL code for Conditions
    public class ConditionsGenerator
    {
        /// <summary>
        /// Dialect that decides quoting, literals, date casts and LIKE escaping for every fragment.
        /// </summary>
        private SqlDialectBase Dialect;
        /// <summary>
        /// True when rendering the HAVING tree; this switches columns to aggregated references and
        /// makes ColumnNameToAggregationMap required.
        /// </summary>
        private bool GenerateForHaving;
        /// <summary>
        /// Used only when the dialect wants qualified column names in WHERE.
        /// </summary>
        private DbTable Table;
        private ConditionTree ConditionTree;
        /// <summary>
        /// Looked up by name both to inline parameter values and to test them for null, empty text
        /// or midnight dates.
        /// </summary>
        private ParameterCollection Parameters;
        /// <summary>
        /// Source of FirstValue condition values.
        /// </summary>
        private MetaDataset MetaDataset;
        /// <summary>
        /// Expression definitions looked up by alias when a condition refers to an expression
        /// column.
        /// </summary>
        private SqlExpressionCollection Expressions;
        /// <summary>
        /// When true, parameters are evaluated and inlined as literals; when false, they stay as
        /// braced names and IN lists bound to parameters render as empty.
        /// </summary>
        private bool IsInsertParameters;
        /// <summary>
        /// Maps each aggregated select alias to its aggregation; built only in HAVING mode and left
        /// null otherwise.
        /// </summary>
        private Dictionary<string, SqlAggregationType> ColumnNameToAggregationMap;
        /// <summary>
        /// Whether top-level group items get a four-space prefix; nested levels are always
        /// indented.
        /// </summary>
        private bool IndentFirstLevel;

        public ConditionsGenerator(SqlDialectBase dialect, SqlQueryModelWrapper modelWrapper, bool generateForHaving, bool insertParameters, bool indentFirstLevel)
        {
            Dialect = dialect ?? throw new ArgumentNullException(nameof(dialect));
            if (modelWrapper == null) { throw new ArgumentNullException(nameof(modelWrapper)); }
            SqlQueryModel model = modelWrapper.Model;
            // Only the tree being rendered is validated, so a WHERE generator ignores an invalid
            // HAVING setup and vice versa.
            if (generateForHaving)
            {
                if (model.HavingConditionType != SqlConditionType.ConditionBuilder)
                {
                    throw new SystemFailureException($@"'{nameof(model.HavingConditionType)}' must be '{nameof(SqlConditionType.ConditionBuilder)}'.");
                }
                else if (model.HavingConditionTree?.Root != null && !model.AreColumnAndExpressionTypesValid)
                {
                    // An empty tree skips the metadata check, since no column will be referenced.
                    throw new Exception($@"Cannot generate SQL because some columns have missing metadata (probably columns from different tables have the same alias).");
                }
            }
            else
            {
                if (model.WhereConditionType != SqlConditionType.ConditionBuilder)
                {
                    throw new SystemFailureException($@"'{nameof(model.WhereConditionType)}' must be '{nameof(SqlConditionType.ConditionBuilder)}'.");
                }
                else if (model.WhereConditionTree?.Root != null && !model.AreColumnAndExpressionTypesValid)
                {
                    throw new Exception($@"Cannot generate SQL because some columns have missing metadata (probably columns from different tables have the same alias).");
                }
            }
            Table = modelWrapper.GetFullTableName();
            GenerateForHaving = generateForHaving;
            ConditionTree = GenerateForHaving ? model.HavingConditionTree : model.WhereConditionTree;
            Parameters = modelWrapper.Parameters;
            MetaDataset = modelWrapper.MetaDataset;
            Expressions = model.Expressions;
            IsInsertParameters = insertParameters;
            if (GenerateForHaving)
            {
                // Select items without aggregation are left out, so a HAVING condition on an
                // unaggregated alias throws later in the ConditionBase overload; ToDictionary
                // throws if two aggregated items share an alias.
                ColumnNameToAggregationMap = model.SelectItems.Where(c => c.Aggregation != SqlAggregationType.None).ToDictionary(c => c.Alias, c => c.Aggregation);
            }
            IndentFirstLevel = indentFirstLevel;
        }

        /// <summary>
        /// A missing tree or root yields an empty string rather than a clause; otherwise recursion
        /// starts with a null indent, which marks the top level.
        /// </summary>
        public string Generate()
        {
            if (ConditionTree?.Root == null)
            {
                return string.Empty;
            }
            return Traverse(ConditionTree.Root, null);
        }

        /// <summary>
        /// Renders one tree node. At the top level (null indent) a group gets no parentheses and no
        /// indent before its first item, and its trailing space is trimmed, so a top-level AND over
        /// tokens A and B gives A AND B when IndentFirstLevel is false. Nested groups open with "(
        /// ", put the current indent before every item, and close with the parent's indent and ")".
        /// Only spaces are added, never line breaks.
        /// </summary>
        private string Traverse(ConditionTreeItem treeItem, string indent)
        {
            bool isFirstLevel = indent == null;
            string currIndent = !isFirstLevel ? (indent + "    ") : (IndentFirstLevel ? ("    ") : string.Empty);

            // Condition group
            if (treeItem is ConditionGroup conditionGroup)
            {
                string opString = conditionGroup.Type == ConditionGroupType.And ? "AND" : "OR";
                var sb = new StringBuilder();
                if (indent != null)
                {
                    sb.Append('(');
                    sb.Append(' ');
                }
                bool isFirstConditionItem = true;
                foreach (var subTreeItem in conditionGroup.Items)
                {
                    // Skipping the indent for the first top-level item makes the clause start
                    // directly with its first condition.
                    if (!isFirstLevel || !isFirstConditionItem)
                    {
                        sb.Append(currIndent);
                    }
                    if (!isFirstConditionItem)
                    {
                        sb.Append(opString);
                        sb.Append(' ');
                    }
                    else
                    {
                        isFirstConditionItem = false;
                    }
                    // The child receives currIndent as its parent indent, so each nesting level
                    // adds four spaces.
                    sb.Append(Traverse(subTreeItem, currIndent));
                    sb.Append(' ');
                }
                if (indent != null)
                {
                    sb.Append(indent);
                    sb.Append(')');
                }
                string result = sb.ToString();
                if (indent == null)
                {
                    // Nested groups end in their closing parenthesis, so only the top level has a
                    // trailing space to trim.
                    result = result.TrimEnd();
                }
                if (conditionGroup.IsNegated)
                {
                    // Negation wraps the whole rendered group, so a negated nested group ends up
                    // as NOT (( ... )).
                    result = "NOT (" + result + ")";
                }
                return result;
            }
            // Condition token
            else if (treeItem is ConditionToken conditionToken)
            {
                var result = Traverse(conditionToken);
                if (conditionToken.IsNegated)
                {
                    // A negated token becomes, for example, NOT (col IS NULL).
                    result = "NOT (" + result + ")";
                }
                return result;
            }

            throw new Exception($@"Don't know how construct condition tree item.");
        }

        /// <summary>
        /// Picks the renderer by the condition's runtime type. Checks run in the listed order, so a
        /// type deriving from an earlier one would take the earlier branch.
        /// </summary>
        private string Traverse(ConditionToken conditionToken)
        {
            var token = conditionToken.Condition;
            if (token is ConditionEquals)
            {
                return Traverse(token as ConditionEquals);
            }
            else if (token is ConditionContains)
            {
                return Traverse(token as ConditionContains);
            }
            else if (token is ConditionStartsWith)
            {
                return Traverse(token as ConditionStartsWith);
            }
            else if (token is ConditionEndsWith)
            {
                return Traverse(token as ConditionEndsWith);
            }
            else if (token is ConditionLike)
            {
                return Traverse(token as ConditionLike);
            }
            else if (token is ConditionTrue)
            {
                return Traverse(token as ConditionTrue);
            }
            else if (token is ConditionFalse)
            {
                return Traverse(token as ConditionFalse);
            }
            else if (token is ConditionNull)
            {
                return Traverse(token as ConditionNull);
            }
            else if (token is ConditionGreater)
            {
                return Traverse(token as ConditionGreater);
            }
            else if (token is ConditionLess)
            {
                return Traverse(token as ConditionLess);
            }
            else if (token is ConditionBetween)
            {
                return Traverse(token as ConditionBetween);
            }
            else if (token is ConditionIn)
            {
                return Traverse(token as ConditionIn);
            }
            else if (token is ConditionCustom)
            {
                // Custom conditions are inserted as is, with no column or value rendering.
                return ((ConditionCustom)token).Value;
            }
            throw new SystemFailureException("Don't know how to traverse condition token: " + token.GetType().Name);
        }

        private string Traverse(ConditionEquals conditionEquals)
        {
            // Resolves the value first, so the choice between IS NULL, = '' and = value follows
            // what the value actually evaluates to.
            bool isNull, isEmptyText;
            isNull = IsValueNullOrEmptyOrNothing(conditionEquals.Value, out isEmptyText);

            // forceDate makes the ConditionBase overload cast a DateTime column with
            // CastDateTimeWithTruncation. It is set for any parameter left as a placeholder, and
            // for any non-null, non-empty value unless the dialect treats zero-time timestamps as
            // dates and the value is at midnight. Example: with that option on, a literal DateTime
            // at midnight leaves the column uncast and is written in date format; the same value
            // at 10:30 casts the column.
            bool forceDate = (conditionEquals.Value.Type == ConditionValueType.Parameter && !IsInsertParameters) || (!(isNull || isEmptyText) && (!Dialect.TreatTimestampsWithZeroTimeAsDate || !IsValueTimestampEqualToToDate(conditionEquals)));
            string result = Traverse(conditionEquals, forceDate: forceDate);
            if (isNull)
            {
                return result + " IS NULL";
            }
            else if (isEmptyText)
            {
                // Empty string does not equal NULL in some dialects
                if (conditionEquals.Value.DataType == ConditionValueDataType.Text || conditionEquals.Value.DataType == ConditionValueDataType.Unknown)
                {
                    return result + " = ''";
                }
                else
                {
                    // An empty value of any other data type, such as Date, is rendered as IS NULL.
                    return result + " IS NULL";
                }
            }
            else
            {
                // The value side gets no prefix, suffix or LIKE escaping.
                return result + " = " + Traverse(conditionEquals.Value, string.Empty, string.Empty, escapeForLike: false);
            }
        }
        
        private string Traverse(ConditionTrue conditionTrue)
        {
            // Compares the column with the dialect's true literal, for example col = 1 in
            // Databricks.
            return Traverse(conditionTrue, false) + " = " + Dialect.TrueLiteral;
        }
        
        private string Traverse(ConditionFalse conditionFalse)
        {
            return Traverse(conditionFalse, false) + " = " + Dialect.FalseLiteral;
        }

        private string Traverse(ConditionNull conditionNull)
        {
            return Traverse(conditionNull, false) + " IS NULL";
        }

        private string Traverse(ConditionBetween conditionBetween)
        {
            // The column is rendered twice, once per bound, with the inclusive flags choosing the
            // operators: min inclusive and max exclusive give (col >= min AND col < max).
            string minInclusiveVal = conditionBetween.IsMinInclusive ? ">=" : ">";
            string maxInclusiveVal = conditionBetween.IsMaxInclusive ? "<=" : "<";
            return "(" +
                Traverse(conditionBetween, false) + " " + minInclusiveVal + " " +
                Traverse(conditionBetween.Min, string.Empty, string.Empty, escapeForLike: false) + " AND " +
                Traverse(conditionBetween, false) + " " + maxInclusiveVal + " " +
                Traverse(conditionBetween.Max, string.Empty, string.Empty, escapeForLike: false) +
                ")";
        }

        /// <summary>
        /// Appended to every LIKE form; a dialect with no escape symbol gets no ESCAPE clause.
        /// </summary>
        private string _TryGenerateEscapeArg()
        {
            if (Dialect.LikeEscapeSymbol != null)
            {
                return " ESCAPE '" + Dialect.LikeEscapeSymbol + "'";
            }
            return string.Empty;
        }

        private string Traverse(ConditionContains conditionContains)
        {
            // Places (char)37 on both sides of the value, and passes escapeForLike true so
            // wildcard characters inside the value are escaped by the dialect.
            return Traverse(conditionContains, false) + " LIKE " + Traverse(conditionContains.Value, (char)37 + string.Empty, (char)37 + string.Empty, true) + _TryGenerateEscapeArg();
        }

        private string Traverse(ConditionStartsWith conditionStartsWith)
        {
            // Adds (char)37 only after the value; the EndsWith overload below adds it only before.
            return Traverse(conditionStartsWith, false) + " LIKE " + Traverse(conditionStartsWith.Value, string.Empty, (char)37 + string.Empty, true) + _TryGenerateEscapeArg();
        }

        private string Traverse(ConditionEndsWith conditionEndsWith)
        {
            return Traverse(conditionEndsWith, false) + " LIKE " + Traverse(conditionEndsWith.Value, (char)37 + string.Empty, string.Empty, true) + _TryGenerateEscapeArg();
        }

        private string Traverse(ConditionLike conditionLike)
        {
            // Also adds (char)37 on both sides but passes escapeForLike false, so wildcard
            // characters in the value keep their pattern meaning.
            return Traverse(conditionLike, false) + " LIKE " + Traverse(conditionLike.Value, (char)37 + string.Empty, (char)37 + string.Empty, false) + _TryGenerateEscapeArg();
        }

        private string Traverse(ConditionGreater conditionGreater)
        {
            // IsInclusive turns > into >=; the Less overload below does the same for <.
            string greaterVal = conditionGreater.IsInclusive ? ">=" : ">";
            return Traverse(conditionGreater, false) + " " + greaterVal + " " + Traverse(conditionGreater.Value, string.Empty, string.Empty, escapeForLike: false);
        }

        private string Traverse(ConditionLess conditionLess)
        {
            string lessVal = conditionLess.IsInclusive ? "<=" : "<";
            return Traverse(conditionLess, false) + " " + lessVal + " " + Traverse(conditionLess.Value, string.Empty, string.Empty, escapeForLike: false);
        }

        private string Traverse(ConditionIn conditionIn)
        {
            // The condition's own values (List or Manual) are always supplied, and a Parameter
            // list's values when parameters are inserted. A Parameter list left as a placeholder
            // starts from an empty list.
            IEnumerable<Cell> list = conditionIn.ListType != ConditionListType.Parameter || IsInsertParameters
                ? conditionIn.ManualOrEvaluatedList
                : new Cell.Text[0];

            // An empty list renders a constant condition: 1 = 1 only for a parameter list whose
            // no-values option says the condition is true, otherwise 1 = 0. A parameter list left
            // as a placeholder always lands here.
            if (!list.Any())
            {
                if (conditionIn.ListType == ConditionListType.Parameter && conditionIn.ParameterWithNoValuesOption == ConditionInParameterWithNoValuesOption.ConditionIsTrue)
                {
                    return "1 = 1";
                }
                return "1 = 0";
            }

            LiteralsGenerator.Mode listLiteralsMode;
            if (conditionIn.ListType == ConditionListType.Manual)
            {
                // Manual lists accept dates given as text.
                listLiteralsMode = LiteralsGenerator.Mode.AllowTextDates;
            }
            else if (conditionIn.ListType == ConditionListType.Parameter)
            {
                // Parameter values are converted loosely; List-type lists use Strict conversion.
                listLiteralsMode = LiteralsGenerator.Mode.Loose;
            }
            else
            {
                listLiteralsMode = LiteralsGenerator.Mode.Strict;
            }

            // Nothing cells are kept out of the IN literals and turned into a separate IS NULL
            // test.
            bool hasNullValues = list.Any(c => c.IsNothing);
            IEnumerable<string> literals = list.Where(c => !c.IsNothing).Select(c => LiteralsGenerator.CellToLiteral(Dialect, c, conditionIn.ValueDataType, listLiteralsMode));
            string inCondition = null, isNullCondition = null;
            if (literals.Any())
            {
                // Casts the column only for DateTime lists, and with the zero-time dialect option
                // only when some list value is not at midnight.
                bool forceDate = conditionIn.ValueDataType == ConditionValueDataType.DateTime && (!Dialect.TreatTimestampsWithZeroTimeAsDate || !list.All(IsZeroTime));
                inCondition = Traverse(conditionIn, forceDate) + " IN (" + string.Join(", ", literals) + ")";
            }
            if (hasNullValues)
            {
                isNullCondition = Traverse(conditionIn, false) + " IS NULL";
            }
            // Example: values {a, nothing} give (col IN (a) OR col IS NULL); only nothing cells
            // give col IS NULL alone.
            if (inCondition != null && isNullCondition != null)
            {
                return "(" + inCondition + " OR " + isNullCondition + ")";
            }
            else if (inCondition != null)
            {
                return inCondition;
            }
            else if (isNullCondition != null)
            {
                return isNullCondition;
            }

            throw new SystemFailureException("The 'IN' list geneartion code assumes that there must be either 'IS NULL' and/or 'IN (...)'. Fix the code.");
        }

        /// <summary>
        /// Renders the column side of a condition. Expression columns are replaced by their
        /// parenthesized definition. Plain columns are qualified with the table only in WHERE and
        /// only when the dialect asks for it; otherwise the bare name is quoted. In HAVING mode the
        /// result is wrapped in the alias's aggregation.
        /// </summary>
        private string Traverse(ConditionBase conditionBase, bool forceDate)
        {
            string columnName = conditionBase.Column.Name;
            string result = string.Empty;
            bool isColumnOrExpressionAliased = !GenerateForHaving || !Dialect.IsExpressionAliasInGroupByAndHavingRequired;  // Reference expression in GROUP BY and in HAVING instead of its alias.
            // In WHERE mode the flag is always true. In HAVING mode it is false when the dialect
            // requires the alias, and the alias is then quoted by name with no expression lookup
            // and no aggregation.
            if (conditionBase.Column.IsExpression && isColumnOrExpressionAliased)
            {
                var expression = Expressions.FindByKey(columnName);
                if (expression == null)
                {
                    throw new Exception($@"Cannot reference unitilialized expression by its alias: " + InDoubleQuotes(columnName));
                }
                result = "(" + expression.Expression + ")";
            }
            else if (!GenerateForHaving && Dialect.IsColumnNamesShouldBeQualifiedInWhere)
            {
                result = Dialect.WrapColumnName(Table, columnName);
            }
            else
            {
                result = Dialect.WrapName(columnName);
            }

            // The cast wraps whatever was rendered, including a parenthesized expression, but only
            // for DateTime columns.
            if (forceDate && conditionBase.Column.Type == DbColumnType.DateTime)
            {
                result = Dialect.CastDateTimeWithTruncation(result);
            }

            if (GenerateForHaving && isColumnOrExpressionAliased)  // Aliased columns or expressions only - not Original ones.
            {
                // The referenced alias must be an aggregated select item. If it is, the rendered
                // column becomes the dialect's form of that aggregation over it; if the alias is
                // absent from the map, this throws.
                if (!ColumnNameToAggregationMap.ContainsKey(columnName))
                {
                    string columnTypeDisplayName = conditionBase.Column.IsExpression ? "Expression" : "Column";
                    throw new Exception(@$"Cannot apply condition on {columnTypeDisplayName} {InDoubleQuotes(columnName)} because it is not included in query results.");
                }
                else
                {
                    result = Dialect.GenerateAggregationExpression(result, ColumnNameToAggregationMap[columnName]);
                }
            }
            return result;
        }

        /// <summary>
        /// Renders the value side. The raw content comes from a parameter, the MetaDataset's first
        /// value, a formatted date or the plain text. It is then optionally LIKE-escaped, wrapped
        /// in valueStart and valueEnd, and turned into a literal, with isLiteralValue false for
        /// parameters.
        /// </summary>
        private string Traverse(ConditionValue conditionValue, string valueStart, string valueEnd, bool escapeForLike)
        {
            string valueContent;
            var dataType = conditionValue.DataType;
            if (conditionValue.Type == ConditionValueType.Parameter)
            {
                valueContent = TraverseParameter(conditionValue);
            }
            else if (conditionValue.Type == ConditionValueType.FirstValue)
            {
                var val = MetaDataset.GetFirstValue(MetaDataset, conditionValue.Value);
                valueContent = LiteralsGenerator.CellToLiteralValue(Dialect, val, conditionValue.DataType, LiteralsGenerator.Mode.Loose);
            }
            else if (dataType == ConditionValueDataType.Date || dataType == ConditionValueDataType.DateTime)
            {
                // A Date or DateTime value that cannot be read as a date throws instead of being
                // sent as text.
                var val = conditionValue.DateValue ?? throw new Exception($@"Value cannot be interpreted as a Date/Time-stamp value: " + conditionValue.Value);
                string dateFormat;
                if (conditionValue.DataType == ConditionValueDataType.Date)
                {
                    dateFormat = Dialect.DateLiteralFormat;
                }
                else if (Dialect.TreatTimestampsWithZeroTimeAsDate && IsZeroTime(val))
                {
                    dateFormat = Dialect.DateLiteralFormat;
                    dataType = ConditionValueDataType.Date;
                }
                else
                {
                    dateFormat = Dialect.DateTimeLiteralFromat;
                }
                valueContent = val.ToString(dateFormat);
            }
            else
            {
                valueContent = conditionValue.Value;
            }

            if (escapeForLike)
            {
                string escapedContent = Dialect.EscapeForLike(valueContent);
                // A dialect without escaping rejects only values whose escaping would change them;
                // values without wildcards pass unchanged.
                if (!Dialect.IsLikeWildcardsEscapingSupported && escapedContent != valueContent)
                {
                    throw new Exception($@"Cannot search for a value containing LIKE wildcard characters: '{valueContent}' (escaping is not supported in {Dialect.GetDisplayName()}).");
                }
                valueContent = escapedContent;
            }

            // The wildcards are added after escaping, so they are never escaped themselves.
            valueContent = valueStart + valueContent + valueEnd;
            bool isLiteralValue = conditionValue.Type != ConditionValueType.Parameter;
            return LiteralsGenerator.StringToLiteral(Dialect, valueContent, dataType, isLiteralValue);
        }

        private string TraverseParameter(ConditionValue conditionValue)
        {
            if (conditionValue.Type != ConditionValueType.Parameter)
            {
                throw new SystemFailureException("Expected value of type parameter.");
            }
            // Without insertion the parameter name is returned in curly braces; with insertion it
            // is evaluated by name and converted to a literal of the condition's data type.
            if (!IsInsertParameters)
            {
                return InCurlyBraces(conditionValue.Value);
            }
            var parameter = Parameters.GetEvaluatedByName(conditionValue.Value);
            return LiteralsGenerator.ParameterToLiteralValue(Dialect, parameter, conditionValue.DataType);
        }

        /// Tells if a condition value is NULL, and whether it is an empty text
        private bool IsValueNullOrEmptyOrNothing(ConditionValue conditionValue, out bool isEmptyText)
        {
            if (conditionValue.Type == ConditionValueType.Null)
            {
                isEmptyText = false;
                return true;
            }
            else if (conditionValue.Type == ConditionValueType.Parameter)
            {
                // An evaluated nothing counts as null, while an evaluated empty text counts as
                // empty, not null.
                var param = Parameters.GetByName(conditionValue.Value);
                isEmptyText = param.IsEvaluatedText && param.EvaluatedTextValue == string.Empty;
                return param.IsEvaluatedNothing;
            }
            else if (conditionValue.Type == ConditionValueType.FirstValue)
            {
                isEmptyText = (MetaDataset.GetFirstValue(MetaDataset, conditionValue.Value) is Cell.Text t) && t.Item == string.Empty;
                return MetaDataset.GetFirstValue(MetaDataset, conditionValue.Value).IsNothing;
            }
            else if (conditionValue.Type == ConditionValueType.Value)
            {
                // A plain value is never null here; only the empty string is flagged.
                isEmptyText = conditionValue.Value == string.Empty;
                return false;
            }
            // Any other value type is neither null nor empty.
            isEmptyText = false;
            return false;
        }

        /// Tells if a condition value is a Datetime at exact midnight (0:0:0)
        private bool IsValueTimestampEqualToToDate(ConditionEquals conditionEquals)
        {
            // Only DateTime values qualify; Date values return false.
            if (conditionEquals.Value.DataType != ConditionValueDataType.DateTime)
            {
                return false;
            }

            DateTime? valueDateTime = null;
            if (conditionEquals.Value.Type == ConditionValueType.Value)
            {
                valueDateTime = conditionEquals.Value.DateValue;
            }
            else if (conditionEquals.Value.Type == ConditionValueType.Parameter)
            {
                // A parameter that did not evaluate to a date leaves the value null, so the result
                // is false.
                var param = Parameters.GetByName(conditionEquals.Value.Value);
                if (param.IsEvaluatedDate)
                {
                    valueDateTime = param.EvaluatedDateValue;
                }
            }
            else if (conditionEquals.Value.Type == ConditionValueType.FirstValue)
            {
                var val = MetaDataset.GetFirstValue(MetaDataset, conditionEquals.Value.Value);
                // A numeric first value is converted with CellToDateTime. Text is parsed with
                // DateTime.Parse under the current culture, and unparsable text counts as not at
                // midnight.
                if (val.IsNumber)
                {
                    valueDateTime = CellToDateTime(val);
                }
                else if (val is Cell.Text t)
                {
                    try
                    {
                        valueDateTime = DateTime.Parse(t.Item);
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }

            if (valueDateTime == null)
            {
                return false;
            }
            return IsZeroTime(valueDateTime.Value);
        }
    }
}
