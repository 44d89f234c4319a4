using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Checks a space when it appears.
/// </summary>
public interface ISpaceValidationService
{
    void SpaceAppeared(IServerSpace e);
}
