using Morph.CSContracts.DataConnectors;
using Npgsql;
using Xunit;

namespace Morph.Tests.CSContracts;

// The connection string a database connector hands its driver: how the driver signs in.
public sealed class DbConnectionStringTests
{
    [Fact]
    public void A_PostgreSql_connector_with_integrated_security_signs_in_with_it_and_passes_no_password()
    {
        var connector = new PostgreSqlDataConnector { ServerName = "db1", DatabaseName = "sales", UserName = "u", Password = "p", IntegratedSecurity = true };

        var settings = new NpgsqlConnectionStringBuilder(connector.GetConnectionString());

        Assert.True(settings.IntegratedSecurity);
        Assert.Equal("u", settings.Username);
        Assert.Null(settings.Password);
    }
}
