/*
 * Declares how the project services instance for a given space is resolved.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpaceServiceResolver
{
    IMorphProjectServices GetMorphProjectServices(IServerSpace space);
}
