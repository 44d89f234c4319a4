namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names and texts of the Amazon S3 commands (bucket, upload file and folder), made up as for the Azure
    /// commands: XML names are the names of the members they hold; QuoteStringForToDatabaseTable is the prefix
    /// passed with the bucket, empty.
    /// </summary>
    public static partial class Resources
    {
        public const string ElementBucket = "Bucket";
        public const string AttributeUseDefaultBucket = "UseDefaultBucket";
        public const string ElementLocalFilePath = "LocalFilePath";
        public const string ElementLocalFolderPath = "LocalFolderPath";
        public const string ElementRemoteFolderPath = "RemoteFolderPath";
        public const string AttributeFileExistsOption = "FileExistsOption";
        public const string AttributeUploadSubfoldersRecursively = "UploadSubfoldersRecursively";
        public const string AttributeUseFileFilter = "UseFileFilter";
        public const string AttributeFileFilterCondition = "FileFilterCondition";

        public const string PropertyDisplayStringBucketName = "Bucket name";
        public const string PropertyDisplayStringFileToUpload = "File to upload";
        public const string PropertyDisplayStringFolderToUpload = "Folder to upload";
        public const string PropertyDisplayStringFileFilterCondition = "File filter condition";
        public const string ActionCommandAmazonUploadFileDescription = "Upload file ";
        public const string ActionCommandAmazonUploadFolderDescription = "Upload folder ";
        public const string MacroLocalFile = "";
        public const string MacroLocalFolder = "";
        public const string QuoteStringForToDatabaseTable = "";
        public const string GenericFile = "";
        public const string GenericFolder = "";
        public const string ConfiguredBucketDefaultNameMessage = ", the default bucket";
        public const string ConfiguredBucketMessage = ", the bucket ";
        public const string ConfiguredBucketMessageEnding = "";
        public const string DocumentationAmazonConnection = "Amazon S3 connection";
        public const string DocumentationDescriptionUploadFile = "Upload the file ";
        public const string DocumentationDescriptionUploadFolder = "Upload the folder ";
        public const string DocumentationDescriptionToTheRootFolder = " to the root folder";
        public const string DocumentationDescriptionOfAmazonConnection = " of the Amazon S3 connection.";
        public const string DocumentationDescriptionUploadFolderRecursivelyWithSubfolders = " Subfolders are uploaded too.";
        public const string DocumentationUploadFloderFileFilterProperty = "Only files that meet this condition are uploaded:";
    }
}
