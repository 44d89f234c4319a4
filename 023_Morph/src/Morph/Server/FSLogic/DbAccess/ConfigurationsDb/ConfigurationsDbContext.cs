/*
 * Gives callers scoped access to a SQLite configuration database. Each Query or Update call opens
 * its own connection from the options' connection string and wraps it with connection and
 * transaction providers into a scope. That scope is handed to the caller's function. Initialize
 * must supply the setup and connection definition first, because building a scope reads the
 * default command timeout from Settings. Update runs the function inside a transaction, while
 * Query runs without one.
 */
using Morph.CSContracts.Database.ScopeFramework;
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SQLite;
using System.IO;
using Dapper;
using Morph.CSContracts.Database;
using Morph.Server.FSLogic.Interfaces.Repositories;
using Morph.DataServices.DbOperations.TableData;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
using Morph.CSUtils.Database.Dapper;
using FSharpCompat;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.ConfigurationsDb
{
    public class ConfigurationsDbContext : IConfigurationsDbContext
    {
        private readonly ConfigurationsDbOptions options;

        public IDbSetup Settings { get; set; }
        public IDbConnectionDefinition ConnectionDefinition { get; set; }

        public ConfigurationsDbContext(ConfigurationsDbOptions dbOptions)
        {
            options = dbOptions;
            // Registers the Dapper type maps and handlers on every construction, before any query
            // can map rows.
            RepositoryDapperSetup.Initialize();
        }

        public void Initialize(IDbSetup settings, IDbConnectionDefinition connectionDefinition)
        {
            Settings = settings;
            ConnectionDefinition = connectionDefinition;
        }

        private static Tuple<IDbConnectionProvider, IDbTransactionProvider> providersFor(SQLiteConnection connection, SQLiteTransaction transaction)
        {
            // A null transaction, which is what Query passes, selects the provider variant for
            // work without a transaction.
            var sqliteTransactionProvider = transaction == null ? new SqliteDbNoneTransactionProvider()
                : new SqliteDbTransactionProvider(transaction);

            return Tuple.Create(
                (IDbConnectionProvider)new SqliteDbConnectionProvider(connection),
                (IDbTransactionProvider)sqliteTransactionProvider);
        }

        IConfigurationsDbScope scopeFor(SQLiteConnection connection, SQLiteTransaction transaction) =>
            new ConfigurationsDbScope(Settings.ScopeSettings.DefaultCommandTimeout, this, providersFor(connection, transaction), this.ConnectionDefinition);

        public T Query<T>(Func<IConfigurationsDbScope, T> func)
        {
            using (var connection = new SQLiteConnection(options.ConnectionString))
            {
                connection.Open();

                // The scope must not be used after the function returns, because the connection is
                // disposed at the end of this block.
                return func(scopeFor(connection, null));
            }
        }

        public T Update<T>(Func<IConfigurationsDbScope, T> action)
        {
            using (var connection = new SQLiteConnection(options.ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var result = action(scopeFor(connection, transaction));
                        transaction.Commit();

                        return result;
                    }
                    catch
                    {
                        // Rolls back before rethrowing so a failed action leaves no partial
                        // changes; the original exception then reaches the caller.
                        transaction.Rollback();

                        throw;
                    }
                }
            }
        }

        public void Update(Action<IConfigurationsDbScope> action) => Update<Unit>(connection =>
        {
            action(connection);

            // F# unit is represented as null in .NET, so null serves as the Unit result here.
            return null;
        });

        /// <summary>
        /// Reads the storage version entry named "Schema" in a scope without a transaction.
        /// </summary>
        public FSharpOption<StorageVersionDbEntity> GetStorageVersionState() => Query(connection =>
            connection.StorageVersionsRepository.GetByName("Schema"));


        public void UpgradeDbTo0_3_0(CancellationSignal cancellationSignal, Action afterDbCreated)
        {


        }

        public void UpgradeDbTo0_3_3()
        {


        }
    }
}
