namespace Morph.Server.Sdk.Model.InternalModels
{
    /// <summary>
    /// What a wrapped call does: a short call, or one that moves a file and may run long. NoOperation (the
    /// server monitor's calls outside any server operation) gets the time limit of a short call.
    /// </summary>
    public enum OperationType
    {
        NoOperation = 0,
        ShortOperation = 1,
        File = 2
    }
}
