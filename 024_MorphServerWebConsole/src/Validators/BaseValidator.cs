/*
 * Base helpers for validators that collect errors in a dictionary from field to message, plus a
 * small result type. The standard messages are protected instance fields, so subclasses may
 * reassign them. RequireField, ValidateFieldRegEx and AddError leave a field alone once it already
 * has an entry, so the first error recorded for a field wins. ValidateFieldRegEx ignores blank
 * values, so pair it with RequireField when a formatted field is also mandatory.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace Morph.Server.WebConsole.Validators
{
    public abstract class BaseValidator
    {
        /// <summary>
        /// Carries a pass or fail flag with an optional message; it is built through Fail and
        /// Success.
        /// </summary>
        public class SValidationResult
        {
            public bool IsValid { get; set; }
            public string Message { get; set; }
        }

        protected string requiredFieldError = "Required field";
        protected string invalidFormat = "Invalid format";
        protected string fileNotFound = "File not found";
        protected string folderNotFound = "Folder not found";
        protected string folderPathMustBeNonRelative = "The folder path must not be relative.";
        protected string filePathMustBeNonRelative = "The file path must not be relative.";
        protected string folderMustBeWritable = "The folder must be writable.";
        protected string timeRequired = "You must specify time";

        protected SValidationResult Fail(string message)
        {
            return new SValidationResult
            {
                IsValid = false,
                Message = message
            };
        }

        protected SValidationResult Success(string message = null)
        {
            return new SValidationResult
            {
                IsValid = true,
                Message = message
            };
        }

        /// <summary>
        /// A null field name throws. A field that already has an error is skipped, and a blank or
        /// whitespace value records requiredFieldError.
        /// </summary>
        protected void RequireField(string field, string value, Dictionary<string, string> dict)
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));

            if (dict.ContainsKey(field))
                return;

            if (string.IsNullOrWhiteSpace(value))
                dict[field] = requiredFieldError;
        }

        /// <summary>
        /// A blank value passes here on purpose, so optional fields are only format-checked when
        /// filled in. On a mismatch, the given message is used, or invalidFormat when it is null.
        /// </summary>
        protected void ValidateFieldRegEx(string field, string value, Dictionary<string, string> dict,
            Regex regex, string message = null)
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));

            if (regex == null)
                throw new ArgumentNullException(nameof(regex));

            if (dict.ContainsKey(field))
                return;

            if (string.IsNullOrWhiteSpace(value))
                return;

            if (!regex.IsMatch(value))
            {
                dict[field] = message ?? invalidFormat;
            }
        }

        /// <summary>
        /// Fails silently instead of throwing. A blank field, a field that already has an error, or
        /// a blank message leaves the dictionary unchanged.
        /// </summary>
        protected void AddError(Dictionary<string, string> dict, string field, string message)
        {
            if (!string.IsNullOrWhiteSpace(field) && !dict.ContainsKey(field) && !string.IsNullOrWhiteSpace(message))
            {
                dict[field] = message;
            }
        }
    }
}
