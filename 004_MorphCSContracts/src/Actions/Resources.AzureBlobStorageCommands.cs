namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names and texts of the Azure Blob Storage commands (container, copy folder, create folder). XML
    /// names are the names of the members they hold, as the built Azure commands write theirs ("Path").
    /// GenericTable and SingleQuotesSurroundedMacro are the prefix and wrap passed with paths: empty, so a path
    /// shows as it is written.
    /// </summary>
    public static partial class Resources
    {
        public const string ElementContainer = "Container";
        public const string AttributeUseDefaultContainer = "UseDefaultContainer";
        public const string ElementDestinationPath = "DestinationPath";
        public const string ElementFolderPath = "FolderPath";
        public const string CopyFolderExistsOption = "CopyFolderExistsOption";
        public const string ElementParentFolderPath = "ParentFolderPath";
        public const string ElementFolderName = "FolderName";
        public const string AttributeFolderExistsOption = "FolderExistsOption";

        public const string PropertyDisplayStringContainerName = "Container name";
        public const string PropertyDisplayStringFolderName = "Folder name";
        public const string AzureBlobStorageCommandCopyFolder = "Copy folder ";
        public const string AzureBlobStorageCommandCreateFolder = "Create folder ";
        public const string SingleQuotesSurroundedMacro = "";
        public const string GenericTable = "";
        public const string DocumentationDescriptionToTheFolder = " to the folder ";
        public const string DocumentationDescriptionToTheStorageContainer = " in the storage container ";
        public const string DocumentationDescriptionOfAzureConnection = " of the Azure connection ";
        public const string DocumentationDescriptionToCreateFolder = "If the folder already exists, Morph will ";
        public const string DotString = ".";
    }
}
