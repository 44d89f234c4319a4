/*
 * Declares a lookup of a storage version entity by name, returned as an option.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Interfaces;

public interface IStorageVersionsRepository
{
    FSharpOption<StorageVersionDbEntity> GetByName(string name);
}
