namespace Views
{
    /// <summary>The texts the save-to-server panel (SaveToServerPanel, Views/SaveFileDialog.xaml.cs) asks and tells the user.</summary>
    internal static class DialogMessages
    {
        /// <summary>Asked when the file to replace on the server is a project that was changed there since this copy came from it.</summary>
        public const string ConfirmSaveAnyway = "The project on the server was changed after this copy was taken from it. Do you want to save anyway?";

        /// <summary>The reason given under the server copy's name and date.</summary>
        public const string ModificationFailedGoodResponseEncode = "Saving would replace the changes made on the server.";

        public const string SaveSucceededMessage = "The project was saved to the server.";
    }
}
