using System;
using Morph.FSContracts;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic;

/// <summary>
/// Turns an initiator context descriptor back into the initiator context it names.
/// </summary>
public interface IInitiatorContextResolver
{
    FSharpOption<InitiatorContext> TryResolve(InitiatorContextDescriptor initiatorContextDescriptor);
    InitiatorContext Resolve(InitiatorContextDescriptor initiatorContextDescriptor);
}
