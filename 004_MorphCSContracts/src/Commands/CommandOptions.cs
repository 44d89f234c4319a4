namespace Morph.CSContracts
{
    /// <summary>
    /// What a rename-folder command does when a folder of the new name already exists (or, for the server's
    /// delete-folder command, when the folder is not found). Commands start with HaltProjectExecution; a saved
    /// command without the attribute reads as None.
    /// </summary>
    public enum FolderConflictOption
    {
        [System.ComponentModel.Description("Do nothing")] None,
        [System.ComponentModel.Description("Halt project execution")] HaltProjectExecution
    }

    /// <summary>
    /// What a Modify JSON command does when the node its path names is not found.
    /// </summary>
    public enum ModifyJsonNodeNotFoundOption
    {
        [System.ComponentModel.Description("Ignore")] Ignore,
        [System.ComponentModel.Description("Fail")] Fail
    }

    /// <summary>
    /// How the Modify JSON format command rewrites the JSON text: indented for reading, or minified.
    /// </summary>
    public enum ModifyJsonFormatMode
    {
        [System.ComponentModel.Description("Make JSON readable")] MakeReadable,
        [System.ComponentModel.Description("Minify JSON")] Minify
    }

    /// <summary>
    /// Whether a file command copies the file or moves it.
    /// </summary>
    public enum FileCopyMoveMode
    {
        [System.ComponentModel.Description("Copy")] Copy,
        [System.ComponentModel.Description("Move")] Move
    }

    /// <summary>
    /// Whether a file command renames the file or makes a renamed copy (clone) of it beside the original.
    /// </summary>
    public enum FileRenameCloneMode
    {
        [System.ComponentModel.Description("Rename")] Rename,
        [System.ComponentModel.Description("Clone")] Clone
    }

    /// <summary>
    /// What an export-to-file command does when the destination file already exists.
    /// </summary>
    public enum FileExistsFailOption
    {
        [System.ComponentModel.Description("Fail")] Fail,
        [System.ComponentModel.Description("Overwrite")] Overwrite,
        [System.ComponentModel.Description("Skip")] Skip
    }

    /// <summary>
    /// The paper size a downloaded workbook view is scaled to.
    /// </summary>
    public enum PageSize
    {
        [System.ComponentModel.Description("Letter")] Letter,
        [System.ComponentModel.Description("Legal")] Legal,
        [System.ComponentModel.Description("A3")] A3,
        [System.ComponentModel.Description("A4")] A4
    }

    /// <summary>
    /// The paper orientation a downloaded workbook view is scaled to.
    /// </summary>
    public enum PageOrientation
    {
        [System.ComponentModel.Description("portrait")] Portrait,
        [System.ComponentModel.Description("landscape")] Landscape
    }

    /// <summary>
    /// Whether the enable/disable task command enables or disables the task.
    /// </summary>
    public enum MorphServerTaskEnableDisableMode
    {
        [System.ComponentModel.Description("Enable")] Enable,
        [System.ComponentModel.Description("Disable")] Disable
    }

    /// <summary>
    /// What the enable/disable task command does when the task is already in the requested state: nothing, an
    /// error, or the server's bad-request answer.
    /// </summary>
    public enum MorphServerTaskAlreadyEnabledDisabledOption
    {
        [System.ComponentModel.Description("Ignore")] Ignore,
        [System.ComponentModel.Description("Fail")] IndicateDuplicateOperation,
        [System.ComponentModel.Description("Return bad request")] ReturnBadRequest
    }

    /// <summary>
    /// How the description of an issue created by the Jira command is sent.
    /// </summary>
    public enum JiraCreateIssueDescriptionType
    {
        PlainText
    }
}
