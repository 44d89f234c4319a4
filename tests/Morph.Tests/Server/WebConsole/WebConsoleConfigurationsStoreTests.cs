using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DynamicLicenses;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The configurations store of the started program (config/configurations.db, its tables made at start): a dynamic
// licence assignment added in one scope is read back in the next once committed, and a change with a stale row
// version is refused (data access only: no licence is checked here).
public class WebConsoleConfigurationsStoreTests
{
    [Fact]
    public void An_assignment_committed_in_one_scope_is_read_in_the_next_and_a_stale_update_is_refused()
    {
        var system = Directory.CreateTempSubdirectory("morph-config-").FullName;
        using var factory = new WebApplicationFactory<Morph.Server.WebConsole.Program>()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", system)
                .ConfigureTestServices(services => services.AddSingleton<IProviderCredentialsVault>(new WebConsoleSignInTests.MemoryVault())));
        using var client = factory.CreateClient();
        var store = factory.Services.GetRequiredService<IConfigurationsDbContext>();

        Guid id;
        using (var scope = store.CreateScope())
        {
            id = scope.DynamicLicenseAssignmentsRepository.AddUser(new AddUserDbDataRequest("ann", "pack-a", "t1")).Id;
            scope.Commit();
        }
        using (var scope = store.CreateScope())
        {
            var stored = Assert.Single(scope.DynamicLicenseAssignmentsRepository.GetAll());
            Assert.Equal((id, "ann", "pack-a", TimeSpan.FromHours(48)), (stored.Id, stored.UserName, stored.PackName, stored.TokenDuration));
            Assert.Throws<Exception>(() => scope.DynamicLicenseAssignmentsRepository.UpdateUser(id, Guid.NewGuid(), new UpdateUserDbDataRequest("pack-b", "")));
        }
        Assert.True(File.Exists(Path.Combine(system, "config", "configurations.db")));
    }
}
