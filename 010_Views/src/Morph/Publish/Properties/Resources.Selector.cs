namespace Morph.Publish.Properties
{
    /// <summary>
    /// Texts of the server file selector (Morph.Publish.ServerFileSelectorSimple) that the resource set holds no entry
    /// for, each read off its name: the lead of a listing or a new-folder error (the error's message follows on the
    /// next line) and the new folder prompt.
    /// </summary>
    public partial class Resources
    {
        public static string ErrorWhileConnectingToServerFmt2 => "Error while connecting to the server:";

        public static string enter_name_for_new_folder => "Enter a name for the new folder";

        public static string ErrorWhileCreatingNewFolderFmt => "Error while creating the new folder:";
    }
}
