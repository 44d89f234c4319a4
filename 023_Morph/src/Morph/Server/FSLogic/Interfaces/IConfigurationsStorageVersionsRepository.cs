using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// abstraction over database storage for server-wide storage versions
/// </summary>
public interface IConfigurationsStorageVersionsRepository
{
    /// <summary>
    /// Gets storage version data by storage ident (name)
    /// </summary>
    /// <param name="name"></param>
    FSharpOption<StorageVersionDbEntity> GetByName(string name);

}
