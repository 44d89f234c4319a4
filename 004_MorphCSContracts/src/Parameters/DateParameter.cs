/*
 * Holds a date parameter whose Value text uses the yyyy-MM-dd layout with the invariant culture.
 * AssignCell checks text and number Cells and stores them as OLE Automation date numbers.
 * Deconstruct turns a result Cell back into yyyy-MM-dd text. Evaluate re-reads the date from Value
 * and returns it as a number Cell.
 */
using System;
using System.Globalization;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.FSContracts;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Parameter of type date.
    /// </summary>
    public class DateParameter : ConstantParameter, IParameterCanBeEvaluated
    {
        //Format: yyyy-MM-dd (ISO 8601). 
        //YYYY: 4-digit year.
        //MM: 2-digit month(zero-padded).
        //DD: 2-digit day(zero-padded).

        public const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Empty constructor needed for XML deserialization. 
        /// Not to be used otherwise.
        /// </summary>
        public DateParameter() { }

        /// <summary>
        /// Only initialize name.
        /// Value initialized to string.empty via ctor.
        /// </summary>
        /// <param name="name"></param>
        public DateParameter(string name) : base(name) { }

        /// <summary>
        /// Initialize name and values.
        /// Calls the base class constructor.
        /// </summary>
        /// <param name="value"></param>
        public DateParameter(string name, string value) : base(name, value) { }

        public override string Description => "Date";
        public override string NewParameterName => "Date";

        /// <summary>
        /// Parsed again on every read, and null when Value is empty or does not match DateFormat
        /// exactly.
        /// </summary>
        public DateTime? DateValue => GetDateValue(this);

        public override ParameterBase Clone() => Clone<DateParameter>();

        /// <summary>
        /// Display uses the current culture's short date pattern rather than the stored invariant
        /// layout, and is empty when Value does not parse.
        /// </summary>
        public override string GetContentNotCalculated()
        {
            return DateValue == null ? string.Empty : DateValue.Value.ToShortDateString();
        }

        /// <summary>
        /// A numeric evaluated result is shown as a short date; anything else falls back to the
        /// base text.
        /// </summary>
        public override string EvaluatedValueToString()
        {
            return IsEvaluatedNumber ? EvaluatedDateValue.ToShortDateString() : base.EvaluatedValueToString();
        }

        /// <summary>
        /// A number accepted by ContractsUtil.IsOADate becomes yyyy-MM-dd text, matching text is
        /// kept as is, and a nothing Cell clears Value. Any other Cell, including text in another
        /// layout or a boolean, throws.
        /// </summary>
        public override void Deconstruct(Cell value)
        {
            if (value is Cell.Number numberResult && ContractsUtil.IsOADate(numberResult.Item))
            {
                var date = DateTime.FromOADate((double)numberResult.Item);
                Value = date.ToString(DateFormat, CultureInfo.InvariantCulture);
                return;
            }

            if (value is Cell.Text textResult
                && DateTime.TryParseExact(textResult.Item, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime result)
                )
            {
                Value = textResult.Item;
                return;
            }

            if (value.IsNothing)
            {
                Value = string.Empty;
                return;
            }

            throw new Exception($@"Cannot deconstruct DateParameter; {ContractsUtil.ParameterName(Name)}");
        }

        /// <summary>
        /// Reads the date from Value rather than from a stored result, so it reflects the last text
        /// written there.
        /// </summary>
        public override FSharpResult<Cell, Error> Evaluate()
        {
            if (DateValue == null)
            {
                return FSharpResult<Cell, Error>.NewError(new Error("Cannot convert value to number. DateValue is null."));
            }
            return FSharpResult<Cell, Error>.NewOk(
                Cell.NewNumber(FunctionsDateTime.dateToDecimal(DateValue.Value)));
        }

        /// <summary>
        /// Text must match yyyy-MM-dd exactly, numbers must pass ContractsUtil.IsOADate, and
        /// booleans are refused. Other Cells go to the base, which rejects error Cells and stores
        /// the rest.
        /// </summary>
        public override FSharpOption<Error> AssignCell(Cell value)
        {
            Cell.Text textResult;
            Cell.Number numberResult;
            switch (value)
            {
                case Cell.Text text:
                    textResult = text;
                    if (!DateTime.TryParseExact(textResult.Item, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime output))
                    {
                        return FSharpOption<Error>.Some(new Error($@"Error setting DateParameter {Name}. Cannot parse text {textResult} into a DateTime using the format {DateFormat}"));
                    }
                    // Storing the number rather than the text gives the same result form as
                    // assigning a number Cell.
                    Cell numberCell = Cell.NewNumber((decimal)output.ToOADate());
                    return base.AssignCell(numberCell);
                case Cell.Number number:
                    numberResult = number;
                    if(ContractsUtil.IsOADate(numberResult.Item))
                    {
                        return base.AssignCell(value);
                    }
                    else
                    {
                        return FSharpOption<Error>.Some(new Error($@"Error setting DateParameter {Name}. Cannot parse number {numberResult.Item} as a DateTime."));
                    }
                case Cell.Boolean boolResult:
                    return FSharpOption<Error>.Some(new Error($@"Error setting DateParameter {Name}. Cannot parse boolean {boolResult.Content} as a DateTime."));
                default:
                    return base.AssignCell(value);
            }
        }

        public static DateTime? GetDateValue(DateParameter parameter)
        {
            return parameter == null ? null : GetDateValue(parameter.Value);
        }

        public static DateTime? GetDateValue(string value)
        {
            // Exact parse: text with slashes, a one-digit month, extra spaces, or null or empty
            // text all give null.
            if (DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                                       out DateTime result))
            {
                return result;
            }
            return null; // Invalid date format
        }

        public static string FormatDateValue(DateTime? value)
        {
            // Inverse of GetDateValue, so a value formatted here parses back to the same day.
            return !value.HasValue ? string.Empty : value.Value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }
    }
}
