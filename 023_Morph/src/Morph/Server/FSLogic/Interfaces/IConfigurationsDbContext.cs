/*
 * Declares the configuration database context. It offers Query, plus a value-returning and a void
 * Update that run a function against a scoped connection. It also has a lookup of the stored
 * schema version and two upgrade methods.
 */
using System;
using System.Data.SQLite;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.Server.FSLogic.Models;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;

namespace Morph.Server.FSLogic.Interfaces
{
    public interface IConfigurationsDbContext : IAdaptersConfigurationsDbDependency
    {
        T Query<T>(Func<IConfigurationsDbScope, T> action);
        T Update<T>(Func<IConfigurationsDbScope, T> action);
        void Update(Action<IConfigurationsDbScope> action);
        FSharpOption<StorageVersionDbEntity> GetStorageVersionState();
        void UpgradeDbTo0_3_0(CancellationSignal cancellationSignal, Action afterDbCreated);
        void UpgradeDbTo0_3_3();
    }
}
