/*
 * Concrete web task parameters: free text with a length limit, an ISO date, a checkbox and a
 * choice from a fixed list. Each constructor sets its control type, and each class may override
 * parsing, the HTML value and validation from WebTaskParameterDto.
 */
using System;
using System.Globalization;
using System.Linq;
using Morph.WebHook.ApiModels.Exceptions;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class TextOrNumberParameterDto : WebTaskParameterDto<string>
    {
        public TextOrNumberParameterDto()
        {
            Control = ControlType.TextOrNumber;
        }

        /// <summary>
        /// The default limit is one million characters; a null value skips the check.
        /// </summary>
        public int MaxLen { get; set; } = 1000000;

        public bool MultiLine { get; set; }

        public override void ValidateParameterValue(ValidationException validationException)
        {
            if (DefaultValue != null && DefaultValue.Length > MaxLen)
            {
                validationException.AddParameterError(Name, $"Value is too long, maximum {MaxLen} characters allowed");
            }
        }
    }
    
    public class DatePickerParameterDto : WebTaskParameterDto<string>
    {
        private const string IsoDateFormat = "yyyy-MM-dd";

        public DatePickerParameterDto()
        {
            Control = ControlType.DatePicker;
        }

        /// <summary>
        /// Keeps only the first submitted value; a missing or empty value becomes null rather than
        /// an empty string.
        /// </summary>
        public override void ParseValueFromRequest(string[] inputValue)
        {
            string rawValue = inputValue?.FirstOrDefault();
            if (string.IsNullOrEmpty(rawValue))
            {
                DefaultValue = null;
                return;
            }

            DefaultValue = rawValue;
        }

        public override string ValueForHtmlControl()
        {
            return DefaultValue ?? string.Empty;
        }

        public override void ValidateParameterValue(ValidationException validationException)
        {
            // Accepts only a four-digit year, month and day joined by dashes. A null value from an
            // empty field also fails here. The invariant culture keeps the result the same under
            // any server locale.
            if (!DateTime.TryParseExact(DefaultValue, IsoDateFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateTime _))
            {
                validationException.AddParameterError(Name, "Invalid date format");
            }
        }
    }
    
    public class CheckboxParameterDto : WebTaskParameterDto<bool>
    {
        /// <summary>
        /// Holds "on", which browsers send for a checked box that has no value attribute, and
        /// lower-case "true" from bool.TrueString.
        /// </summary>
        private static readonly string[] _trueValues = new [] {
            "on",
            bool.TrueString.ToLower(CultureInfo.InvariantCulture)
        };
        
        public CheckboxParameterDto()
        {
            Control = ControlType.Checkbox;
        }

        public override void ParseValueFromRequest(string[] inputValue)
        {
            // Lower-cases the first value before comparing, so "ON" or "True" give true; any other
            // value, or none, gives false.
            string checkBoxValue = inputValue.FirstOrDefault();
            checkBoxValue = checkBoxValue?.ToLower(CultureInfo.InvariantCulture);
            DefaultValue = _trueValues.Contains(checkBoxValue);
            ValidationMessage = null;
        }
    }

    public class FixedListParameterDto : WebTaskParameterDto<string>
    {
        public FixedListParameterDto()
        {
            Control = ControlType.FixedList;
        }

        public ListItemDto[] ValuesToLabelsMap { get; set; }

        public override void ValidateParameterValue(ValidationException validationException)
        {
            // Matches by exact ordinal string equality on Value; a null DefaultValue matches only
            // an item whose Value is null.
            var selectedValue = ValuesToLabelsMap
                .FirstOrDefault(v => v.Value == DefaultValue);

            if (selectedValue == null)
            {
                validationException.AddModelError(Name, "Please choose from one of values in a list");
            }
        }
    }
}
