namespace Morph.ServerLink
{
    /// <summary>
    /// Where the receive dataset dialog takes the dataset from: a file of a server space, a local
    /// file, or the server's sandbox.
    /// </summary>
    internal enum SourceMode
    {
        Server,
        File,
        Sandbox
    }
}
