namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts of the SharePoint and SharePoint list commands: property names for validation messages, the
    /// short descriptions and the documentation pieces (root folder names compared with the remote path).
    /// </summary>
    public static partial class Resources
    {
        public const string ListFolders = "List folders in ";
        public const string ListLibraries = "List document libraries";
        public const string Rename_folder = "Rename folder ";
        public const string Upload_file = "Upload file ";
        public const string Upload_folder = "Upload folder ";
        public const string Upload_file_from_column = "Upload files listed in column ";
        public const string Upload_local_file = "Upload local file ";
        public const string Upload_local_folder = "Upload local folder ";
        public const string Delete_rows_with_ids_in_column = "Delete list rows with the IDs in column ";
        public const string Delete_all_rows_in_list = "Delete all rows in the list";

        public const string IncludesTheFollowingColumns = "The result includes the following columns:";
        public const string No_columns_selected = "No columns selected";

        public const string _file_path = "file path ";
        public const string _folder_path = "folder path ";
        public const string folder_path_lower = "folder path ";
        public const string remotepath_up_lower = "remote path ";
        public const string local_file_lower = "local file ";
        public const string local_folder_lower = "local folder ";
        public const string local_folder_path = "Local folder path";
        public const string file_to_upload = "File to upload";
        public const string filepath_column = "File path column";
        public const string remote_folder_path = "Remote folder path";
        public const string remote_folder_top = "Remote folder";
        public const string old_folder_path = "Folder path";
        public const string new_folder_name = "New folder name";
        public const string name_of_column_in_data_flow = "Column with row IDs";

        public const string root_folder = "root folder";
        public const string all_sites = "all sites";
        public const string root_directory = "the root folder";
        public const string top_folder = " to the root folder";
        public const string top_folder_within = " to the folder ";
        public const string outside_datahub_column = " of the SharePoint connection ";
        public const string column_lower = ". ";
        public const string if_lower = "If needed, Morph will ";
    }
}
