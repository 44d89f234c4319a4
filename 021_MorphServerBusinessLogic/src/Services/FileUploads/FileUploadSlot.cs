/*
 * Describes one named slot of an upload and its limits on file count, per-file size in KB and
 * allowed extensions. Prevalidate checks the files already stored and throws on the first broken
 * limit. ValidateAddDryRun checks a proposed batch and returns every message instead of throwing.
 * In both checks an empty AllowedExtensions array lets any extension through, and extensions are
 * compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class FileUploadSlot
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string ParameterName { get; set; } = string.Empty;
    public Dictionary<string, UploadedFile> Files { get; set; } = new();
    public int MaxFileCount { get; set; } = 10;
    public int MinFileCount { get; set; }
    public int MaxFileSizeKB { get; set; } = 100;
    public string[] AllowedExtensions { get; set; } = ["zip", "png", "pdf", "docx"];

    public void Prevalidate()
    {
        if (Files.Count < MinFileCount)
            throw new InvalidOperationException($"{Name} requires at least {MinFileCount} files, but only {Files.Count} were uploaded");
        if (Files.Count > MaxFileCount)
            throw new InvalidOperationException($"{Name} allows at most {MaxFileCount} files, but {Files.Count} were uploaded");

        foreach (var file in Files)
        {
            // Only sizes strictly above the limit fail: with the default of 100, a 101 KB file
            // throws and a file of exactly 100 KB passes.
            if (file.Value.EstimatedSizeKB > MaxFileSizeKB)
                throw new InvalidOperationException($"{Name} allows files up to {MaxFileSizeKB} KB, but {file.Value.EstimatedSizeKB:0.0} KB file was uploaded");

            if (AllowedExtensions.Any() && !Array.Exists(AllowedExtensions, ext =>
                    string.Equals(ext, file.Value.OriginalExtension, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"{Name} allows only {string.Join(", ", AllowedExtensions)} files, but {file.Value.OriginalExtension} file was uploaded");
        }
    }

    /// <summary>
    /// Validates whether the upload would be OK if the specified files were added to the upload context (and returns a list of all the issues).
    /// <remarks>No validation of whether file itself is already added is performed, that has to done later in the pipeline.</remarks>
    /// </summary>
    public List<string> ValidateAddDryRun(IList<UploadedFile> filesToAdd)
    {
        List<string> errors = new List<string>();

        // Existing and new files are counted together: with 8 stored, 3 added and the default
        // maximum of 10, 11 > 10 adds this error. MinFileCount is not checked in the dry run.
        if (Files.Count + filesToAdd.Count > MaxFileCount)
        {
            errors.Add($"{Name} allows at most {MaxFileCount} files");
        }

        // Files already stored are checked again too, so a single oversized stored file adds this
        // message to every dry run.
        if (filesToAdd.Any(f => f.EstimatedSizeKB > MaxFileSizeKB) || Files.Values.Any(f => f.EstimatedSizeKB > MaxFileSizeKB))
        {
            errors.Add($"{Name} allows files up to {MaxFileSizeKB} KB");
        }

        foreach (UploadedFile file in filesToAdd)
        {
            if (AllowedExtensions.Any() && !Array.Exists(AllowedExtensions, ext =>
                    string.Equals(ext, file.OriginalExtension, StringComparison.OrdinalIgnoreCase)))
            {
                // This is added once for each offending file, so the list can hold the same
                // message several times.
                errors.Add($"{Name} allows only {string.Join(", ", AllowedExtensions)} files");
            }
        }

        return errors;
    }
}
