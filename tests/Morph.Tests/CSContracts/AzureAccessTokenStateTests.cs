using System;
using System.IO;
using System.Threading;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.Common.Azure;
using Xunit;

namespace Morph.Tests.CSContracts;

// An Azure connector keeps its access token in its mutable state with the time it was issued, and reuses it while
// it is younger than the margin the authenticator asks (notBefore, in UTC).
[Collection(LocalTimeZoneCollection.Name)]
public class AzureAccessTokenStateTests
{
    [Fact]
    public void A_token_just_stored_away_from_utc_is_reused()
    {
        var folder = Directory.CreateTempSubdirectory("morph-azure-token").FullName;
        var zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            var repository = new DataConnectorRepository();
            repository.Create(Path.Combine(folder, "repo.sqlite"), "read-pw", "write-pw");
            var connector = new PowerBiDataConnector { UseMutableState = true };
            connector.InitializeMutableStateAsync(LocalMutableStateProvider.ForSqliteRepository(repository, repository.CreateMutableStateEncryption()), CancellationToken.None).GetAwaiter().GetResult();
            var broker = new MsalMutableStateBroker(connector);

            broker.SetAccessTokenAsync("token-1", false, CancellationToken.None).GetAwaiter().GetResult();

            Assert.Equal("token-1", broker.GetAccessTokenAsync(false, DateTime.UtcNow.AddMinutes(-5), CancellationToken.None).GetAwaiter().GetResult());
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void A_transient_token_is_gone_after_removal_while_mutable_state_is_off()
    {
        var folder = Directory.CreateTempSubdirectory("morph-azure-token").FullName;
        try
        {
            var repository = new DataConnectorRepository();
            repository.Create(Path.Combine(folder, "repo.sqlite"), "read-pw", "write-pw");
            var connector = new PowerBiDataConnector { UseMutableState = false };
            connector.InitializeMutableStateAsync(LocalMutableStateProvider.ForSqliteRepository(repository, repository.CreateMutableStateEncryption()), CancellationToken.None).GetAwaiter().GetResult();
            var broker = new MsalMutableStateBroker(connector);
            broker.SetAccessTokenAsync("token-1", true, CancellationToken.None).GetAwaiter().GetResult();

            broker.RemoveAccessTokenAsync(CancellationToken.None).GetAwaiter().GetResult();

            Assert.Null(broker.GetAccessTokenAsync(true, null, CancellationToken.None).GetAwaiter().GetResult());
        }
        finally
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }
}
