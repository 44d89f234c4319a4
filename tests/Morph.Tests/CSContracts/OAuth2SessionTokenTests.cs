using System;
using System.IO;
using System.Threading;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.OAuth2;
using Xunit;

namespace Morph.Tests.CSContracts;

[CollectionDefinition(Name, DisableParallelization = true)]
public class LocalTimeZoneCollection
{
    public const string Name = "Local time zone";
}

// An OAuth2 connector keeps its session token in its file (or its mutable state) and, read back, refreshes the
// access token when it has expired, not before.
[Collection(LocalTimeZoneCollection.Name)]
public class OAuth2SessionTokenTests
{
    [Fact]
    public void A_token_read_back_away_from_utc_is_refreshed_when_expired_and_not_before()
    {
        var zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();

            Assert.True(ReadBack(DateTime.UtcNow.AddMinutes(-10)).IsTokenRefreshRequired());
            Assert.False(ReadBack(DateTime.UtcNow.AddHours(1)).IsTokenRefreshRequired());
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void A_token_refreshed_by_another_copy_of_the_connector_is_used_away_from_utc()
    {
        var folder = Directory.CreateTempSubdirectory("morph-oauth2-token").FullName;
        var zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            var repository = new DataConnectorRepository();
            repository.Create(Path.Combine(folder, "repo.sqlite"), "read-pw", "write-pw");
            var connector = new SalesforceDataConnector();
            connector.InitializeMutableStateAsync(LocalMutableStateProvider.ForSqliteRepository(repository, repository.CreateMutableStateEncryption()), CancellationToken.None).GetAwaiter().GetResult();
            var authorizedOn = DateTime.UtcNow;
            connector.SaveSessionTokenAsync(new OAuth2SessionToken { AccessToken = "a-1", RefreshToken = "r-1", AuthorizedOn = authorizedOn }, CancellationToken.None).GetAwaiter().GetResult();
            Thread.Sleep(20);

            // A refresh keeps the time of the authorization.
            connector.Clone<SalesforceDataConnector>().SaveSessionTokenAsync(new OAuth2SessionToken { AccessToken = "a-2", RefreshToken = "r-2", AuthorizedOn = authorizedOn }, CancellationToken.None).GetAwaiter().GetResult();

            Assert.Equal("a-2", connector.GetSessionToken(true, CancellationToken.None).GetAwaiter().GetResult().AccessToken);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }

    // The first token of a sign-in may come without a refresh token (the OAuth client leaves it null when the answer
    // has none); a connector that holds no session yet saves it.
    [Fact]
    public void A_first_token_without_a_refresh_token_is_saved()
    {
        var pipedrive = new PipedriveDataConnector();
        var salesforce = new SalesforceDataConnector();

        pipedrive.SaveSessionToken(new OAuth2SessionToken { AccessToken = "a-1", RefreshToken = null });
        salesforce.SaveSessionTokenAsync(new OAuth2SessionToken { AccessToken = "a-1", RefreshToken = null }, CancellationToken.None).GetAwaiter().GetResult();

        Assert.Equal("a-1", pipedrive.OAuth2Session.AccessToken);
        Assert.Equal("a-1", salesforce.OAuth2Session.AccessToken);
    }

    private static OAuth2SessionToken ReadBack(DateTime expiration)
    {
        var stored = new OAuth2SessionToken { AccessToken = "a-1", RefreshToken = "r-1", AccessTokenExpiration = expiration }.Save("session");
        var read = new OAuth2SessionToken();
        read.Read(stored);
        return read;
    }
}
