using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// DB conext abstraction, provides access to database
/// </summary>
public interface ITordaNixServerRegistryStorage
{

    /// <summary>
    /// Reads the current registry values.
    /// </summary>
    RegistryValues ReadRegistryValues();
    /// <summary>
    /// Applies a function from the old values to the new values.
    /// </summary>
    void UpdateRegistryValues(FSharpFunc<RegistryValues, RegistryValues> update);

}
