/*
 * Exposes the current server space together with the current initiator context.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Services;

public interface ICurrentContext
{
    IServerSpace Space { get; }

    InitiatorContext InitiatorContext { get; }
}
