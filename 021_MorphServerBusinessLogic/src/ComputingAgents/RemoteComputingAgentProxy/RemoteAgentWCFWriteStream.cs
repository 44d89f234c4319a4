/*
 * Stream subclass that reports it can neither read, write nor seek. Length, Position, Flush, Read,
 * Seek, SetLength and Write all throw NotImplementedException, so any use beyond the Can* flags
 * and disposal raises an exception.
 */
using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;
using System;

/// <summary>
/// Write stream for client stream in WCF streamed request
/// </summary>
public class RemoteAgentWCFWriteStream : Stream
{
    public override bool CanRead => false;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotImplementedException();
    public override long Position
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }
    public override void Flush() => throw new NotImplementedException();
    public override int Read(byte[] buffer, int offset, int count) => throw new NotImplementedException();
    public override long Seek(long offset, SeekOrigin origin) => throw new NotImplementedException();
    public override void SetLength(long value) => throw new NotImplementedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotImplementedException();
}
