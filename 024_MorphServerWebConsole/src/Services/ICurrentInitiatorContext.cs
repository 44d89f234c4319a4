/*
 * Exposes only the current initiator context, without any server space.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Services;

public interface ICurrentInitiatorContext
{
    InitiatorContext InitiatorContext { get; }
}
