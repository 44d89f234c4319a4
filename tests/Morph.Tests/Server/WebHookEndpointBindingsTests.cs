using System;
using System.IO;
using FSharp.Data.Sql.Runtime;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Xunit;

namespace Morph.Tests.Server;

// A gateway web hook endpoint bound to a task of a space in the configurations store (a SQLite file): the binding
// is found again by tenant and endpoint whatever their case, changed in place, and removed singly or by a cleanup
// that keeps the endpoints the gateway still has.
public class WebHookEndpointBindingsTests : IDisposable
{
    private readonly string file = Path.Combine(Directory.CreateTempSubdirectory("morph-hooks-").FullName, "configurations.db");

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(file)!, true);

    [Fact]
    public async System.Threading.Tasks.Task An_endpoint_bound_to_a_task_is_found_changed_and_removed()
    {
        WebhookEndpointBindingsRepository.CreateTable(file);
        var context = new SqlDataContext("Data Source=" + file);
        var repository = new WebhookEndpointBindingsRepository(new SyncReadWriteLock(), context);
        var task = new BoundTask("Sales", Guid.NewGuid(), "Import");

        repository.AddOrUpdateBinding("Acme", new AddOrUpdateWebHookBindingRequest("Hook-1", OnPushReceivedAction.NewTriggerTask(task)));
        repository.AddOrUpdateBinding("acme", new AddOrUpdateWebHookBindingRequest("hook-2", OnPushReceivedAction.NewTriggerTask(task)));
        context.SubmitPendingChanges();

        var found = repository.GetByEndpointId(" ACME", "hook-1").Value;
        var bound = Assert.IsType<OnPushReceivedAction.TriggerTask>(found.OnPushReceivedAction).boundTask;
        Assert.Equal((task.SpaceName, task.TaskId), (bound.SpaceName, bound.TaskId));
        Assert.Null(repository.GetByEndpointId("acme", "hook-3"));

        repository.AddOrUpdateBinding("acme", new AddOrUpdateWebHookBindingRequest("HOOK-1", OnPushReceivedAction.NewDisabledBoundTask(task)));
        context.SubmitPendingChanges();
        Assert.True(repository.GetByEndpointId("acme", "hook-1").Value.OnPushReceivedAction.IsDisabledBoundTask);
        Assert.Equal(2, repository.GetAllByTenant("acme").Length);

        Assert.Equal(1, await repository.CleanupAsync("acme", new[] { "Hook-1" }));
        context.SubmitPendingChanges();
        Assert.Equal(1, await repository.DeleteBindingAsync("acme", "hook-1"));
        context.SubmitPendingChanges();
        Assert.Empty(repository.GetAllByTenant("acme"));
    }

    [Fact]
    public void A_bind_request_with_the_action_an_endpoint_is_listed_with_binds_the_task()
    {
        var taskId = Guid.NewGuid();

        var request = GatewayAdminDtoBuilder.ToRequest("hook-1", new WebHookEndpointBindTaskRequestDto
        {
            OnPushReceivedAction = OnPushReceivedActionEnum.TrigerTask,
            SpaceName = "Sales",
            TaskId = taskId.ToString(),
        });

        var bound = Assert.IsType<OnPushReceivedAction.TriggerTask>(request.OnPushReceivedAction).boundTask;
        Assert.Equal(("Sales", taskId), (bound.SpaceName, bound.TaskId));
    }
}
