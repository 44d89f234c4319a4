using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Interfaces;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.DynamicLicenses;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The configurations store of the started program (config/configurations.db, its tables made at start): a dynamic
// licence assignment added in one scope is read back in the next once committed, and a change with a stale row
// version is refused (data access only: no licence is checked here); a web space is found by its space name with a
// valid signature, and a row changed outside the store reads back as tampered; a web task reads back with its
// settings (visibility, parameter bindings, success message) as it was created.
public class WebConsoleConfigurationsStoreTests
{
    private readonly string system = Directory.CreateTempSubdirectory("morph-config-").FullName;

    private WebApplicationFactory<Morph.Server.WebConsole.Program> Start() =>
        new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", system));

    [Fact]
    public void An_assignment_committed_in_one_scope_is_read_in_the_next_and_a_stale_update_is_refused()
    {
        using var factory = Start();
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

    [Fact]
    public void A_web_space_is_found_by_its_space_name_and_a_row_changed_outside_the_store_reads_as_tampered()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var store = factory.Services.GetRequiredService<IConfigurationsDbContext>();

        using (var scope = store.CreateScope())
        {
            scope.WebSpacesRepository.Create(new CreateWebSpaceDbRequest(" Sales ", new GatewayWebSpaceFqn("tenant", "ext-1"),
                new WebSpaceConfiguration("Sales portal", "sales", "Orders"), new WebSpaceSyncDetails()));
            scope.Commit();
        }
        using (var scope = store.CreateScope())
        {
            var stored = scope.WebSpacesRepository.GetBySpaceName("tenant", "sales").Value;
            Assert.Equal(("Sales portal", "ext-1", true), (stored.WebSpaceConfiguration.Name, stored.GatewayWebSpaceFqn.externalWebSpaceId, stored.isSignatureValid));
        }
        using (var connection = store.CreateConnection())
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE webSpace SET webSpaceConfigurationXml = replace(webSpaceConfigurationXml, 'Orders', 'Refunds')";
            command.ExecuteNonQuery();
        }
        using (var scope = store.CreateScope())
        {
            Assert.False(scope.WebSpacesRepository.GetByExternalId("tenant", "ext-1").Value.isSignatureValid);
        }
    }

    [Fact]
    public void A_web_task_reads_back_with_its_settings()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var store = factory.Services.GetRequiredService<IConfigurationsDbContext>();
        var webSpace = WebSpaceId.NewWebSpaceId(Guid.NewGuid());
        var bindings = new WebTaskParametersConfiguration(true, new[]
        {
            new WebTaskParameterBinding(new MorphParameterText("City", "City", "", "Oslo", false), WebTaskParameterBindingSource.NewAssignedByUser("Oslo")),
            new WebTaskParameterBinding(new MorphParameterUploads("Files", "Files", "", "", new[] { "csv" }, true, 3, 1, 512), WebTaskParameterBindingSource.WebUserEmail),
        });

        using (var scope = store.CreateScope())
        {
            scope.WebTasksRepository.Create(new CreateWebTaskDbRequest(webSpace,
                new WebTaskConfiguration("Load Sales", MessageText.NewPlainText("Loads"), WebTaskVisibility.UsersAndDevelopers, bindings,
                    WebTaskSuccessBehaviour.NewRenderMessage(MessageText.NewHtml("<b>Done</b>"))),
                new WebTaskProject(FSharpOption<string>.Some("sales.morph"), FSharpOption<WebTaskProjectMetadata>.None), new WebTaskSyncDetails()));
            scope.Commit();
        }
        using (var scope = store.CreateScope())
        {
            var task = scope.WebTasksRepository.GetByName(webSpace, "load sales").Value;
            var read = task.Configuration.ParameterBindings.ParametersBindings;
            Assert.True(task.isSignatureValid && task.Configuration.Visibility.IsUsersAndDevelopers);
            Assert.Equal("Oslo", ((WebTaskParameterBindingSource.AssignedByUser)read[0].BindingSource).defaultValue);
            Assert.Equal((3, 1, 512), (((MorphParameterUploads)read[1].Parameter).MaxFileCount, ((MorphParameterUploads)read[1].Parameter).MinFileCount,
                ((MorphParameterUploads)read[1].Parameter).MaxFileSizeKB));
            Assert.Equal("<b>Done</b>", ((MessageText.Html)((WebTaskSuccessBehaviour.RenderMessage)task.Configuration.SuccessBehaviour).messageText).html);
        }
    }
}
