namespace Morph.Server.Sdk.Model.InternalModels
{
    /// <summary>What a wrapped call does: a short call, or one that moves a file and may run long.</summary>
    public enum OperationType
    {
        ShortOperation = 1,
        File = 2
    }
}
