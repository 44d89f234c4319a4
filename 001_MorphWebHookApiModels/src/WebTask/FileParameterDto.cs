/*
 * File-upload parameter for web tasks. Request values arrive as JSON strings, one per file, and
 * are parsed into UploadedFile items in DefaultValue. Validation then checks each file name and
 * the file count, adding errors to a shared ValidationException. The static name check can also
 * run alone.
 */
using System;
using System.IO;
using System.Linq;
using Morph.WebHook.ApiModels.Exceptions;
using Newtonsoft.Json;

namespace Morph.WebHook.ApiModels.WebTask
{
    public class FileParameterDto: WebTaskParameterDto<UploadedFile[]>
    {
        /// <summary>
        /// By default only csv files and at most ten files are allowed; the extension list applies
        /// only when RestrictFileTypes is true.
        /// </summary>
        public string[] AllowedExtensions { get; set; } = new [] { "csv" };
        public int MaxFileCount { get; set; } = 10;
        
        public FileParameterDto()
        {
            Control = ControlType.FileUpload;
        }

        public bool RestrictFileTypes { get; set; }
        public int MinFileCount { get; set; }
        public int MaxFileSizeKb { get; set; }
        
        public override void ParseValueFromRequest(string[] inputValue)
        {
            // A null input becomes an empty array, so DefaultValue ends up empty, not null; each
            // string must hold the JSON for one file.
            inputValue = inputValue ?? Array.Empty<string>();
            DefaultValue = inputValue.Select(JsonConvert.DeserializeObject<UploadedFile>).ToArray();
            ValidationMessage = null;
        }

        public override void ValidateParameterValue(ValidationException validationException)
        {
            if (DefaultValue != null)
            {
                foreach (UploadedFile uploadedFile in DefaultValue)
                {
                    ValidateFileName(this, validationException, uploadedFile.FileName);
                }
            }
            
            // A MinFileCount of 0 disables the lower bound; with 2 and one file uploaded, the
            // error is added.
            if (MinFileCount >= 1)
            {
                if (DefaultValue == null || DefaultValue.Length < MinFileCount)
                {
                    validationException.AddParameterError(Name, $"At least {MinFileCount} files required");
                }
            }

            if (DefaultValue != null && DefaultValue.Length > MaxFileCount)
            {
                validationException.AddParameterError(Name, $"Only {MaxFileCount} files allowed");
            }
        }

        private static readonly char[] _restrictedCharacters = {'\\', '/', ':', '*', '?', '"', '<', '>', '|', '\''};  // See https://en.wikipedia.org/wiki/Filename#Comparison_of_filename_limitations for more details
        /// <summary>
        /// ValidateParameterValue calls this for each file; callers that pass null get a throw on
        /// the first failure.
        /// </summary>
        public static void ValidateFileName(FileParameterDto fileParameter, ValidationException validationException, string fileName)
        {
            Action<string> addParameterError = (message) =>
            {
                if (validationException != null)
                {
                    validationException.AddParameterError(fileParameter.Name, message);
                }
                else
                {
                    throw new ValidationException(message);
                }
            };
            if (string.IsNullOrEmpty(fileName))
            {
                addParameterError("File name could not be null");
                return;
            }
            
            // Rejects names that have a directory part or surrounding whitespace, such as
            // "dir/a.csv" (becomes "a.csv") or " a.csv" (trims to "a.csv"), and stops checking.
            if (Path.GetFileName(fileName).Trim() != fileName)
            {
                addParameterError($"Invalid file name: {fileName}");
                return;
            }

            // This failure does not return, so the extension check below may add a second error
            // for the same name.
            if (fileName.IndexOfAny(_restrictedCharacters) != -1)
            {
                addParameterError($"Invalid file name: {fileName}");
            }

            if (fileParameter.RestrictFileTypes)
            {
                string extension = Path.GetExtension(fileName);

                // Path.GetExtension keeps the dot: "Report.CSV" gives ".CSV", which is stripped to
                // "CSV" and matches "csv" ignoring case.
                if (extension.StartsWith(".", StringComparison.InvariantCulture))
                {
                    extension = extension.Substring(1);
                }

                if (extension == null || !fileParameter.AllowedExtensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase)))
                {
                    // This error is collected like the others when validationException is given.
                    addParameterError($"Unsupported extension: {extension}");
                }
            }
        }
    }
}
