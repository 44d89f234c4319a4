/*
 * Declares space lookup by name, either as an option or directly, and a read-only collection of
 * all spaces.
 */
using Microsoft.FSharp.Core;
using System.Collections.ObjectModel;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpacesService
{
    FSharpOption<IServerSpace> TryGetSpace(string spaceName);

    IServerSpace GetSpace(string spaceName);

    ReadOnlyCollection<IServerSpace> Spaces { get; }
}
