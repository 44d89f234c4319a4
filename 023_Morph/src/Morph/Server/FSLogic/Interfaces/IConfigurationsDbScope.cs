/*
 * Declares the scope handed to configuration database work: an IScope that also exposes the
 * storage versions repository.
 */
using System.Data.SQLite;
using Morph.CSContracts.Database.ScopeFramework;
using Morph.Server.FSLogic.Interfaces.Repositories;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;

namespace Morph.Server.FSLogic.Interfaces
{
    public interface IConfigurationsDbScope : IScope
    {
        IStorageVersionsRepository StorageVersionsRepository { get; }
    }
}
