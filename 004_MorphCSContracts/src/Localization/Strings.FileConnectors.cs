namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // Texts of the Dropbox connector editor (010 Morph.DataConnectors.DropboxDataConnectorControl), each read off
        // its name: the status line with and without an authorization, the title of the error when signing in
        // fails, the text of the wait dialog while the connection is tested, the message when the test passes, the
        // log line and the error title when it fails. The last four are also the texts of the OneDrive editors'
        // shared connection test (010 Morph.DataConnectors.OneDriveDataConnectorControl.RunTestAsync).
        public const string AuthorizedLabel = "Authorized";
        public const string NotAuthorizedLabel = "Not authorized";
        public const string DropboxAuthorizationFailed = "Dropbox authorization failed";
        public const string Testing = "Testing...";
        public const string ConnectionSuccessfullyTested = "The connection was successfully tested.";
        public const string ErrorTestingConnectionState = "Error testing the connection";
        public const string TestConnectionErrorMessage = "Testing the connection failed";
    }
}
