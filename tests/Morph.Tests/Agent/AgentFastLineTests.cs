using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Morph.Agent.Authentication;
using Morph.Agent.FastLine;
using Morph.Agent.Model;
using Morph.Agent.Services;
using Morph.AgentContracts.Authentication;
using Morph.AgentContracts.FastLine;
using Morph.AgentContracts.FastLine.Client;
using Morph.AgentContracts.RPCModels;
using Xunit;

namespace Morph.Tests.Agent;

// The agent's FastLine server, with the handlers Program registers: it starts once the dispatcher has given the
// agent its session (outside Windows without a pipe ACL: the token alone decides), takes a file and hands it back,
// and refuses a client that holds another token.
public class AgentFastLineTests
{
    private static async Task<(FastLineHostedService Service, string Pipe, SessionToken Token)> StartAsync()
    {
        var parameters = new AgentStartupParameters { AgentInstanceId = Guid.NewGuid(), AgentDispatcherId = Guid.NewGuid() };
        var sessions = new AgentSessionStore();
        var token = SessionToken.CreateRandom();
        sessions.SetSession(token);
        var service = new FastLineHostedService(
            Options.Create(parameters),
            sessions,
            new IFastLineUploadHandler[] { new FileUploadHandler(), new BenchmarkUploadHandler() },
            new IFastLineDownloadHandler[] { new FileDownloadHandler() });
        await service.StartAsync(default);
        return (service, FastLinePipeNames.ForWorker(parameters.AgentInstanceId), token);
    }

    [Fact]
    public async Task A_file_sent_to_the_agent_is_written_and_read_back()
    {
        var (service, pipe, token) = await StartAsync();
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        try
        {
            var data = new byte[300_000];
            new Random(7).NextBytes(data);
            var client = new FastLineClientFactory(() => token).CreateClient(computeHash: true);

            var sent = await client.SendAsync(pipe, new StreamMetadata { OperationType = "File", ExpectedSize = data.Length },
                RequestSerializer.Serialize(new FileUploadMetadata { DestFilePath = dest }), new MemoryStream(data));
            Assert.True(sent.IsSuccess, sent.Exception?.ToString());
            Assert.Equal(dest, sent.Response!.Deserialize<FileUploadDataTransferResponseDto>()!.DestFileName);
            Assert.Equal(data, File.ReadAllBytes(dest));

            var (_, payload, content) = await client.RequestAsStreamAsync(pipe, new StreamMetadata { OperationType = "File" },
                RequestSerializer.Serialize(new FileDownloadRequest { FilePath = dest }));
            var back = new MemoryStream();
            await using (content)
                await content.CopyToAsync(back);
            Assert.Equal(data, back.ToArray());
            Assert.Equal(Path.GetFileName(dest), RequestSerializer.Deserialize<FileDownloadResponse>(payload)!.FileName);
        }
        finally
        {
            File.Delete(dest);
            await service.StopAsync(default);
            await service.DisposeAsync();
        }
    }

    [Fact]
    public async Task A_client_without_the_session_token_is_refused()
    {
        var (service, pipe, _) = await StartAsync();
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        try
        {
            var stranger = new FastLineClientFactory(SessionToken.CreateRandom).CreateClient();
            var sent = await stranger.SendAsync(pipe, new StreamMetadata { OperationType = "File", ExpectedSize = 3 },
                RequestSerializer.Serialize(new FileUploadMetadata { DestFilePath = dest }), new MemoryStream(new byte[] { 1, 2, 3 }));
            Assert.False(sent.IsSuccess);
            Assert.False(File.Exists(dest));
        }
        finally
        {
            await service.StopAsync(default);
            await service.DisposeAsync();
        }
    }
}
