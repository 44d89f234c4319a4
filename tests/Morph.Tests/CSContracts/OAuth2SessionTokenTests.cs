using System;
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

    private static OAuth2SessionToken ReadBack(DateTime expiration)
    {
        var stored = new OAuth2SessionToken { AccessToken = "a-1", RefreshToken = "r-1", AccessTokenExpiration = expiration }.Save("session");
        var read = new OAuth2SessionToken();
        read.Read(stored);
        return read;
    }
}
