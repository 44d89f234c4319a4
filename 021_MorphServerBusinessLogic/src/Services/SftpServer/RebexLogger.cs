/*
 * Adapts the Rebex library's logger to the server's event bus. Entries at or above the configured
 * level, which is Info by default, are formatted into one line and sent through the pipe as debug
 * messages, whatever their own level.
 */
using Morph.Server.FSLogic.Interfaces;
using Rebex;
using System;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public class RebexLogger : LogWriterBase
{
    private readonly IEventBusPipe _pioBusPipe;

    public RebexLogger(IEventBusPipe pioBusPipe)
    {
        _pioBusPipe = pioBusPipe;
        Level = LogLevel.Info;
    }

    public override void Write(LogLevel level, Type objectType, int objectId, string area, string message)
    {
        if (level < Level || level == LogLevel.Off)
        {
            return;
        }

        if (IsClosed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }

        // Example: Info from a ServerSession object with id 5 on thread 12 becomes "SFTP: INFO
        // ServerSession(5)[12] area: message". Levels without a listed name appear as LEVEL
        // followed by their numeric value.
        var levelName = level == LogLevel.Verbose ? "VERBOSE" :
            level == LogLevel.Debug ? "DEBUG" : level == LogLevel.Info ? "INFO" :
            level == LogLevel.Error ? "ERROR" : "LEVEL" + ((int)level);

        var objectName = objectType == null ? string.Empty : objectType.Name;
        var threadId = Environment.CurrentManagedThreadId;

        WriteMessage($"SFTP: {levelName} {objectName}({objectId})[{threadId}] {area}: {message}");
    }

    public override void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
    {
        if (level < Level || level == LogLevel.Off)
        {
            return;
        }

        base.Write(level, objectType, objectId, area, message, buffer, offset, length);
    }

    protected override void WriteMessage(string message)
    {
        _pioBusPipe.LogDebug(message);
    }
}
