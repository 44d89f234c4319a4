using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// A gateway webhook followed to what it starts: the space it is registered for, the task whose push trigger holds
// it (read from the task file) and the trigger the coordinator keeps; a missing link leaves the webhook orphaned.
public class TriggerWebhookMappingTests
{
    public class Fake : DispatchProxy
    {
        public Func<string, object?[]?, object?> Answer = (_, _) => null;
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => Answer(targetMethod!.Name, args);

        public static T Of<T>(Func<string, object?[]?, object?> answer)
        {
            var fake = DispatchProxy.Create<T, Fake>();
            ((Fake)(object)fake!).Answer = answer;
            return fake;
        }
    }

    [Fact]
    public async Task A_registered_webhook_maps_to_its_task_trigger_and_an_unknown_one_is_orphaned()
    {
        var job = new ServerJob();
        var push = new DropboxGatewayPushConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)), TriggerSwitch.Enabled,
            FSharpOption<string>.None, new DropboxGatewayPushFilter(true, new FilterStringArrayValue(new[] { ".csv" }, true)),
            DocumentVersion.NewDocumentVersion("v1"), new GatewayReference("wh-1", "acme", "s"), FSharpOption<string>.None);
        var file = job.ToXml();
        file.Root!.Element("Triggers")!.Add(NotificationSourceConfigurationReader.ToXml(push));
        var stored = new ServerJob();
        stored.LoadXml(XDocument.Parse(file.ToString()));

        var space = Fake.Of<IServerSpace>((m, _) => m == "get_Name" ? "Sales" : null);
        var model = new TriggerDataModel(null!, push, null!);
        var coordinator = Fake.Of<ITaskTriggerCoordinator>((m, a) => Task.FromResult(
            ((CompositeTriggerSourceId)a![0]!).Equals(push.Id) ? FSharpOption<TriggerDataModel>.Some(model) : FSharpOption<TriggerDataModel>.None));
        var feature = Fake.Of<IComposedServerTaskFeature>((m, _) => coordinator);
        var tasks = Fake.Of<ISpaceTasksService>((m, _) => m == "GetTasksOrEmptyArray" ? new[] { stored } : feature);
        var spaces = Fake.Of<ISpacesService>((m, a) => (string)a![0]! == "Sales" ? FSharpOption<IServerSpace>.Some(space) : FSharpOption<IServerSpace>.None);
        var registry = new GlobalWebhookRegistry();
        registry.RegisterWebhook(push, space);
        var service = new TriggerWebhookMappingService(spaces, tasks, registry);

        var target = Assert.IsType<TriggerWebhookInfo.FullyConfigured>(await service.GetTriggerInfoForWebhook("wh-1")).Item;
        Assert.Same(model, target.TriggerDataModel);
        Assert.Equal(job.ID, target.Job.ID);
        Assert.IsType<TriggerWebhookInfo.OrphanedWebhook>(await service.GetTriggerInfoForWebhook("wh-2"));
        registry.UnregisterWebhook("wh-1");
        registry.RegisterWebhook(new DropboxGatewayPushConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.Service), TriggerSwitch.Enabled,
            FSharpOption<string>.None, push.Filter, push.DocumentVersion, new GatewayReference("wh-3", "acme", "s"), FSharpOption<string>.None), space);
        Assert.Contains("No task", Assert.IsType<TriggerWebhookInfo.OrphanedWebhook>(await service.GetTriggerInfoForWebhook("wh-3")).Item.Error);
    }
}
