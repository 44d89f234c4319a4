namespace Morph.CSContracts.Properties
{
    public static partial class Resources
    {
        /// <summary>The extension of a project file with its dot, as a server file browser filters and names it.</summary>
        public static string MorphDotExtension => Project.STR_FileExtension;

        /// <summary>Shown when the name typed for a file to save holds characters no file name may have.</summary>
        public static string OutputFilenameInvalid => "The file name holds characters that a file name may not have.";

        /// <summary>The caption of the error shown when a file could not be saved.</summary>
        public static string FailedSaveFile => "Failed to save the file.";
    }
}
