namespace Morph.Server.Sdk.Model.SharedMemory
{
    /// <summary>
    /// What the server does when a remembered key is there already (its route takes "overwrite", "fail" and "ignore").
    /// </summary>
    public enum OverwriteBehavior
    {
        Upsert,
        FailIfKeyExists,
        IgnoreIfKeyExists
    }
}
