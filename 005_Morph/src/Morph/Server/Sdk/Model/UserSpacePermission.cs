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
        WriteFiles,
        ReadCatalogItems,
        Administration
    }
}
