/*
 * Holds a set of uploaded files as a parameter, with limits on count, size and type and a
 * separator that joins their paths into the Value text. Assigning Files copies the list and runs
 * BuildValue. BuildValue checks each file in order and either joins the accepted full paths into
 * Value or records the first failure and empties Value. Evaluate reports that failure before the
 * count limits, then returns Value as text. Read and Save persist only the limits, extensions and
 * separator, so a loaded parameter starts with no files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Parameter of type file uploads.
    /// </summary>
    public class FileUploadsParameter : ParameterBase, IParameterCanBeEvaluated,
                    IEquatable<FileUploadsParameter>
    {
        /// <summary>
        /// First failure found by the last BuildValue; it is cleared at the start of each rebuild
        /// and returned by Evaluate ahead of the count checks.
        /// </summary>
        private Error? _validationError;
        private IReadOnlyList<UploadedFileInfo> _uploadedFiles = System.Array.Empty<UploadedFileInfo>();

        public int MinFileCount { get; set; } = 0;
        public int MaxFileCount { get; set; } = 10;
        public int MaxFileSizeKB { get; set; } = 1000;
        public string[] AllowedExtensions { get; set; } = System.Array.Empty<string>();
        public bool RestrictFileTypes { get; set; } = false;
        public TextSeparator Separator { get; set; } = new TextSeparator(TextSeparatorType.Pipe);

        /// <summary>
        /// Uploaded file infos.
        /// Setting this populates the Value string from full paths — keep them in sync.
        /// </summary>
        public IReadOnlyList<UploadedFileInfo> Files
        {
            get => _uploadedFiles;
            set
            {
                // The spread copies the items into a new collection, so later changes to the
                // caller's list do not reach the parameter; null becomes an empty list.
                _uploadedFiles = value != null ? [.. value] : System.Array.Empty<UploadedFileInfo>();
                // Keep Value in sync so parameter string serialization is always current.
                RebuildValue();
            }
        }

        /// <summary>
        /// Empty constructor needed for XML deserialization. 
        /// Not to be used otherwise.
        /// </summary>
        public FileUploadsParameter() { }

        /// <summary>
        /// Only initialize name.
        /// Value initialized to string.empty via ctor.
        /// </summary>
        /// <param name="name"></param>
        public FileUploadsParameter(string name) : base(name) { }

        /// <summary>
        /// Initialize name and values.
        /// Calls the base class constructor.
        /// </summary>
        /// <param name="value"></param>
        public FileUploadsParameter(string name, string value) : base(name, value) { }

        public override bool IsCalculated => false;

        // ---- Description / UI

        public override string Description => "File uploads";
        public override string NewParameterName => "File uploads";
        /// <summary>
        /// Shows a file count through ContractsUtil.QuantityString, or empty text when there are no
        /// files.
        /// </summary>
        public override string DisplayValue =>
            CollectionUtil.IsEnumerableNullOrEmpty(Files)
                ? string.Empty
                : ContractsUtil.QuantityString(Files.Count, "file");

        /// <summary>
        /// Convenience API: assign from UploadedFileInfo items (nice for UI bindings).
        /// </summary>
        public void AssignFromFileList(IEnumerable<UploadedFileInfo> files)
        {
            ArgumentNullException.ThrowIfNull(files);
            // Going through the Files setter means the files are validated and Value rebuilt here
            // too.
            Files = files.ToList();
        }

        /// <summary>
        /// Ensures Value string is up-to-date.
        /// </summary>
        public void RebuildValue()
        {
            BuildValue();
        }

        /// <summary>
        /// Order of checks: a file failure from the last rebuild wins, then the minimum, then the
        /// maximum. With the default maximum of 10, eleven valid files give the at most 10 error.
        /// Counts use Files, not the paths in Value.
        /// </summary>
        public FSharpResult<Cell, Error> Evaluate()
        {
            if (_validationError is not null)
            {
                return FSharpResult<Cell, Error>.NewError(_validationError);
            }
            if (Files.Count < MinFileCount)
            {
                return FSharpResult<Cell, Error>.NewError(
                    new Error($@"Please select at least {MinFileCount} file(s)."));
            }
            if (Files.Count > MaxFileCount)
            {
                return FSharpResult<Cell, Error>.NewError(
                    new Error($@"Please select at most {MaxFileCount} file(s)."));
            }
            return FSharpResult<Cell, Error>.NewOk(Cell.NewText(Value));
        }

        // ======================================================================
        // Internal builder / validations
        // ======================================================================

        private void BuildValue()
        {
            _validationError = null;

            List<string> paths = [];
            // Each file needs a non-empty trimmed name that exists, no separator in the name, an
            // allowed extension and a size within the limit. The loop stops at the first failure,
            // so later files are not checked.
            foreach (UploadedFileInfo file in Files)
            {
                try
                {
                    string fullNameSubmitted = file.FullName.Trim();
                    // Stop if empty or non-existent
                    if (string.IsNullOrEmpty(fullNameSubmitted) || !file.Exists)
                    {
                        _validationError = new Error(
                             $"File not found. It's possible that the file has been deleted from temporary folder. Please upload the file again.");
                        break;
                    }

                    // Guard: path must not contain the separator
                    if (fullNameSubmitted.Contains(Separator.ToString()))
                    {
                        _validationError = new Error(
                            $"File name must not contain '{Separator}'. Please change your separator.");
                        break;
                    }

                    // File type guard
                    if (!IsExtensionAllowed(file.Extension))
                    {
                        _validationError = new Error(
                            $"File type {file.Extension} is not allowed. Please choose a different file.");
                        break;
                    }

                    // File size guard
                    if (file.Length / 1024d > MaxFileSizeKB)
                    {
                        _validationError = new Error(
                                $"File size is more than {MaxFileSizeKB}KB. Please choose a different file.");
                        break;
                    }
                    paths.Add(fullNameSubmitted);
                }
                catch (Exception ex)
                {
                    // An exception while reading a file's details becomes a failure carrying its
                    // message instead of propagating to the caller.
                    _validationError = new Error(
                            $"Error uploading file. Please try again. Error: {ex.Message}");
                    break;
                }
            }

            // On failure Value is emptied rather than left holding the paths that passed before
            // the failing file.
            if (_validationError is not null)
            {
                Value = string.Empty;
                return;
            }
            // With no files the join gives empty text, which is how Read ends up clearing Value.
            Value = string.Join(Separator.ToString(), paths);
        }

        /// <summary>
        /// Extensions come from one comma-joined, escaped element. RestrictFileTypes defaults to
        /// true only when some extensions were read.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);
            string extensions = XmlUtil.GetXElementValue(data, "AllowedExtensions", string.Empty);
            AllowedExtensions = string.IsNullOrEmpty(extensions) ? System.Array.Empty<string>() : StringUtil.SplitAndUnescape(extensions, ',').ToArray();

            MinFileCount = XmlUtil.GetXAttributeIntValue(data, "MinFileCount", 0);
            MaxFileCount = XmlUtil.GetXAttributeIntValue(data, "MaxFileCount", 10);
            MaxFileSizeKB = XmlUtil.GetXAttributeIntValue(data, "MaxFileSizeKB", 1000);
            RestrictFileTypes = XmlUtil.GetXAttributeBoolValue(data, "RestrictFileTypes", AllowedExtensions.Length > 0);
            // A fresh separator is built before reading so no earlier setting carries over; the
            // Separator element is expected to be present.
            Separator = new(TextSeparatorType.Pipe);
            Separator.Read(data.Element("Separator")!);
            // Files are not persisted. Assigning an empty list rebuilds Value to empty text,
            // replacing whatever base.Read loaded.
            Files = [];
        }

        public override XElement Save(string name)
        {
            XElement info = base.Save(name);
            // The ResultType attribute written by the base is blanked when present.
            info.Attribute("ResultType")?.SetValue(string.Empty);
            info.Add(
                XmlUtil.CreateAttribute("MinFileCount", MinFileCount),
                XmlUtil.CreateAttribute("MaxFileCount", MaxFileCount), 
                XmlUtil.CreateAttribute("MaxFileSizeKB", MaxFileSizeKB),
                XmlUtil.CreateAttribute("RestrictFileTypes", RestrictFileTypes),
                new XElement("AllowedExtensions", StringUtil.JoinAndEscape(',', AllowedExtensions)),
                Separator.Save("Separator"));

            return info;
        }

        /// <summary>
        /// Limits, separator and extensions are copied before Files is assigned. This matters
        /// because the Files setter validates each cloned file against the clone's own settings;
        /// assigning Files first would check them against the defaults.
        /// </summary>
        public override ParameterBase Clone()
        {
            var parameter = Clone<FileUploadsParameter>();
            parameter.MinFileCount = MinFileCount;
            parameter.MaxFileCount = MaxFileCount;
            parameter.RestrictFileTypes = RestrictFileTypes;
            parameter.Separator = Separator.Clone();
            parameter.AllowedExtensions = (string[])AllowedExtensions.Clone();
            parameter.MaxFileSizeKB = MaxFileSizeKB;
            var files = new List<UploadedFileInfo>();
            files.AddRange(Files.Select(f => f.Clone()));
            parameter.Files = files;
            return parameter;
        }

        public string AllowedExtensionsToString(string separator = ",")
        {
            return string.Join(separator, AllowedExtensions);
        }

        public void AllowedExtensionsFromString(string extensions)
        {
            AllowedExtensions = ParseAllowedExtensions(extensions);
        }

        /// <summary>
        /// With no restriction or an empty list, every extension is allowed. Otherwise a leading
        /// dot is dropped and case is ignored, so with AllowedExtensions of csv an extension of
        /// .CSV passes.
        /// </summary>
        public bool IsExtensionAllowed(string extension)
        {
            if (!RestrictFileTypes)
            {
                return true;
            }
            if (AllowedExtensions.Length == 0)
            {
                return true;
            }
            extension = StringUtil.RemoveIfStartsWith(extension, ".");
            return AllowedExtensions.Select(e => e.ToLowerInvariant())
                       .Contains(extension.ToLowerInvariant());
        }

        /// <summary>
        /// Compares settings and the Value text but not the Files list; AllowedExtensions must
        /// match in the same order and case.
        /// </summary>
        public bool Equals(FileUploadsParameter? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Name == other.Name
                && Value == other.Value
                && MinFileCount == other.MinFileCount
                && RestrictFileTypes == other.RestrictFileTypes
                && MaxFileCount == other.MaxFileCount
                && MaxFileSizeKB == other.MaxFileSizeKB
                && AllowedExtensions.AsSpan().SequenceEqual(other.AllowedExtensions)
                && object.Equals(Separator, other.Separator);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact runtime type, so an instance of a derived type never equals this
            // one through this overload.
            if (obj.GetType() != GetType())
                return false;
            return Equals((FileUploadsParameter)obj);
        }

        /// <summary>
        /// Unlike the typed Equals, this adds an item-by-item comparison of Files through
        /// UploadedFileInfoEqualityComparer on top of the base comparison.
        /// </summary>
        public override bool Equals(ParameterBase? other, bool compareResults)
        {
            if (!base.Equals(other, compareResults))
            {
                return false;
            }
            if(other is not FileUploadsParameter typed)
            {
                return false;
            }
            return Files.SequenceEqual(typed.Files, new UploadedFileInfoEqualityComparer())
                && MinFileCount == typed.MinFileCount
                && MaxFileCount == typed.MaxFileCount
                && RestrictFileTypes == typed.RestrictFileTypes
                && MaxFileSizeKB == typed.MaxFileSizeKB
                && AllowedExtensions.AsSpan().SequenceEqual(typed.AllowedExtensions)
                && Separator.Equals(typed.Separator);
        }

        /// <summary>
        /// Extensions are sorted and hashed ignoring case, so the hash does not depend on their
        /// order or case; objects equal under the typed Equals still share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            var stringComparer = System.StringComparer.Ordinal;
            var hashCode = new System.HashCode();
            hashCode.Add(Name, stringComparer);
            hashCode.Add(Value, stringComparer);
            hashCode.Add(MinFileCount);
            hashCode.Add(MaxFileCount);
            hashCode.Add(RestrictFileTypes);
            hashCode.Add(MaxFileSizeKB);
            // Extensions are case-insensitive; represent them in sorted order.
            if (AllowedExtensions != null)
            {
                foreach (string ext in AllowedExtensions.OrderBy(e => e, System.StringComparer.OrdinalIgnoreCase))
                {
                    hashCode.Add(ext, System.StringComparer.OrdinalIgnoreCase);
                }
            }
            hashCode.Add(Separator);
            return hashCode.ToHashCode();
        }

        // Equality operators
        public static bool operator ==(FileUploadsParameter? left, FileUploadsParameter? right)
        {
            // The static object.Equals handles null on either side before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(FileUploadsParameter? left, FileUploadsParameter? right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Splits on commas, trims spaces and leading dots, and lowercases, so " .CSV, txt,," gives
        /// csv and txt. An entry of only spaces survives as empty text, because only empty entries
        /// are removed before trimming.
        /// </summary>
        public static string[] ParseAllowedExtensions(string extensions)
        {
            return extensions
                .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('.').ToLowerInvariant())
                .ToArray();
        }
    }
}
