using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The notification hubs the started program registers, at the service level: the program's notifications service is
// replaced by one that records the calls. A sign-in opens a session; its start reaches the user sessions hub over the
// event bus, and the hub tells the clients that the session list changed.
public class WebConsoleNotificationHubsTests
{
    public class RecordedNotifications : DispatchProxy
    {
        public readonly ConcurrentQueue<string> Calls = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Enqueue(targetMethod.Name);
            return null;
        }
    }

    [Fact]
    public async Task A_sign_in_tells_the_clients_that_the_session_list_changed()
    {
        var notifications = DispatchProxy.Create<INotificationsService, RecordedNotifications>();
        using var factory = WebConsoleSignInTests.Server().WithWebHostBuilder(host => host.ConfigureTestServices(services => services.AddSingleton(notifications)));
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);

        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var calls = ((RecordedNotifications)(object)notifications).Calls;
        for (var i = 0; i < 50 && !calls.Contains(nameof(INotificationsService.UserSessionsListChanged)); i++)
        {
            await Task.Delay(100);
        }

        Assert.True(login.IsSuccessStatusCode);
        Assert.Single(calls, nameof(INotificationsService.UserSessionsListChanged));
    }

    // The desktop's ComputationMonitor reads the hub's notifications with the Newtonsoft protocol, under the DTOs' JSON names.
    [Fact]
    public void The_hub_writes_a_notification_under_the_json_names_of_its_dto()
    {
        using var factory = WebConsoleSignInTests.Server();
        var protocol = factory.Services.GetRequiredService<IHubProtocolResolver>().GetProtocol("json", null);
        var notification = new Morph.Server.Dto.SignalR.Notifications.ComputationStateChangedNotification
        {
            EventSource = new Morph.Server.Dto.V1.Events.EventSourceDto { SourceType = "task", SourceDetail = "42" }
        };

        var written = System.Text.Encoding.UTF8.GetString(protocol.GetMessageBytes(new InvocationMessage("computationStateChanged", new object[] { notification })).Span);

        Assert.Contains("\"st\":\"task\"", written);
    }
}
