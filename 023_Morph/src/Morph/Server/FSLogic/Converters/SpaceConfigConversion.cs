/*
 * Contracts for space configuration conversion. A converter takes one file per call and has a
 * separate completion call. Each strategy reports the version it supports and whether it has side
 * effects, and a logger collects messages that GetMessages returns.
 */
using System;
using System.Threading.Tasks;
using IcedTasks;
using Newtonsoft.Json;
using Ply;
using Morph.Server.FSLogic.Models.FileMapping;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Converters;

public interface ISpaceConfigConversion
{
    Task<SpaceConversationResult> ConvertFileAsync(string spaceName, string originalFilePath);

    Task CompleteAsync();
}

public interface ISpaceConversationStrategy
{
    int SupportedVersion { get; }

    Task ConvertAsync(SpaceConversationContext context);

    bool HasSideEffects { get; }
}

public interface ISpaceMigrationLogger
{
    void LogInfo(string message);

    void LogError(Exception ex, string message);

    void LogError(string message);

    string[] GetMessages();
}
