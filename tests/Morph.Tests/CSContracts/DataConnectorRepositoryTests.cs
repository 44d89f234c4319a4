using System;
using System.IO;
using System.Security.Cryptography;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Xunit;

namespace Morph.Tests.CSContracts;

// The shared connector repository (a SQLite file): what one instance saves, another opens with the read password
// and reads back; wrong passwords and a second connector of one Id fail the way its callers expect.
public class DataConnectorRepositoryTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "morph-repo-" + Guid.NewGuid().ToString("N"));

    public DataConnectorRepositoryTests() => Directory.CreateDirectory(_folder);

    public void Dispose()
    {
        System.Data.SQLite.SQLiteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private string RepoPath => Path.Combine(_folder, "repo.sqlite");

    private static TableauDataConnector Connector()
    {
        var connector = (TableauDataConnector)DataConnectorBase.Create(typeof(TableauDataConnector), Guid.NewGuid());
        connector.Name = "Sales db";
        connector.Host = "tableau.example.org";
        connector.Password = "s3cret-pw";
        return connector;
    }

    [Fact]
    public void A_saved_connector_is_read_back_by_another_instance()
    {
        var connector = Connector();
        var writer = new DataConnectorRepository();
        writer.Create(RepoPath, "read-pw", "write-pw");
        writer.Insert(connector, StringUtil.GetPasswordHash("write-pw"), false);

        var reader = new DataConnectorRepository();
        reader.Open(RepoPath, "read-pw");
        var read = Assert.IsType<TableauDataConnector>(reader.Select(connector.Id));

        Assert.Equal("Sales db", read.Name);
        Assert.Equal("tableau.example.org", read.Host);
        Assert.Equal("s3cret-pw", read.Password);
        Assert.Single(reader.Select());
        Assert.Null(reader.Select(Guid.NewGuid()));
        Assert.DoesNotContain("tableau.example.org", File.ReadAllText(RepoPath));
    }

    [Fact]
    public void Wrong_passwords_are_refused_and_change_nothing()
    {
        var connector = Connector();
        var repo = new DataConnectorRepository();
        repo.Create(RepoPath, "read-pw", "write-pw");

        Assert.ThrowsAny<CryptographicException>(() => new DataConnectorRepository().Open(RepoPath, "other"));
        Assert.ThrowsAny<CryptographicException>(() => repo.Insert(connector, StringUtil.GetPasswordHash("other"), false));
        Assert.Empty(repo.Select());
    }

    [Fact]
    public void A_second_connector_of_one_id_is_a_constraint_violation_unless_replaced()
    {
        var connector = Connector();
        var hash = StringUtil.GetPasswordHash("write-pw");
        var repo = new DataConnectorRepository();
        repo.Create(RepoPath, "read-pw", "write-pw");
        repo.Insert(connector, hash, false);

        var ex = Assert.ThrowsAny<Exception>(() => repo.Insert(connector, hash, false));
        Assert.True(DataConnectorRepository.IsConstraintViolationException(ex));

        connector.Name = "Sales db 2";
        repo.Insert(connector, hash, true);
        Assert.Equal("Sales db 2", Assert.Single(repo.Select()).Name);
    }
}
