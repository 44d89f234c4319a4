using System.IO;
using Morph.CSContracts;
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

    [Fact]
    public void A_SQLite_connector_with_a_relative_file_name_creates_the_file_its_connections_open_beside_the_project()
    {
        var folder = Directory.CreateTempSubdirectory("morph-sqlite-create").FullName;
        try
        {
            var project = new Project { FilePath = Path.Combine(folder, "Sales.morph") };
            var connector = new SQLiteDataConnector { Name = "Sales", FileName = "sales-" + System.Guid.NewGuid() + ".sqlite", Project = project, FailIfMissing = true };

            connector.Create();
            connector.ExecuteNonQuery("CREATE TABLE orders (id INTEGER)");

            Assert.True(File.Exists(Path.Combine(folder, connector.FileName)));
            Assert.False(File.Exists(Path.GetFullPath(connector.FileName)));
        }
        finally
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }
}
