using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Service that configures journal 
/// </summary>
public interface IJournalConfigurationService
{
    /// <summary>
    /// Gets names of all odbc data sources that can be seen
    /// </summary>
    Tuple<string, FSharpOption<JournalExternalDbType>>[] GetOdbcDataSources();
    /// <summary>
    /// Gets list of supported sql dialects
    /// </summary>
    JournalExternalDbType[] GetSqlDialects();
    /// <summary>
    /// Creates specific db connection and tests connectivity to external storage for journal
    /// </summary>
    Task<FSharpResult<IJournallerEventsRepository, System.Runtime.ExceptionServices.ExceptionDispatchInfo>> ApplyJournalDbConfigurationAsync(CancellationToken cancellationToken, long verificationEventId, JournalDbOdbcSettings connectionSettings);
    /// <summary>
    /// Tests connection as configured and verifies that it can be used for journal storage.
    /// Start-time migrations are applied 
    /// </summary>
    Task<JournalDbInitializationResult> InitializeJournalDbAsync(CancellationToken cancellationToken, long verificationEventId, JournalDbConfiguration journalConfiguration);
    /// <summary>
    /// Gets current configuration
    /// </summary>
    Models.JournalDbSettings DbSettings { get; }
}
