using Morph.Server.BusinessLogic.Interfaces;
using System;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Resolves the locations of a space or of the computer.
/// </summary>
public interface ILocationsResolvingService
{
    ISpaceLocationsService ForSpace(IServerSpace serverSpace);
    IComputerLocationsService ForComputer();
}
