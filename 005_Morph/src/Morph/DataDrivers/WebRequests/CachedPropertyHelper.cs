/*
 * Turns the typed text and path settings of a web request into CachedProperty values, then binds
 * those cached values into cells or strings. ToRawCachedProperty turns literals and parameters
 * into text, while ToJsonCachedProperty keeps them as typed cells so JSON bodies can carry
 * booleans, nulls and numbers. Both hand column references to BuildColumnRef on the input dataset
 * and expressions to BindRawFormula. BindJsonRow reads a cached column at a given row, whereas
 * BindCellContent and BindJson accept only single-cell or text properties. The DateConversion
 * setting decides whether a date leaves in its stored form or as ISO 8601 round-trip text.
 */
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.CSContracts;
using System.Globalization;
using Morph.CSContracts.Util;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.WebRequests
{
    public static class CachedPropertyHelper
    {
        #region Json conversions
        /// <summary>
        /// Maps a literal string to a typed cell, with checks in a fixed order: null gives Nothing,
        /// the empty string stays empty text, "null" or "nothing" in any case gives Nothing, "true"
        /// and "false" give booleans, and a value wrapped in double quotes becomes text with only
        /// the outer pair removed. Anything else goes to Cell.New.
        /// </summary>
        private static Cell BindInputJson(string cellContent)
        {
            if (cellContent == null)
            {
                return Cell.Nothing;
            }
            if (cellContent == string.Empty)
            {
                return Cell.NewText(string.Empty);
            }
            if (StringUtil.AreStringsEqualCaseInsensitive(cellContent, "null") || StringUtil.AreStringsEqualCaseInsensitive(cellContent, "nothing"))
            {
                return Cell.Nothing;
            }
            if (StringUtil.AreStringsEqualCaseInsensitive(cellContent, "false"))
            {
                return Cell.NewBoolean(false);
            }
            if (StringUtil.AreStringsEqualCaseInsensitive(cellContent, "true"))
            {
                return Cell.NewBoolean(true);
            }
            // The length of at least 2 stops a lone quote character from counting as both start
            // and end; "\"42\"" becomes text 42 and "\"\"" becomes empty text, while an unquoted
            // 42 falls through to Cell.New.
            if (cellContent.Length >= 2 && cellContent.StartsWith("\"") && cellContent.EndsWith("\""))
            {
                return Cell.NewText(cellContent.Substring(1, cellContent.Length - 2));
            }
            return Cell.New(cellContent);
        }
        #endregion

        #region Bind Rows
        /// <summary>
        /// Converts a CachedProperty to Cell for JSON Parsing for Web Request, for each row.
        /// We just need to handle the CachedText and CachedColumn cases, since CachedColumnRef cannot be used here.
        /// </summary>
        public static Cell BindJsonRow(this CachedProperty cachedProperty, int row)
        {
            switch (cachedProperty)
            {
                case CachedProperty.SingleCell single:
                    return single.value; 

                case CachedProperty.Text text:
                    return Cell.NewText(text.value); 

                case CachedProperty.Column column:
                    // The row index reads straight from the cached column; only number cells get
                    // further treatment, and any other cell is returned as stored.
                    Cell cell = column.column[row];
                    if (cell.IsNumber)
                    {
                        var number = (Cell.Number)cell;
                        // A number is rewritten only when the column's format is a date format and
                        // the value passes IsOADate; it is then sent as an "O" round-trip string
                        // of the form yyyy-MM-ddTHH:mm:ss.fffffff. Numbers that fail IsOADate stay
                        // numbers even in a date column.
                        if (ContractsUtil.IsDateColumnFormat(column.format) && ContractsUtil.IsOADate(number.Item))
                        {
                            return Cell.NewText(DateTime.FromOADate((double)number.Item).ToString("O"));
                        }
                    }
                    return cell;

                // Unmatched cases throw rather than produce a cell, so callers must resolve any
                // other property kind before binding by row.
                default: throw new NotImplementedException();
            }
        }
        #endregion

        #region Bind Content
        /// <summary>
        /// Returns plain string content for the two single-value cases; a cached column has no
        /// single value and throws NotImplementedException.
        /// </summary>
        public static string BindCellContent(this CachedProperty cachedProperty)
        {
            switch (cachedProperty)
            {
                case CachedProperty.SingleCell value: return value.value.Content;
                case CachedProperty.Text text:  return text.value;
                default: throw new NotImplementedException();
            }
        }
        #endregion

        #region Bind Json
        /// <summary>
        /// Like BindCellContent but keeps the cell type, so a cached boolean or number reaches the
        /// JSON body as such, while plain text is wrapped as a text cell.
        /// </summary>
        public static Cell BindJson(this CachedProperty cachedProperty)
        {
            switch (cachedProperty)
            {
                case CachedProperty.SingleCell value: return value.value;
                case CachedProperty.Text text: return Cell.NewText(text.value);
                default: throw new NotImplementedException();
            }
        }
        #endregion


        #region To Raw Cached Properties
        /// <summary>
        /// Creates a ''Raw'' CachedProperty corresponding to a TypifiedText value, to be cached.
        /// </summary>
        public static CachedProperty ToRawCachedProperty(
            this TypifiedText typifiedText, 
            ParameterCollection parameters, 
            Dataset? inputDataset,
            DateConversion dateConversion,
            MetaDataset? firstInput,
            bool substituteTextParamters = false,
            bool ignoreMissingParams = false
            )
        {
            // This variant produces text for every literal and parameter case, so parameter
            // numbers and dates are formatted as strings here.
            switch (typifiedText.Type)
            {
                case TypifiedTextType.Text:
                    {
                        var textValue = typifiedText.Value;
                        // When substitution is off, any placeholders stay in the text literally;
                        // ignoreMissingParams is passed on unchanged to InsertInText.
                        if (substituteTextParamters) // Substitutes any potential parameters in the text
                        {
                            textValue = parameters.InsertInText(textValue, ignoreMissingParams, null);
                        }

                        return CachedProperty.NewText(textValue);
                    }
                case TypifiedTextType.Parameter:
                    {
                        var parameter = parameters.FindByName(typifiedText.Value);
                        // Date parameters are checked first and this branch either returns or
                        // throws, so a date parameter never reaches the number branch below.
                        if (parameter is DateParameter)
                        {
                            switch (dateConversion)
                            {
                                case DateConversion.Bypass: 
                                    // Bypass keeps the parameter's current result content exactly
                                    // as stored, with no date formatting.
                                    return CachedProperty.NewText(parameter.Result.Value.Content);
                                case DateConversion.ISODateTime:
                                    return CachedProperty.NewText(parameter.EvaluatedDateValue.ToString("O")); // ISO 8601 format
                                default: throw new NotImplementedException("Unknown DateConversion");
                            }
                        }
                            
                        else if (parameter.IsEvaluatedNumber) 
                        { 
                            // The invariant culture fixes the decimal point, so 3.5 is written as
                            // 3.5 and not as 3,5 whatever the machine locale.
                            return CachedProperty.NewText(parameter.EvaluatedDecimalNumberValue.Value.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Any other parameter falls back to the typified text's own text
                            // resolution against the collection.
                            return CachedProperty.NewText(typifiedText.GetTextValue(parameters));
                        }
                    }
                case TypifiedTextType.Column:
                    {
                        // Column values are not copied here; the property refers to the named
                        // column of inputDataset, so the caller has to supply that dataset.
                        if(inputDataset != null) // Just bind to column reference in that case
                        {
                             return CachedProperty.BuildColumnRef(inputDataset, typifiedText.Value);
                        }
                        else
                        {
                            throw new Exception("Field used but no input Dataset given.");
                        }
                    }
                // Expressions share BindRawFormula with the JSON variant, so both methods cache
                // the same value for a given formula.
                case TypifiedTextType.Expression: return BindRawFormula(typifiedText, parameters, dateConversion, firstInput);
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Evaluates the expression against the parameters and the first input's metadata, then
        /// decides whether a numeric result should become ISO date text. Results that are not
        /// numbers are cached as a single cell unchanged.
        /// </summary>
        private static CachedProperty BindRawFormula(
            TypifiedText tt, 
            ParameterCollection parameters, 
            DateConversion dateConversion,
            MetaDataset? firstInput)
        {
            Cell value = tt.GetValueAsCell(parameters, firstInput, false);
   
            // Transforms Date to Text ISO 8601 
            if (value is Cell.Number nb)
            {
                switch (dateConversion)
                {
                    case DateConversion.Bypass: return CachedProperty.NewSingleCell(value);
                    case DateConversion.ISODateTime:
                        // The format is looked up in firstInput with the expression's text as the
                        // column name. A number is converted only when that lookup gives a date
                        // format and the value passes IsOADate; otherwise the number stays a
                        // numeric cell.
                        bool nbIsDate = ContractsUtil.IsDateColumnFormat(ContractsUtil.GetColumnFormat(firstInput, tt.Value))
                            && ContractsUtil.IsOADate(nb.Item);
                        if (nbIsDate)
                        {
                            string dateString = DateTime.FromOADate((double)nb.Item).ToString("O"); // ISO 8601 format
                            return CachedProperty.NewText(dateString);
                        }
                        return CachedProperty.NewSingleCell(value);
                    default: throw new NotImplementedException("Unknown DateConversion");
                }
            }

            return CachedProperty.NewSingleCell(value);
        }

        #endregion

        #region To Cached Properties
        /// <summary>
        /// Creates a CachedProperty corresponding to a TypifiedText used for 
        /// JSON parsing, to be cached.
        /// </summary>
        public static CachedProperty ToJsonCachedProperty(
            this TypifiedText typifiedText, 
            ParameterCollection parameters, 
            Dataset? inputDataset,
            DateConversion dateConversion,
            MetaDataset? firstInput,
            bool substituteTextParamters = false,
            bool ignoreMissingParams = false
            )
        {
            // Unlike the raw variant, this keeps typed cells: literal text goes through
            // BindInputJson, so true becomes a boolean and null becomes Nothing, and parameters
            // keep their result cell instead of being turned into text.
            switch (typifiedText.Type)
            {
                case TypifiedTextType.Text:
                    {
                        var textValue = typifiedText.Value;
                        if (substituteTextParamters) // Substitutes any potential parameters in the text
                        {
                            textValue = parameters.InsertInText(textValue, ignoreMissingParams, null);
                        }

                        return CachedProperty.NewSingleCell(BindInputJson(textValue));
                    }
                case TypifiedTextType.Parameter:
                    {
                        var parameter = parameters.FindByName(typifiedText.Value);
                        if (parameter is DateParameter)
                        {
                            switch (dateConversion)
                            {
                                // Bypass hands over the parameter's result cell itself, so the
                                // date keeps whatever cell type it was stored as.
                                case DateConversion.Bypass: return CachedProperty.NewSingleCell(parameter.Result.Value);
                                case DateConversion.ISODateTime:
                                    return CachedProperty.NewSingleCell(Cell.NewText(parameter.EvaluatedDateValue.ToString("O"))); // ISO 8601 format
                                default: throw new NotSupportedException("Unknown DateConversion");
                            }
                        }
                        // Parameters that are not dates, numbers included, are cached as their
                        // result cell with no formatting.
                        return CachedProperty.NewSingleCell(parameter.Result.Value);
                    }
                case TypifiedTextType.Column:
                    {
                        // As in the raw variant, a column needs inputDataset; without it the call
                        // throws instead of producing an empty value.
                        if(inputDataset != null) // Just bind to column reference in that case
                        {
                             return CachedProperty.BuildColumnRef(inputDataset, typifiedText.Value);
                        }
                        else
                        {
                            throw new Exception("Field used but no input Dataset given.");
                        }
                    }
                case TypifiedTextType.Expression: return BindRawFormula(typifiedText, parameters, dateConversion, firstInput);
                default: throw new NotImplementedException();
            }
        }
        #endregion

        #region Typified Path
        /// <summary>
        /// Every case that does not throw yields a Text property, so the result can be read with
        /// BindCellContent or BindJson.
        /// </summary>
        public static CachedProperty ToCachedProperty(
            this TypifiedPath typifiedPath,
            ParameterCollection parameters,
            Project project)
        {
            switch (typifiedPath.Type)
            {
                case TypifiedPathType.Text:
                    return CachedProperty.NewText(typifiedPath.Value);
                case TypifiedPathType.Parameter:
                case TypifiedPathType.Path:
                    // Path and parameter values are resolved to absolute paths using the project and parameters,
                    // while the Text type is passed on unchanged.
                    var tpValue = typifiedPath.GetAbsolutePathValue(project, parameters);
                    return CachedProperty.NewText(tpValue);
                default:
                    throw new NotImplementedException();
            }
        }
        #endregion
    }
}
