using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.RunEnvironments
{
    /// <summary>Whether a server space file is to be read or written.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public enum ServerSpaceFileAccessMode
    {
        Read = 0,
        Write = 1,
        // The server's resolver names the same two modes by what the space grants.
        Download = Read,
        Upload = Write,
    }

    /// <summary>
    /// Maps a file of a server space to a local path the run can open, for the initiator the
    /// descriptor names (the server checks that initiator's access to the space).
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface IServerSpaceFileResolver
    {
        Task<string> ResolveServerFileAsLocalFile(InitiatorContextDescriptor initiatorContextDescriptor, string spaceName, string relativeFilePath, ServerSpaceFileAccessMode accessMode);
    }
}
