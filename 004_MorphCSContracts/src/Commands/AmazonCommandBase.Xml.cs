namespace Morph.CSContracts.Commands
{
    public abstract partial class AmazonCommandBase
    {
        // XML names made up: the member's last word, as the Airtable commands name theirs.
        protected const string XML_ELEK_COMMANDAMAZONS3_DATASOURCE = "DataSource";
        protected const string XML_ELEK_COMMANDAMAZONCOPYFOLDER_SOURCEFOLDER = "SourceFolder";
        protected const string XML_ELEK_COMMANDAMAZONCOPYFOLDER_DESTINATIONFOLDER = "DestinationFolder";
        protected const string XML_ATTR_COMMANDFTPCOPYFOLDER_COPYFOLDEREXISTSOPTION = "CopyFolderExistsOption";
        protected const string XML_ELEK_COMMANDAMAZONCREATEFOLDER_PARENTFOLDERPATH = "ParentFolderPath";
        protected const string XML_ELEK_COMMANDAMAZONCREATEFOLDER_FOLDERNAME = "FolderName";
        protected const string XML_ATTR_COMMANDAMAZONCREATEFOLDER_FOLDEREXISTSOPTION = "FolderExistsOption";
    }
}
