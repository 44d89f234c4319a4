namespace Morph.Server.Sdk.Model
{
    /// <summary>What the signed-in user may do in a space (the server's permission names).</summary>
    public enum UserSpacePermission
    {
        Unknown = 0,
        TasksList,
        TaskLogView,
        TaskLogDeletion,
        TaskCreate,
        TaskModify,
        TaskExecution,
        TaskDeletion,
        FilesList,
        FileUpload,
        FileDownload,
        FileDeletion,
        /// <summary>The server sends the upload and catalog permissions as FileUpload and CatalogAccess; the callers read them as WriteFiles and ReadCatalogItems.</summary>
        WriteFiles = FileUpload,
        CatalogAccess = FileDeletion + 1,
        ReadCatalogItems = CatalogAccess,
        Administration
    }
}
