namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// Handler capability: delete several remote files in one command. FileTransferClient checks
    /// each file with IsRemoteFileExists (as the not-found option asks) and deletes it with
    /// DeleteFileAsync, within one session.
    /// </summary>
    public interface ICanDeleteListOfFiles : ICanCheckIsRemoteFileExists, ICanDeleteFileAsync
    {
    }
}
