/*
 * Turns a query model's condition tree into SQL condition text for one dialect. The constructor
 * checks its inputs and keeps the tree, the model's expressions and the parameters. Generate then
 * walks the tree recursively: groups join their children with AND or OR, and nested groups are put
 * in parentheses and indented four spaces per level. Each leaf is sent by its condition class to a
 * method that writes the column side and the value side. The value side inlines evaluated
 * parameters or writes {name} references, and it formats literals with the dialect's date formats,
 * LIKE escaping and text quoting.
 */
using System;
using System.Text;
using System.Linq;
using Morph.FSContracts;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    public partial class ConditionsGenerator
    {
        private SqlDialectBase dialect;
        private ConditionTree tree;
        private ParameterCollection parameters;
        private SqlExpressionCollection expressions;
        /// <summary>
        /// When true, parameter values are evaluated and written inline. When false, each parameter
        /// is written as a {name} reference.
        /// </summary>
        private bool insertParameters;
        /// <summary>
        /// When true, the root group's children after the first are indented by four spaces.
        /// Otherwise root-level lines start flush.
        /// </summary>
        private bool indentFirstLevel;

        public ConditionsGenerator(SqlDialectBase dialect, SqlQueryModel model, ParameterCollection parameters, bool insertParameters, bool indentFirstLevel)
        {
            if (dialect == null)
            {
                throw new ArgumentNullException("dialect");
            }
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            // Only Normal condition models can be rendered. Any other type is rejected before any
            // field is assigned.
            if (model.ConditionType != ConditionType.Normal)
            {
                throw new SystemFailureException("SQL conditions generator failed because the model condition type is competency.");
            }
            // The type check is made only when there is a tree to render, because DateTime
            // truncation and IN value formatting read column types.
            if (model.ConditionTree != null && model.ConditionTree.Root != null && !model.AreColumnAndExpressionTypesValid)
            {
                throw new Exception("Type information wasn't supplied for columns of expressions in conditions.");
            }
            this.dialect = dialect;
            this.tree = model.ConditionTree;
            this.parameters = parameters;
            this.expressions = model.Expressions;
            this.insertParameters = insertParameters;
            this.indentFirstLevel = indentFirstLevel;
        }

        /// <summary>
        /// With no tree or no root, the result is an empty string, so callers must not add a
        /// condition keyword to it unchecked.
        /// </summary>
        public string Generate()
        {
            if (this.tree == null || this.tree.Root == null)
            {
                return string.Empty;
            }
            return GenerateFragment(this.tree.Root, null);
        }

        #region Private Methods

        private string GenerateFragment(ConditionTreeItem item, string indent)
        {
            // A null indent marks the root call. Nested calls always pass a string, which may be
            // empty.
            bool isTop = indent == null;
            string newIndent;
            if (isTop)
            {
                newIndent = this.indentFirstLevel ? "    " : string.Empty;
            }
            else
            {
                newIndent = indent + "    ";
            }

            if (item is ConditionGroup)
            {
                ConditionGroup group = item as ConditionGroup;
                string groupOp = group.Type == ConditionGroupType.And ? "AND" : "OR";

                StringBuilder sb = new StringBuilder();
                // Example: a nested OR group of C and D under a root whose indent is empty gives
                // "(", then "    C", then "    OR D", then ")", one per line.
                if (indent != null)
                {
                    sb.Append('(');
                    sb.Append(Environment.NewLine);
                }

                bool isFirst = true;
                foreach (var subItem in group.Items)
                {
                    // Only the root's first child is written without indentation, because it
                    // follows the caller's own text directly.
                    if (!(isTop && isFirst))
                    {
                        sb.Append(newIndent);
                    }

                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        sb.Append(groupOp);
                        sb.Append(' ');
                    }

                    sb.Append(GenerateFragment(subItem, newIndent));
                    sb.Append(Environment.NewLine);
                }

                if (indent != null)
                {
                    sb.Append(indent);
                    sb.Append(')');
                }

                string r = sb.ToString();
                // Only the root trims the final newline. A nested group ends with its closing
                // parenthesis, so it has no trailing newline.
                if (indent == null)
                {
                    // remove already added new line at the end
                    r = r.TrimEnd();
                }

                // Negation wraps the whole rendered group, so a negated nested group becomes NOT
                // ((...)).
                if (group.IsNegated)
                {
                    r = "NOT (" + r + ")";
                }

                return r;
            }
            else if (item is ConditionToken)
            {
                ConditionToken token = item as ConditionToken;
                string r = GenerateFragment(token);

                if (token.IsNegated)
                {
                    r = "NOT (" + r + ")";
                }

                return r;
            }

            // should never happen
            throw new Exception("Unexpected type of condition tree item.");
        }

        /// <summary>
        /// Maps each known condition class to its own overload. Any other class raises a
        /// SystemFailureException that names the type.
        /// </summary>
        private string GenerateFragment(ConditionToken token)
        {
            var c = token.Condition;

            if (c is ConditionEquals)
            {
                return GenerateFragment(c as ConditionEquals);
            }
            if (c is ConditionContains)
            {
                return GenerateFragment(c as ConditionContains);
            }
            if (c is ConditionStartsWith)
            {
                return GenerateFragment(c as ConditionStartsWith);
            }
            if (c is ConditionEndsWith)
            {
                return GenerateFragment(c as ConditionEndsWith);
            }
            if (c is ConditionLike)
            {
                return GenerateFragment(c as ConditionLike);
            }
            if (c is ConditionTrue)
            {
                return GenerateFragment(c as ConditionTrue);
            }
            if (c is ConditionFalse)
            {
                return GenerateFragment(c as ConditionFalse);
            }
            if (c is ConditionNull)
            {
                return GenerateFragment(c as ConditionNull);
            }
            if (c is ConditionGreater)
            {
                return GenerateFragment(c as ConditionGreater);
            }
            if (c is ConditionLess)
            {
                return GenerateFragment(c as ConditionLess);
            }
            if (c is ConditionBetween)
            {
                return GenerateFragment(c as ConditionBetween);
            }
            if (c is ConditionIn)
            {
                return GenerateFragment(c as ConditionIn);
            }

            throw new SystemFailureException("An unexpected condition type appeared in SQL generator: " + c.GetType().Name);
        }

        private string GenerateFragment(ConditionEquals condition)
        {
            // An empty value becomes IS NULL. An empty string becomes ='' only for Text or Unknown
            // data and IS NULL otherwise. DateTime truncation of the column is allowed only when a
            // real value is compared.
            bool isNull = condition.Value.IsEmpty(this.parameters);
            bool isEmptyStr = condition.Value.IsEmptyString(this.parameters);
            string r = GenerateFragment(condition, !(isNull || isEmptyStr));
            if (isNull)
            {
                return r + " IS NULL";
            }
            if (isEmptyStr)
            {
                if ((condition.Value.DataType == ConditionValueDataType.Text) || (condition.Value.DataType == ConditionValueDataType.Unknown))
                {
                    return r + "=''";
                }
                else
                {
                    return r + " IS NULL";
                }
            }
            return r + "=" + GenerateValueFragment(condition.Value, string.Empty, string.Empty, false);
        }

        private string GenerateFragment(ConditionTrue condition)
        {
            // Boolean conditions compare against the dialect's own true and false literals.
            return GenerateFragment(condition, false) + "=" + this.dialect.TrueLiteral;
        }

        private string GenerateFragment(ConditionFalse condition)
        {
            return GenerateFragment(condition, false) + "=" + this.dialect.FalseLiteral;
        }

        private string GenerateFragment(ConditionNull condition)
        {
            return GenerateFragment(condition, false) + " IS NULL";
        }

        private string GenerateFragment(ConditionBetween condition)
        {
            // Example: with an inclusive minimum of 1 and an exclusive maximum of 5, the result is
            // "(col >= 1 AND col < 5)", where the column text is repeated in both comparisons.
            string minSign = condition.IsMinInclusive ? ">=" : ">";
            string maxSign = condition.IsMaxInclusive ? "<=" : "<";

            return "(" +
                GenerateFragment(condition, false) + " " + minSign + " " + GenerateValueFragment(condition.Min, string.Empty, string.Empty, false) +
                " AND " +
                GenerateFragment(condition, false) + " " + maxSign + " " + GenerateValueFragment(condition.Max, string.Empty, string.Empty, false) +
                ")";
        }

        /// <summary>
        /// The ESCAPE clause is appended only when the dialect defines an escape symbol; otherwise
        /// the LIKE has no clause.
        /// </summary>
        private string GenerateLikeEscapeFragment()
        {
            if (this.dialect.LikeEscapeSymbol != null)
            {
                return " ESCAPE '" + this.dialect.LikeEscapeSymbol + "'";
            }
            return string.Empty;
        }

        /// <summary>
        /// Contains, StartsWith and EndsWith escape wildcard characters in the value before adding
        /// their own %, so the user's text matches literally while the added % stay wildcards.
        /// </summary>
        private string GenerateFragment(ConditionContains condition)
        {
            return GenerateFragment(condition, false) + " LIKE " + GenerateValueFragment(condition.Value, "%", "%", true) + GenerateLikeEscapeFragment();
        }

        private string GenerateFragment(ConditionStartsWith condition)
        {
            return GenerateFragment(condition, false) + " LIKE " + GenerateValueFragment(condition.Value, string.Empty, "%", true) + GenerateLikeEscapeFragment();
        }

        private string GenerateFragment(ConditionEndsWith condition)
        {
            return GenerateFragment(condition, false) + " LIKE " + GenerateValueFragment(condition.Value, "%", string.Empty, true) + GenerateLikeEscapeFragment();
        }

        /// <summary>
        /// Like does not escape the value, so any wildcards in it keep their pattern meaning; it is
        /// still wrapped in % on both sides.
        /// </summary>
        private string GenerateFragment(ConditionLike condition)
        {
            return GenerateFragment(condition, false) + " LIKE " + GenerateValueFragment(condition.Value, "%", "%", false) + GenerateLikeEscapeFragment();
        }

        private string GenerateFragment(ConditionGreater condition)
        {
            string op = condition.IsInclusive ? ">=" : ">";
            return GenerateFragment(condition, false) + op + GenerateValueFragment(condition.Value, string.Empty, string.Empty, false);
        }

        private string GenerateFragment(ConditionLess condition)
        {
            string op = condition.IsInclusive ? "<=" : "<";
            return GenerateFragment(condition, false) + op + GenerateValueFragment(condition.Value, string.Empty, string.Empty, false);
        }

        private string GenerateFragment(ConditionIn condition)
        {
            // An IN with no values becomes "1=1", which filters nothing.
            if (!condition.Values.Any())
            {
                return "1=1";
            }

            DbColumnType colType = condition.Column.Type;

            string nonNulls = null;
            // Empty values are split off because a NULL column never matches IN. They become a
            // separate IS NULL test. Example: values 1, empty and 2 give "((col IN (1, 2)) OR (col
            // IS NULL))", with the list items formatted by GenerateCellValueFragment for the
            // column's type.
            bool hasNulls = condition.Values.Any(value => value.IsEmpty);
            var valueFragments = condition.Values.Where(value => !value.IsEmpty).Select(value => GenerateCellValueFragment(colType, value));
            if (valueFragments.Any())
            {
                nonNulls = GenerateFragment(condition, true) + " IN (" + string.Join(", ", valueFragments) + ")";
            }

            string nulls = null;
            if (hasNulls)
            {
                nulls = GenerateFragment(condition, false) + " IS NULL";
            }

            if (nonNulls != null && nulls != null)
            {
                return "((" + nonNulls + ") OR (" + nulls + "))";
            }
            if (nonNulls != null)
            {
                return nonNulls;
            }
            if (nulls != null)
            {
                return nulls;
            }

            throw new SystemFailureException("Expected either non-null or null items in condition In.");
        }

        /// <summary>
        /// Writes the column side of a comparison. A reference to an expression inserts the
        /// expression text in parentheses so that the surrounding operators bind to all of it. An
        /// unknown expression name throws.
        /// </summary>
        private string GenerateFragment(ConditionBase condition, bool isDateTimeTruncationAllowed)
        {
            string columnName = condition.Column.Name;

            // use expression if it is a reference to expression
            string r = string.Empty;
            if (condition.Column.IsExpression)
            {
                var expr = this.expressions.FindByKey(columnName);
                if (expr == null)
                {
                    throw new Exception("Reference to non-existing expression: " + this.dialect.WrapName(columnName));
                }
                r = "(" + expr.Expression + ")";
            }
            else
            {
                r = this.dialect.WrapName(columnName);
            }

            // decide if need to truncate ms
            if (isDateTimeTruncationAllowed)
            {
                if (condition.Column.Type == DbColumnType.DateTime)
                {
                    r = this.dialect.CastDateTimeWithTruncation(r);
                }
            }

            return r;
        }

        /// <summary>
        /// Builds the value side in a fixed order: choose the base text, escape LIKE symbols if
        /// asked, add the wrappers, then quote by data type. Escaping before wrapping keeps the
        /// added % as live wildcards.
        /// </summary>
        private string GenerateValueFragment(ConditionValue value, string beforeParamName, string afterParamName, bool shouldEscapeLikeSymbols)
        {
            // part without quotes and filter wrappers
            // value of this variable needs to be escaped from being interpreted as a command
            string mainPart;
            if (value.Type == ConditionValueType.Parameter)
            {
                // parameters are inserted directly, do not change value
                mainPart = GenerateValueFragment(value);
            }
            else if (value.DataType == ConditionValueDataType.Date || value.DataType == ConditionValueDataType.DateTime)
            {
                // dates are converted to the specific format
                DateTime? dt = value.DateValue;
                if (!dt.HasValue)
                {
                    throw new Exception("Unexpectedly, cannot parse condition value as datetime: " + value.Value);
                }
                // Date values use the dialect's date format; DateTime values use its date-time
                // format.
                string format = (value.DataType == ConditionValueDataType.Date ? this.dialect.DateLiteralFormat : this.dialect.DateTimeLiteralFromat);
                mainPart = dt.Value.ToString(format);
            }
            else
            {
                // all other cell values are used as is
                mainPart = value.Value;
            }

            // escape wildcards symbols
            if (shouldEscapeLikeSymbols)
            {
                mainPart = this.dialect.EscapeForLike(mainPart);
            }

            // add wrappers
            mainPart = beforeParamName + mainPart + afterParamName;

            // add quotes and date time keywords if needed
            switch (value.DataType)
            {
                case ConditionValueDataType.Date:
                case ConditionValueDataType.DateTime:
                    mainPart = mainPart.InQuotes();
                    if (this.dialect.IsDateTimeKeywordsRequired)
                    {
                        // keywords should be outside the quotes because escape character also goes inside
                        if (value.DataType == ConditionValueDataType.Date)
                        {
                            mainPart = "DATE " + mainPart;
                        }
                        else
                        {
                            mainPart = "TIMESTAMP " + mainPart;
                        }
                    }
                    return mainPart;

                case ConditionValueDataType.Number:
                    // we don't use literals thus don't need to add anything
                    return mainPart;

                case ConditionValueDataType.Unknown:
                case ConditionValueDataType.Text:
                    // let dialects do their custom processings, like turning parameters into special string constants
                    bool isNotParameter = value.Type != ConditionValueType.Parameter;
                    // The dialect is told whether the text came from a literal or from a
                    // parameter, so it can treat the two differently.
                    return this.dialect.TextLiteral(mainPart, isNotParameter);

                default:
                    throw new SystemFailureException("Unexpected condition data type: " + value.DataType);
            }
        }

        private string GenerateValueFragment(ConditionValue value)
        {
            // parameters are special case and have their own format
            if (value.Type != ConditionValueType.Parameter)
            {
                throw new SystemFailureException("Unexpected condition value type, should be Parameter: ");
            }

            if (!this.insertParameters)
            {
                // instead of values insert parameter references
                return value.Value.InCurlyBraces();
            }

            // The parameter is looked up by name, and its evaluated value is converted to
            // condition-value text for this value's data type and dialect.
            return this.parameters.GetEvaluatedByName(value.Value).EvaluatedValueToConditionValue(value.DataType, this.dialect);
        }

        #endregion Private Methods
    }
}
