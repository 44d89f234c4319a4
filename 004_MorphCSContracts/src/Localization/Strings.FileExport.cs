namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // Texts of the desktop's server export panel (Views.FileExportControl, the send dialog's server option), each
        // read off its name: the upload failure's lead, the illegal name and overwrite messages, and the log label
        // of the server address.
        public const string Word_UploadToServer = "Upload to server";
        public const string Msg_IllegalDatasetNameCharacters = "The dataset name contains characters that are not allowed in a file name.";
        public const string Word_GrpcClient = "gRPC client";
        public const string Msg_OverwriteExistingFile = "The file already exists. Do you want to overwrite it?";
    }
}
